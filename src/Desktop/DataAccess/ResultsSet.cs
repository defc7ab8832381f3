/*
 * Carries one page of results: a list of T records with paging counters, a Status, error text and
 * index, company and sync fields. T must have a public parameterless constructor, though nothing
 * here creates a T. Every property is a plain get/set pair. TotalPages, CurrentPageNumber and
 * PageSize are stored as given and never derived from TotalRecords or RecordList, so whatever
 * fills this object must keep them consistent.
 */
using System;
using System.Collections.Generic;

namespace Evtetro.WMS.Desktop.DataAccess
{

    public class ResultsSet<T>
        where T : new()
    {

        #region Members

        /// <summary>
        /// All four paging counters start at 0 until set.
        /// </summary>
        private int totalRecordsValue;
        private int pageNumberValue;
        private int totalPagesValue;
        private int pageSizeValue;

        /// <summary>
        /// Status and the record list are created with the instance, so a fresh object has an empty
        /// list and a Status, not null. The setters can still replace either one.
        /// </summary>
        private Status statusValue = new Status();
        private List<T> recordListValue = new List<T>();
        private string _errorDescription = string.Empty;
        /// <summary>
        /// Reason stays null until set, while ErrorDescription starts as an empty string.
        /// </summary>
        private string _reason;

        #endregion



        #region Properties

        public string IndexFieldValue { get; set; }

        public string IndexCompanyValue { get; set; }

        public string CompanyCode { get; set; }

        /// <summary>
        /// SyncDate is DateTime.MinValue until assigned.
        /// </summary>
        public DateTime SyncDate { get; set; }

        public List<T> RecordList
        {
            get { return recordListValue; }
            set { recordListValue = value; }
        }

        public int TotalRecords
        {
            get { return totalRecordsValue; }
            set { totalRecordsValue = value; }
        }

        public int TotalPages
        {
            get { return totalPagesValue; }
            set { totalPagesValue = value; }
        }

        public int CurrentPageNumber
        {
            get { return pageNumberValue; }
            set { pageNumberValue = value; }
        }

        public int PageSize
        {
            get { return pageSizeValue; }
            set { pageSizeValue = value; }
        }

        public Status Status
        {
            get { return statusValue; }
            set { statusValue = value; }
        }

        public string ErrorDescription
        {
            get { return _errorDescription; }
            set { _errorDescription = value; }
        }

        public string Reason
        {
            get { return _reason; }
            set { _reason = value; }
        }

        #endregion

    }
}
