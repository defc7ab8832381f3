using SQLite;

namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// A job cost code ("costcode" dataset).
    /// </summary>
    public class CostCodes : ISyncEntity
    {
        [PrimaryKey]
        public string ID { get; set; }
        public string CompanyCode { get; set; }
        public long RowID { get; set; }
        public bool IsDeleteRow { get; set; }
    }
}
