// Stands in for the warehouse application's LotTransferPage.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class LotTransferPage : WizardView
    {
        public LotTransferPage(int programCode, string state, bool isPopup, DBModel model)
            : base(programCode, state, isPopup, model)
        {
        }
    }
}
