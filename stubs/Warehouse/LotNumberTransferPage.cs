// Stands in for the warehouse application's LotNumberTransferPage.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class LotNumberTransferPage : WizardView
    {
        public LotNumberTransferPage(int programCode, string state, bool isPopup, DBModel model)
            : base(programCode, state, isPopup, model)
        {
        }
    }
}
