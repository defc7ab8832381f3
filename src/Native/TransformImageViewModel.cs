/*
 * View model for an image that can be transformed by gestures. Rotating gestures pass to the base
 * only while AllowRotate is true, and SetRotateCommand flips that flag. A single tap resets scale,
 * translation and rotation, and a double tap pops the page when Navigation is set.
 */
using System.Windows.Input;
using MR.Gestures;
using Evtetro.WMS.Sync.Services;
using XLabs.Ioc;
using Xamarin.Forms;

namespace Evtetro.WMS.Native
{
    public class TransformImageViewModel : TransformViewModel
    {
        /// <summary>
        /// Set by the page and not notified; a double tap does nothing while it is null.
        /// </summary>
        Xamarin.Forms.INavigation _navigation;
        bool _allowRotate;

        public Xamarin.Forms.ImageSource ImageSource
        {
            get
            {
                return _imageSource;
            }
            set
            {
                _imageSource = value;
                NotifyPropertyChanged(() => ImageSource);
            }
        }

        public Xamarin.Forms.INavigation Navigation
        {
            get
            {
                return _navigation;
            }
            set
            {
                _navigation = value;
            }
        }

        public bool AllowRotate
        {
            get
            {
                return _allowRotate;
            }
            set
            {
                _allowRotate = value;
                NotifyPropertyChanged(() => AllowRotate);
                // The icon depends on AllowRotate, so it is notified here as well.
                NotifyPropertyChanged(() => AllowRotateImageSource);
            }
        }

        public ICommand SetRotateCommand { get; protected set; }
        public Xamarin.Forms.ImageSource AllowRotateImageSource
        {
            // The cast uses Xamarin.Forms' implicit conversion from a file name to an ImageSource.
            // The setter ignores its value and only raises a notification.
            get => (Xamarin.Forms.ImageSource)(AllowRotate ? "rotate.png" : "rotate_locked.png");
            set
            {
                NotifyPropertyChanged(() => AllowRotateImageSource);
            }
        }


        protected override void OnSwiped(SwipeEventArgs e)
        {
            base.OnSwiped(e);
        }

        protected override void OnRotating(RotateEventArgs e)
        {
            // While rotation is off, the base handler is skipped, so Rotation stays unchanged.
            if (AllowRotate)
            {
                base.OnRotating(e);
            }
        }

        protected override void OnRotated(RotateEventArgs e)
        {
            if (AllowRotate)
            {
                base.OnRotated(e);
            }
        }

        protected override void OnTapped(TapEventArgs e)
        {
            base.OnTapped(e);
            // The reset happens on every single tap, whether or not rotation is allowed.
            Scale = 1;
            TranslationY = 0;
            TranslationX = 0;
            Rotation = 0;
        }

        protected override void OnDoubleTapped(TapEventArgs e)
        {
            base.OnDoubleTapped(e);
            // The animated pop is started but not awaited.
            if(Navigation != null)
                Navigation.PopAsync(true);
        }

        /// <summary>
        /// A placeholder that is shown until ImageSource is assigned.
        /// </summary>
        Xamarin.Forms.ImageSource _imageSource = Xamarin.Forms.ImageSource.FromFile("picture.png");

        public TransformImageViewModel()
        {
            // Each execution flips AllowRotate, which raises notifications for the flag and for
            // the icon.
            SetRotateCommand = new Command(() =>
                {
                    AllowRotate = !AllowRotate;
                });
        }
    }
}
