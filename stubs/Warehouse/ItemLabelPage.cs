// Stands in for the warehouse application's ItemLabelPage.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class ItemLabelPage : WizardView
    {
        public ItemLabelPage(bool isPopup, DBModel model)
            : base(0, null, isPopup, model)
        {
        }
    }
}
