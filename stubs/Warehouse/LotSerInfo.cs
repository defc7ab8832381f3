// Stands in for the warehouse application's LotSerInfo.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class LotSerInfo
    {
        public LotSerInfo()
        {
        }

        public LotSerInfo(string itemCode, string lot)
        {
            ItemCode = itemCode;
            Lot = lot;
        }

        public string ItemCode { get; set; }
        public string Lot { get; set; }
        public string Serial { get; set; }

        public void GetLotAndSerial(string itemCode, string serial)
        {
            ItemCode = itemCode;
            Serial = serial;
        }
    }
}
