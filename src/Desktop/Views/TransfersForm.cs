/*
 * Builds the Transfers page. The constructor passes the title to the base form and fills a content
 * grid with a header, an inner six-by-six grid of equal cells, an info bar and a toolbar, and
 * binds the page to the shared app header model. Each time the page appears, it speaks a fixed
 * phrase through DesktopClient.SpeakText.
 */
using Xamarin.Forms;
using System.Net.Http;
using System.Net.Http.Headers;
using Evtetro.WMS.Desktop.Controls;
using Evtetro.WMS.Desktop.Helpers;
using Newtonsoft.Json;
using RestSharp;
using XLabs.Ioc;
using Android.Views;
using static Xamarin.Forms.Internals.Profile;

namespace Evtetro.WMS.Desktop.Views {
    public partial class TransfersForm : MainForm {
        private Grid _homeGrid;
        private StackLayout _toolbar;        

        public TransfersForm() : base("Transfers") {
            ShowAppScreen();
        }

        void ShowAppScreen() {
            _homeGrid = this.CreateContentGrid(true);            
            var headerGrid = this.CreateHeaderGrid();
            // Header bindings resolve against the shared DesktopClient.AppHeaderModel rather than
            // a page-specific model.
            this.BindingContext = DesktopClient.AppHeaderModel;            
            _toolbar = CreateToolBar();

            // The header goes in row 0, the inner grid in row 2, the info bar in row 3 and the
            // toolbar in row 4 of the content grid.
            _homeGrid.Children.Add(headerGrid, 0, 0);
            _homeGrid.Children.Add(_toolbar, 0, 4);
            _homeGrid.Children.Add(CreateInfoBar(), 0, 3);
            this.Content = _homeGrid;

            // Six star-sized rows and six star-sized columns give each cell a sixth of the space
            // in each direction, with 5 units between rows.
            _grid = new Grid() {
                RowDefinitions = {
                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions = {
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) }
                },
                VerticalOptions = LayoutOptions.Fill,
                RowSpacing = 5
            };

            _homeGrid.Children.Add(_grid, 0, 2);            
        }
        protected override void OnAppearing() {
            base.OnAppearing();
            // This runs on every appearance, not only the first, so the phrase repeats whenever
            // the page is shown again.
            DesktopClient.SpeakText("transfer applications");
        }
    }
}
