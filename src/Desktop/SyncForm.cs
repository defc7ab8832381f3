/*
 * Shows the background sync task's log as a scrolling list of header and detail cells.
 */
using Xamarin.Forms;
using XLabs.Ioc;
using Evtetro.WMS.Desktop.Controls;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// Read-only view of the background sync log (the same log Sync100Settings shows).
    /// </summary>
    public class SyncForm : ContentPage
    {
        public SyncForm()
        {
            Title = "Sync Log";

            // The log comes from the IBackgroundSyncTask registered with the XLabs resolver, not
            // from a task this page creates.
            var sync = Resolver.Resolve<Evtetro.WMS.Sync.Services.IBackgroundSyncTask>();

            DataTemplate dataTemplate = new DataTemplate(typeof(LookupCell));
            dataTemplate.SetBinding(LookupCell.HeaderProperty, "Header");
            dataTemplate.SetBinding(LookupCell.DetailProperty, "Detail");

            // Uneven rows let each cell grow with its detail text. The list is bound to sync.Log
            // itself rather than to a copy.
            var list = new ListView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                ItemTemplate = dataTemplate,
                ItemsSource = sync.Log
            };

            Content = new StackLayout
            {
                Padding = new Thickness(10),
                Children = { list }
            };
        }
    }
}
