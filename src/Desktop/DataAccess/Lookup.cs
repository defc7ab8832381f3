/*
 * Generic result container for a query, holding a list of T records, paging counters, an
 * execution-time text, and error and reason text.
 */
using System.Collections.Generic;

namespace Evtetro.WMS.Desktop.DataAccess
{
    public class Lookup<T> : IErrorDescription
        where T : new() 
    {
        #region Getter Setters
        /// <summary>
        /// Starts as an empty string, so reading it before any error is recorded does not give
        /// null.
        /// </summary>
        private string _errorDescription = string.Empty;

        public string ErrorDescription
        {
            get
            {
                return this._errorDescription;
            }
            set
            {
                this._errorDescription = value;
            }
        }

        /// <summary>
        /// Starts as an empty list, so RecordList is not null unless the setter is given null.
        /// </summary>
        private List<T> recordListValue = new List<T>();

        public List<T> RecordList
        {
            get
            {
                return recordListValue;
            }
            set
            {
                this.recordListValue = value;
            }
        }

        public int TotalCount { get; set; }

        public int CurrentPage { get; set; }

        private string _executeTime = "";
        public string ExecuteTime
        {
            get { return _executeTime; }
            set { _executeTime = value; }
        }

        /// <summary>
        /// Unlike ErrorDescription and ExecuteTime, this has no initial value and reads as null
        /// until set.
        /// </summary>
        private string _reason;
        public string Reason
        {
            get { return _reason; }
            set { _reason = value; }
        }
        #endregion
        #region Constructor
        public Lookup() { } 
        #endregion
    }
}
