// Stands in for the warehouse application's STRReceiveReview.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class STRReceiveReview : WizardView
    {
        public STRReceiveReview(int programCode, string state, bool isPopup, DBModel model)
            : base(programCode, state, isPopup, model)
        {
        }
    }
}
