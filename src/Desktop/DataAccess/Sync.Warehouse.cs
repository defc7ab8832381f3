using SQLite;

namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// A warehouse as stored in the local Warehouse table, keyed "ERPCode||company".
    /// </summary>
    public class Warehouse : IBusinessStringEntity
    {
        [PrimaryKey]
        public string ID { get; set; }
        public string ERPCode { get; set; }
        public string CompanyCode { get; set; }
        public string CompanyERPCode { get; set; }
        public bool IsMultiBin { get; set; }
        public string POBinLocation { get; set; }
    }
}
