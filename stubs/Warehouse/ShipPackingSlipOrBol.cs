// Stands in for the warehouse application's ShipPackingSlipOrBol.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class ShipPackingSlipOrBol : WizardView
    {
        public ShipPackingSlipOrBol(int programCode, string state, bool isPopup, DBModel model)
            : base(programCode, state, isPopup, model)
        {
        }
    }
}
