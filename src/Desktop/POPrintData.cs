/*
 * Label data for purchase-order printing, adding order, line key, unit quantity and vendor
 * lot/serial.
 */
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop {
    public class POPrintData : PrintData {

        public string PurchaseOrder { get; set; }

        public string LineKey { get; set; }

        public virtual decimal UnitQty { get; set; }

        public virtual string VendorLotSn { get; set; }
    }
}
