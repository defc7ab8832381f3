// Stands in for the warehouse application's ReceivingASNPageBase.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class ReceivingASNPageBase : WizardView
    {
        public ReceivingASNPageBase(int programCode, string state, bool isPopup, DBModel model)
            : base(programCode, state, isPopup, model)
        {
        }
    }
}
