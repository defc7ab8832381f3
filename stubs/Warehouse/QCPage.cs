// Stands in for the warehouse application's QCPage.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class QCPage : WizardPage
    {
        public QCPage(PageInfo pageInfo)
            : base(pageInfo)
        {
        }
    }
}
