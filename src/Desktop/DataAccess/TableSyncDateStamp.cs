/*
 * Stores, per company and table name, a sync DateTime, and renders all four fields as one
 * bracketed string.
 */
using System;

namespace Evtetro.WMS.Sync.Model
{
    public class TableSyncDateStamp : IBusinessEntity
    {
        public int ID { get; set; }
        public string CompanyCode { get; set; }
        public DateTime SyncDateStamp { get; set; }
        public string TableName { get; set; }

        public override string ToString()
        {
            // No format provider is passed, so SyncDateStamp prints in the current culture's
            // default date-time format.
            return string.Format("[TableSyncDateStamp: ID={0}, CompanyCode={1}, SyncDateStamp={2}, TableName={3}]", ID, CompanyCode, SyncDateStamp, TableName);
        }
    }
}
