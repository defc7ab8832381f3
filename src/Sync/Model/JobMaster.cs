using SQLite;

namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// A job of job costing ("jobmaster" dataset).
    /// </summary>
    public class JobMaster : ISyncEntity
    {
        [PrimaryKey]
        public string ID { get; set; }
        public string CompanyCode { get; set; }
        public long RowID { get; set; }
        public bool IsDeleteRow { get; set; }
        public string JobNo { get; set; }
    }
}
