// Stands in for the warehouse application's ReceivingPageReview.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class ReceivingPageReview : WizardView
    {
        public ReceivingPageReview(int programCode, string state, bool isPopup, DBModel model, string source)
            : base(programCode, state, isPopup, model)
        {
            Source = source;
        }

        public string Source { get; }
    }
}
