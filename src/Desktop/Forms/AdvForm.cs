/*
 * Builds the "Advanced" menu page. The constructor calls ShowAppScreen once, which places a
 * header, a six-by-six grid, an info bar and a toolbar into rows 0, 2, 3 and 4 of the content
 * grid. It also binds the page to the shared DesktopClient.AppHeaderModel. OnAppearing then
 * announces the page by speech each time it is shown, so the layout is already complete before the
 * first announcement.
 */
using Xamarin.Forms;

using Evtetro.WMS.Desktop.Properties;

namespace Evtetro.WMS.Desktop.Forms
{
    public class AdvForm : MainForm
    {
        /// <summary>
        /// Root layout of the page; it becomes Content and receives every other view by row index.
        /// </summary>
        Grid       _homeGrid;
        StackLayout _toolbar;

        /// <summary>
        /// The label is handed to the MainForm constructor, and the layout is built right after, so
        /// no view exists until ShowAppScreen returns.
        /// </summary>
        public AdvForm() : base("Advanced")
        {
            ShowAppScreen();
        }

        void ShowAppScreen()
        {
            _homeGrid               = this.CreateContentGrid(true);
            Grid _header            = this.CreateHeaderGrid();

            // Setting BindingContext on the page lets the header, toolbar and info bar bind to the
            // shared header model, because the context flows down to every view placed under
            // Content.
            BindingContext          = DesktopClient.AppHeaderModel;

            _toolbar                = this.CreateToolBar();

            // Children.Add takes column first, then row, so each piece sits in column 0 and row 1
            // receives no child here.
            _homeGrid.Children.Add(_header              , 0, 0);
            _homeGrid.Children.Add(_toolbar,              0, 4);
            _homeGrid.Children.Add(this.CreateInfoBar(), 0, 3);

            Content                 = _homeGrid;

            // Six star rows and six star columns split the space evenly. Each cell gets one sixth
            // of the width and one sixth of the height, with the height reduced by the five 5-unit
            // gaps between rows.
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

            // The grid still shows although Content was set earlier, because _homeGrid is already
            // the live page content.
            _homeGrid.Children.Add(_grid, 0, 2);           
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, including a return to this page, not only the first.
            DesktopClient.SpeakTextAsync("advanced applications");
        }

    }
}
