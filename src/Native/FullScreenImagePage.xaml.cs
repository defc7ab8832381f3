using MR.Gestures;
using Evtetro.WMS.Sync.Services;
using XLabs.Ioc;
using Xamarin.Forms;

namespace Evtetro.WMS.Native
{
    public partial class FullScreenImagePage : MR.Gestures.ContentPage
    {
        public FullScreenImagePage()
        {
            // The XAML holds only an Image named theImage, showing the view model's ImageSource.
            InitializeComponent();
        }
    }
}
