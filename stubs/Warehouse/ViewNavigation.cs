// Stands in for the warehouse application's ViewNavigation.
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class ViewNavigation
    {
        public static ViewNavigation Instance { get; } = new ViewNavigation();

        public Dictionary<string, ContentPage> PageDictionary { get; set; } = new Dictionary<string, ContentPage>();
        public WizardPage CurrentPage { get; set; }
        public WizardPage Parent { get; set; }
        public List<PageInfo> ListOfViews { get; } = new List<PageInfo>();
        public WizardPage ReviewPage { get; private set; }

        public Task PushPopupReview(WizardPage page)
        {
            ReviewPage = page;
            return Task.CompletedTask;
        }
    }
}
