// Stands in for the warehouse application's bin record (the rows of GetBins).
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class BinRecord
    {
        public string WarehouseCode { get; set; }
        public string BinCode { get; set; }
        public string Description { get; set; }
    }
}
