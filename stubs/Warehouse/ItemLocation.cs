// Stands in for the warehouse application's item location (the type of CurrentItemModel.Location).
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class ItemLocation
    {
        public string WarehouseCode { get; set; }
        public string LocationCode { get; set; }
    }
}
