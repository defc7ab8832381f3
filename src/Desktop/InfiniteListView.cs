/*
 * A ListView that asks for more data as the user nears the end of the list. When the last item of
 * an IList ItemsSource becomes visible, or when the OnTap command runs, LoadMoreCommand is
 * executed, provided it is set and CanExecute(null) is true.
 */
namespace Evtetro.WMS.Desktop {
    using Xamarin.Forms;

    public class InfiniteListView : ListView {
        public static readonly BindableProperty LoadMoreCommandProperty = BindableProperty.Create("LoadMoreCommand", typeof(System.Windows.Input.ICommand), typeof(InfiniteListView), null);

        public System.Windows.Input.ICommand LoadMoreCommand {
            get { return (System.Windows.Input.ICommand)GetValue(LoadMoreCommandProperty); }
            set { SetValue(LoadMoreCommandProperty, value); }
        }

        public InfiniteListView() : base() {
            this.ItemAppearing += InfiniteListView_ItemAppearing;
            // OnTap reads LoadMoreCommand at tap time rather than at construction, so a command
            // bound later is still used.
            this.OnTap = new Xamarin.Forms.Command(o => Execute(LoadMoreCommand));
        }

        public InfiniteListView(ListViewCachingStrategy strategy) : base(strategy) {
            this.ItemAppearing += InfiniteListView_ItemAppearing;
            this.OnTap = new Xamarin.Forms.Command(o => Execute(LoadMoreCommand));
        }

        private void InfiniteListView_ItemAppearing(object sender, ItemVisibilityEventArgs e) {
            var items = this.ItemsSource as System.Collections.IList;
            // This only fires for IList sources. The appearing item is compared by reference with
            // the last element, so earlier rows never trigger a load.
            if (items != null && e.Item == items[items.Count - 1]) {
                if (LoadMoreCommand != null && LoadMoreCommand.CanExecute(null)) {
                    LoadMoreCommand.Execute(null);
                }
            }
        }

        public static void Execute(System.Windows.Input.ICommand command) {
            if (command == null)
                return;

            if (command.CanExecute(null))
                command.Execute(null);
        }

        public Xamarin.Forms.Command OnTap;
    }
}
