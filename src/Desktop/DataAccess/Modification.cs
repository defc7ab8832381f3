/*
 * Describes a named modification keyed by a string ID and scoped by company, program and key name.
 * It has one flag for each platform and a list of variables.
 */
using Evtetro.Common.Model;
using System.Collections.Generic;

namespace Evtetro.WMS.Desktop.DataAccess
{
    public class Modification : IBusinessStringEntity
    {
        public Modification()
        {
            ModVariables = new List<ModVariable>();
        }

        public string ID { get; set; }

        public int ModId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string CompanyCode { get; set; }
        public string ProgramCode { get; set; }
        public string KeyName { get; set; }
        /// <summary>
        /// Skipped by the SQLite mapping, so these variables never reach the table and are not
        /// restored on load; the constructor starts the list empty.
        /// </summary>
        [SQLite.Ignore]
        public List<ModVariable> ModVariables { get; set; }
        public bool IsForDesktop { get; set; }
        public bool IsForIOS { get; set; }
        public bool IsForAndroid { get; set; }
    }
}
