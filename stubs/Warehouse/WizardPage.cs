// Stands in for the warehouse application's WizardPage.
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class WizardPage : ContentPage
    {
        public WizardPage()
        {
        }

        public WizardPage(PageInfo pageInfo)
        {
            PageInfo = pageInfo;
            DBModel = pageInfo.DBModel;
            LoadType = pageInfo.LoadType;
        }

        public PageInfo PageInfo { get; set; }
        public DBModel DBModel { get; set; }
        public int LoadType { get; set; }
        public List<PiField> Fields { get; } = new List<PiField>();
        public PiField PiCurrentField { get; set; }
        public CollectingEventArgs LastCompleting { get; private set; }

        public Task Command_Completing(object sender, CollectingEventArgs e)
        {
            LastCompleting = e;
            return Task.CompletedTask;
        }
    }
}
