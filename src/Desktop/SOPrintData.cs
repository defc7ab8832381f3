/*
 * Label data for sales-order printing, adding order, line key, box number and shipper.
 */
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop {
    public class SOPrintData : PrintData {

        public string SalesOrder { get; set; }

        public string LineKey { get; set; }

        public string BoxNo { get; set; }

        public string ShipperID { get; set; }
    }
}
