/*
 * Builds the "Picking" menu page. ShowAppScreen creates the content grid and header and sets the
 * shared header model as binding source. It adds header, toolbar and info bar to rows 0, 4 and 3,
 * then a six-by-six grid to row 2. OnAppearing adds a spoken cue on top of the base appearance
 * handling.
 */
using Xamarin.Forms;

using Evtetro.WMS.Desktop.Properties;

namespace Evtetro.WMS.Desktop.Forms
{
    public class PickingForm : MainForm
    {
        /// <summary>
        /// Outer grid that becomes the page Content; all other views are placed in its rows.
        /// </summary>
        Grid       _homeGrid;
        StackLayout _toolbar;

        /// <summary>
        /// Passes the label to the base form, then builds the layout synchronously inside the
        /// constructor.
        /// </summary>
        public PickingForm() : base("Picking")
        {
            ShowAppScreen();
        }

        void ShowAppScreen()
        {
            _homeGrid               = this.CreateContentGrid(true);
            Grid _header            = this.CreateHeaderGrid();

            // All bindings in header, toolbar and info bar resolve against this one shared model,
            // so changes to it show on every page bound the same way.
            BindingContext          = DesktopClient.AppHeaderModel;

            _toolbar                = this.CreateToolBar();

            // Column 0 and rows 0, 4 and 3; the rows, not the order of these calls, fix the
            // vertical layout.
            _homeGrid.Children.Add(_header,         0, 0);
            _homeGrid.Children.Add(_toolbar,        0, 4);
            _homeGrid.Children.Add(this.CreateInfoBar(), 0, 3);

            Content                 = _homeGrid;

            // Six equal star rows and columns with 5 units between rows; columns have no spacing
            // set here.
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

            // Row 2 of the outer grid receives this grid after Content was assigned, which still
            // updates the visible page.
            _homeGrid.Children.Add(_grid, 0, 2);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // base.OnAppearing runs first, then the speech cue is started on each appearance.
            DesktopClient.SpeakTextAsync("picking applications");
        }


    }
}
