/*
 * A vertical stack filling its container in both directions; any single tap on it refreshes the
 * client view through DesktopClient.UpdateView with an empty string.
 */
using Xamarin.Forms;

namespace Evtetro.WMS.Desktop
{
	public class InputPanelListView : StackLayout
	{
		public InputPanelListView ()
		{
			Orientation = StackOrientation.Vertical;
			HorizontalOptions = LayoutOptions.FillAndExpand;
			VerticalOptions = LayoutOptions.FillAndExpand;
			TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer ();
			tapGestureRecognizer.NumberOfTapsRequired = 1;
			tapGestureRecognizer.Tapped += (sender, e) => {
				DesktopClient.UpdateView("");
			};
			GestureRecognizers.Add (tapGestureRecognizer);
		}
	}
}
