/*
 * Builds the layout pieces shared by MainForm and MyContentPage. Callers create the content grid,
 * then place the header, info bar and toolbar or tool grid into its rows.
 */
using Xamarin.Forms;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// Builds the parts every screen is laid out from. The content grid has five rows: 0 header,
    /// 1 connection line, 2 content, 3 info bar, 4 toolbar.
    /// </summary>
    public static class PageLayout
    {
        /// <summary>
        /// Menu screens size the toolbar row to the full toolbar; application screens give it the
        /// fixed height of the tool grid.
        /// </summary>
        public static Grid CreateContentGrid(bool isMenu)
        {
            // Zero row and column spacing lets the five rows touch with no gap.
            var grid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand, RowSpacing = 0, ColumnSpacing = 0 };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The content row takes the height left after the other four rows. On a 600-high page
            // with a header of 30, a connection line of 20, an info bar of 20 and a 50 toolbar
            // row, content gets 480.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Application screens keep this row at 50 whatever the tool grid holds; menu screens
            // let the toolbar set its height.
            grid.RowDefinitions.Add(new RowDefinition { Height = isMenu ? GridLength.Auto : new GridLength(50) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            return grid;
        }

        /// <summary>
        /// Title on the left, then the server status the ping loop sets, then user and company,
        /// bound to the page's ApplicationHeaderModel.
        /// </summary>
        public static Grid CreateHeaderGrid()
        {
            var grid = new Grid { Padding = new Thickness(5, 2, 5, 2), ColumnSpacing = 5 };
            // The star column gives the title whatever width the status and user columns leave. A
            // long title is cut at its end rather than pushing them off screen.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var title = new Label { FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.TailTruncation, FontFamily = DesktopClient.FontFamily };
            title.SetBinding(Label.TextProperty, "Title");
            var user = new Label { HorizontalTextAlignment = TextAlignment.End, VerticalOptions = LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), FontFamily = DesktopClient.FontFamily };
            // Two values are joined with one space: UserId "U1" and CompanyCode "C01" show as "U1
            // C01".
            user.SetBinding(Label.TextProperty, new MultiBinding
            {
                Bindings = { new Binding("UserId"), new Binding("CompanyCode") },
                StringFormat = "{0} {1}"
            });
            var status = new Label { VerticalOptions = LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), FontFamily = DesktopClient.FontFamily };
            status.SetBinding(Label.TextProperty, "Connected");
            // Both the text and the background colour of the status come from the binding context,
            // so one source drives them together.
            status.SetBinding(VisualElement.BackgroundColorProperty, "ConnectionBackColor");
            // Children.Add takes the column and then the row, which puts title, status and user
            // left to right in row 0.
            grid.Children.Add(title, 0, 0);
            grid.Children.Add(status, 1, 0);
            grid.Children.Add(user, 2, 0);
            return grid;
        }

        public static StackLayout CreateToolBar()
        {
            // A horizontal stack centred on the page: its buttons keep their own widths and are
            // spaced 5 apart.
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 5,
                Padding = new Thickness(5)
            };
        }

        public static Grid CreateToolGrid()
        {
            // No columns are defined here, so the calling screen adds the column layout its
            // buttons need.
            return new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, ColumnSpacing = 5, Padding = new Thickness(5) };
        }

        public static Label CreateInfoBar()
        {
            // The bar fills the width and wraps long messages onto more lines instead of cutting
            // them off.
            return new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                BackgroundColor = Color.Transparent,
                FontFamily = DesktopClient.FontFamily
            };
        }
    }
}
