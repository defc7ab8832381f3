// Stands in for the warehouse application's ItemTransferViewpublic.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class ItemTransferViewpublic : WizardView
    {
        public ItemTransferViewpublic(int programCode, string state, bool isPopup, DBModel model)
            : base(programCode, state, isPopup, model)
        {
        }
    }
}
