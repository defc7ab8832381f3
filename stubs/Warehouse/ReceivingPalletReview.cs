// Stands in for the warehouse application's ReceivingPalletReview.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class ReceivingPalletReview : WizardView
    {
        public ReceivingPalletReview(string state, bool isPopup, DBModel model)
            : base(0, state, isPopup, model)
        {
        }
    }
}
