// Stands in for the warehouse application's ItemPickReview.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class ItemPickReview : WizardView
    {
        public ItemPickReview(string state, bool isPopup, DBModel model)
            : base(0, state, isPopup, model)
        {
        }
    }
}
