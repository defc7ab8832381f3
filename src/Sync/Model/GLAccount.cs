/*
 * Maps one general ledger account to a SQLite table keyed by ID, with the company, row id and
 * delete flag beside AccountKey and Account.
 */
using SQLite;

namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// A general ledger account ("glaccount" dataset).
    /// </summary>
    public class GLAccount : ISyncEntity
    {
        [PrimaryKey]
        public string ID { get; set; }
        public string CompanyCode { get; set; }
        public long RowID { get; set; }
        public bool IsDeleteRow { get; set; }
        public string AccountKey { get; set; }
        public string Account { get; set; }
    }
}
