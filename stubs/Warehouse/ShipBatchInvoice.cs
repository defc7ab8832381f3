// Stands in for the warehouse application's ShipBatchInvoice.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class ShipBatchInvoice : WizardView
    {
        public ShipBatchInvoice(int programCode, string state, bool isPopup, DBModel model)
            : base(programCode, state, isPopup, model)
        {
        }
    }
}
