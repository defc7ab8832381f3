/*
 * Builds the "Inventory" menu page with the same row plan as the other menu forms: header in row
 * 0, a six-by-six grid in row 2, info bar in row 3 and toolbar in row 4. Construction does all
 * layout work once. Every later appearance of the page only triggers a spoken "inventory
 * applications" cue.
 */
using Xamarin.Forms;


namespace Evtetro.WMS.Desktop.Forms
{
    public class InventoryForm : MainForm
    {
        /// <summary>
        /// Holds the page's outer grid; ShowAppScreen creates it and assigns it to Content.
        /// </summary>
        Grid       _homeGrid;
        /// <summary>
        /// Kept in a field, unlike the header, so the toolbar instance outlives ShowAppScreen.
        /// </summary>
        StackLayout _toolbar;

        public InventoryForm() : base("Inventory")
        {
            ShowAppScreen();
        }

        void ShowAppScreen()
        {
            _homeGrid               = this.CreateContentGrid(true);
            Grid _header            = this.CreateHeaderGrid();

            // The shared header model becomes the binding source for every child view added below.
            BindingContext          = DesktopClient.AppHeaderModel;

            _toolbar                = this.CreateToolBar();

            _homeGrid.Children.Add(_header,         0, 0);
            // The info bar is added before the toolbar here, but the row arguments 3 and 4 alone
            // decide where each appears, so the call order has no visual effect.
            _homeGrid.Children.Add(this.CreateInfoBar(), 0, 3);
            _homeGrid.Children.Add(_toolbar,        0, 4);

            Content                 = _homeGrid;

            // Equal star sizing, for example on a 600-unit-tall area: 600 minus 5 gaps of 5 units
            // leaves 575, so each of the six rows gets about 95.8 units.
            _grid = new Grid
            {
                VerticalOptions         = LayoutOptions.Fill,
                RowDefinitions =
                {
                                            new RowDefinition       { Height = new GridLength(1, GridUnitType.Star) },
                                            new RowDefinition       { Height = new GridLength(1, GridUnitType.Star) },
                                            new RowDefinition       { Height = new GridLength(1, GridUnitType.Star) },
                                            new RowDefinition       { Height = new GridLength(1, GridUnitType.Star) },
                                            new RowDefinition       { Height = new GridLength(1, GridUnitType.Star) },
                                            new RowDefinition       { Height = new GridLength(1, GridUnitType.Star) },
                },
                ColumnDefinitions =
                {
                                            new ColumnDefinition    { Width = new GridLength(1, GridUnitType.Star) },
                                            new ColumnDefinition    { Width = new GridLength(1, GridUnitType.Star)},
                                            new ColumnDefinition    { Width = new GridLength(1, GridUnitType.Star) },
                                            new ColumnDefinition    { Width = new GridLength(1, GridUnitType.Star)},
                                            new ColumnDefinition    { Width = new GridLength(1, GridUnitType.Star) },
                                            new ColumnDefinition    { Width = new GridLength(1, GridUnitType.Star)},
                },
                RowSpacing          = 5,
            };

            // Placed in row 2, between the header and the info bar.
            _homeGrid.Children.Add(_grid, 0, 2);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Spoken again whenever the page reappears, so the cue repeats on each return.
            DesktopClient.SpeakTextAsync("inventory applications");
        }

    }
}
