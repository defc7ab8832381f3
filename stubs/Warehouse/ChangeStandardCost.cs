// Stands in for the warehouse application's ChangeStandardCost.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class ChangeStandardCost : WizardView
    {
        public ChangeStandardCost(int programCode, string state, bool isPopup, DBModel model)
            : base(programCode, state, isPopup, model)
        {
        }
    }
}
