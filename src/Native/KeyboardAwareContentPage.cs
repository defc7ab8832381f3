/*
 * A ContentPage that only adds two public fields, a touch flag and a ListView reference.
 */
namespace Evtetro.WMS.Native
{
	using Xamarin.Forms;

	public class KeyboardAwareContentPage : ContentPage
	{
		public bool CancelsTouchesInView;
		public ListView ListViewContent;
	}
}
