using SQLite;

namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// A customer row of the offline store.
    /// </summary>
    public class Customer : ISyncEntity
    {
        [PrimaryKey]
        public string ID { get; set; }
        public string CompanyCode { get; set; }
        public long RowID { get; set; }
        public bool IsDeleteRow { get; set; }
    }
}
