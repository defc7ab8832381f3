// Stands in for the warehouse application's ConfirmLocationFirstPage_v2.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class ConfirmLocationFirstPage_v2 : WizardView
    {
        public ConfirmLocationFirstPage_v2(int programCode, string state, bool isPopup, DBModel model)
            : base(programCode, state, isPopup, model)
        {
        }
    }
}
