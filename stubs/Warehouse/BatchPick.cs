// Stands in for the warehouse application's BatchPick.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class BatchPick : WizardView
    {
        public BatchPick(int programCode, string state, bool isPopup, DBModel model)
            : base(programCode, state, isPopup, model)
        {
        }
    }
}
