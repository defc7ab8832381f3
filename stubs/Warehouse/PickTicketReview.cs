// Stands in for the warehouse application's PickTicketReview.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class PickTicketReview : WizardView
    {
        public PickTicketReview(int programCode, string state, bool isPopup, DBModel model, int loadType)
            : base(programCode, state, isPopup, model, loadType)
        {
        }
    }
}
