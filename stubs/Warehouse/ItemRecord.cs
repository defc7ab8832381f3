// Stands in for the warehouse application's item record (the rows of GetItems).
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class ItemRecord
    {
        public string WarehouseCode { get; set; }
        public string ItemCode { get; set; }
        public string Description { get; set; }
    }
}
