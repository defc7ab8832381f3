/*
 * Builds a page holding a bold label with the reader's name, a switch for the global include-image
 * flag and a Done button that pops the page. Toggling writes the flag and also tells an attached
 * reader device at once, so the choice takes effect without reconnecting.
 */
using Xamarin.Forms;

namespace Evtetro.WMS.Desktop.Views
{
    /// <summary>
    /// Settings of the attached DataMan reader: whether scans bring the barcode image along.
    /// The home screen locks itself before opening this page; the page unlocks it on showing.
    /// </summary>
    public class CognexSettings : ContentPage
    {
        private readonly INavigation _navigation;

        public CognexSettings(INavigation navigation)
        {
            _navigation = navigation;
            Title = "Scanner Settings";

            // The switch starts from the current global flag, so reopening the page shows the last
            // choice.
            var includeImage = new Switch { IsToggled = global::ScannerHardware.ScannerHardware.IncludeBarcodeImage };
            includeImage.Toggled += (s, e) =>
            {
                global::ScannerHardware.ScannerHardware.IncludeBarcodeImage = e.Value;
                // With no reader attached the call is skipped, and the flag set just above still
                // keeps the choice.
                global::ScannerHardware.ScannerHardware.ReaderDevice?.EnableImage(e.Value);
            };
            var done = new Button { Text = "Done" };
            // Pops from the navigation stack passed in, so the page has to be pushed onto that
            // same stack.
            done.Clicked += async (s, e) => await _navigation.PopAsync(true);

            Content = new StackLayout
            {
                Padding = DesktopClient.ScreenPadding,
                Children =
                {
                    new Label { Text = global::ScannerHardware.ScannerHardware.ScannerName ?? string.Empty, FontAttributes = FontAttributes.Bold },
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { new Label { Text = "Include barcode image", VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.StartAndExpand }, includeImage }
                    },
                    done
                }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            DesktopClient.UnlockScreen();
        }
    }
}
