// Stands in for the warehouse application's PalletContentsTransfer.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class PalletContentsTransfer : WizardView
    {
        public PalletContentsTransfer(string state, bool isPopup, DBModel model)
            : base(0, state, isPopup, model)
        {
        }
    }
}
