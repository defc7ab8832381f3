// Stands in for the warehouse application's ReceivingVerification.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class ReceivingVerification : WizardView
    {
        public ReceivingVerification(bool isPopup, DBModel model)
            : base(0, null, isPopup, model)
        {
        }
    }
}
