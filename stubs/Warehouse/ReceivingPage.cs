// Stands in for the warehouse application's ReceivingPage.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class ReceivingPage : WizardPage
    {
        public ReceivingPage(PageInfo pageInfo)
            : base(pageInfo)
        {
        }
    }
}
