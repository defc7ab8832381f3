/*
 * Label data for pallet printing. It adds pallet number, item, quantity, shift, sub-pallet,
 * description and sales order to the shared PrintData fields.
 */
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop {
    public class PalletPrintData : PrintData {

        public string PalletNo { get; set; }

        public string PalletItem { get; set; }

        public decimal PalletQty { get; set; }

        public virtual string Shift { get; set; }

        public virtual string SubPalletNo { get; set; }

        public virtual string PalletDesc { get; set; }

        public virtual string SalesOrder { get; set; }
    }
}
