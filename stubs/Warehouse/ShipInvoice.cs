// Stands in for the warehouse application's ShipInvoice.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class ShipInvoice : WizardView
    {
        public ShipInvoice(int programCode, string state, bool isPopup, DBModel model)
            : base(programCode, state, isPopup, model)
        {
        }
    }
}
