// Stands in for the warehouse application's ItemLookupReview.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class ItemLookupReview : WizardView
    {
        public ItemLookupReview(string state, bool isPopup, DBModel model)
            : base(0, state, isPopup, model)
        {
        }
    }
}
