/*
 * Label data for a bill-of-materials printout, adding bill, revision, component, per-bill
 * quantity, count card and pallet fields to the shared PrintData values.
 */
using Evtetro.WMS.Desktop.DataAccess;

namespace Evtetro.WMS.Desktop {
    /// <summary>
    /// Only fields above PrintData's shared set are declared here. All printer, label and item
    /// values come from the base class.
    /// </summary>
    public class ITPrintData : PrintData {

        public virtual string BillNo { get; set; }

        public virtual string BillDescription { get; set; }

        public virtual string Revision { get; set; }

        public virtual string Component { get; set; }

        public virtual string ComponentDescription { get; set; }

        public virtual decimal QtyPerBill { get; set; }

        public virtual string CountCardNo { get; set; }

        public virtual string Comment { get; set; }

        public virtual string PalletNo { get; set; }

        public string PalletItem { get; set; }

        public decimal PalletQty { get; set; }
    }
}
