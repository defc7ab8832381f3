/*
 * Manifest holds only settable properties that describe a release, its customer, machine and
 * download, and when to check next. It has no behaviour of its own.
 */
namespace Evtetro.WMS.Desktop
{
    using System;
    using RestSharp;
    using Newtonsoft.Json;

    public class Manifest
    {
        #region Properties
        public string productid { get; set; }

        public string version { get; set; }

        public string customercode { get; set; }
        public string machine { get; set; }
        /// <summary>
        /// These DateTime properties are value types, so an unset one holds DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime downloadtime { get; set; }
        public string downloaduri { get; set; }
        public DateTime nextcheck { get; set; }

        public string whatsnew { get; set; }

        public DateTime releasedate { get; set; }

        public string LastVersion { get; set; }
        #endregion
    }
}
