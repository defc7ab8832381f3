// Stands in for the warehouse application's LotInfoRecord.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class LotInfoRecord
    {
        public string ItemCode { get; set; }
        public string Lot { get; set; }
    }
}
