using SQLite;
using Evtetro.WMS.Sync.Model;

namespace Evtetro.WMS.Desktop.DataAccess
{
    /// <summary>
    /// An item frozen for counting in one warehouse. Stored in the local FreezeItem table.
    /// </summary>
    public class FreezeItem : ISyncEntity
    {
        [PrimaryKey]
        public string ID { get; set; }
        public long RowID { get; set; }
        public bool IsDeleteRow { get; set; }
        public string CompanyCode { get; set; }
        public string WarehouseCode { get; set; }
        public string ItemCode { get; set; }
        public string ItemCodeDesc { get; set; }
        public string Valuation { get; set; }
    }
}
