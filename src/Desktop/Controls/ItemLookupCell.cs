/*
 * A list cell that shows a bold header, an indented detail line and, when the current user's
 * profile allows auto-loading item images, a 50 by 50 thumbnail to the left. Setting Header writes
 * the label and, under the same profile flag, loads an image for the header text as item code from
 * a URL built from the device's web address and port. Tapping the image pushes a full-screen image
 * page onto the desktop client's navigation. On Android, each binding-context change estimates the
 * row height from the header and detail text.
 */
using System;
using System.Threading.Tasks;
using Plugin.CurrentActivity;
using Evtetro.WMS.Native;
using Xamarin.Forms;

namespace Evtetro.WMS.Desktop.Controls
{
    public class ItemLookupCell : ViewCell
    {
        /// <summary>
        /// Created in CreateCell; the property-changed callbacks write straight into these labels.
        /// </summary>
        protected internal Label _Header;
        protected internal Label _Detail;
        /// <summary>
        /// Captured in the constructor and used by the Android height estimate in
        /// OnBindingContextChanged.
        /// </summary>
        double _DefaultFontSize;
        double _SmallFontSize;
        double _MicroFontSize;
        /// <summary>
        /// Built in the constructor before CreateCell, which adds it to the row, so the order of
        /// those two steps matters.
        /// </summary>
        private Image _imageView;

        /// <summary>
        /// Defaults to an empty string; every change goes through HeaderPropertyChanged, which may
        /// also start an image load.
        /// </summary>
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create("Header", typeof(string), typeof(ItemLookupCell), string.Empty,
                Xamarin.Forms.BindingMode.OneWay,
                null, HeaderPropertyChanged, null, null);

        public static readonly BindableProperty DetailProperty =
            BindableProperty.Create("Detail", typeof(string), typeof(ItemLookupCell), string.Empty,
                Xamarin.Forms.BindingMode.OneWay,
                null, DetailPropertyChanged, null, null);

        /// <summary>
        /// Holds a colour name that HeaderTextColorPropertyChanged converts with ColorFromName.
        /// </summary>
        public static readonly BindableProperty HeaderTextColorProperty =
            BindableProperty.Create("HeaderTextColor", typeof(string), typeof(ItemLookupCell), string.Empty,
                Xamarin.Forms.BindingMode.OneWay,
                null, HeaderTextColorPropertyChanged, null, null);

        public ItemLookupCell()
        {
            _DefaultFontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label));
            _SmallFontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            _MicroFontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));

            _imageView = new Image()
            {
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            View = CreateCell();

        }

        /// <summary>
        /// Later loads and tap handlers always target whatever image this property currently holds.
        /// </summary>
        public Image Image
        {
            get { return _imageView; }
            set
            {
                // A null value hides the existing image but keeps it as the target of later loads.
                if (value == null)
                {
                    _imageView.IsVisible = false;
                    return;
                }
                var parent = _imageView.Parent as Layout<View>;
                if (parent != null && parent.Children.Contains(_imageView))
                {
                    // Swaps the new image in at the same index, so it keeps its place before the
                    // text column.
                    parent.Children[parent.Children.IndexOf(_imageView)] = value;
                }
                _imageView = value;
                _imageView.IsVisible = true;
            }
        }

        /// <summary>
        /// Load the item image async
        /// </summary>
        /// <param name="cell">The item lookup call</param>
        /// <param name="itemCode">the item code</param>
        public static void LoadItemImage(ItemLookupCell cell, string itemCode)
        {
            // The returned task is discarded; callers that need to wait should use
            // LoadItemImageAsync.
            LoadItemImageAsync(cell, itemCode);
        }

        /// <summary>
        /// The 50 by 50 size is applied even for an empty item code; in that case the source and
        /// tap handler stay as they were.
        /// </summary>
        public async static Task LoadItemImageAsync(ItemLookupCell cell, string itemCode)
        {
            cell.Image.HeightRequest = 50;
            cell.Image.WidthRequest = 50;
            if (!string.IsNullOrEmpty(itemCode))
            {
                var imgUrl = new Services.ItemImageUrlBuilder($"https://{Services.DeviceSettings.DefaultSetup.WebAddress ?? "localhost"}:{Services.DeviceSettings.DefaultSetup.Port ?? "443"}", itemCode);
                var uri = imgUrl.GetUri();


                // The image is cached for 30 days (the TimeSpan is days, hours, minutes, seconds).
                cell.Image.Source = new UriImageSource
                {
                    Uri = uri,
                    CachingEnabled = true,
                    CacheValidity = new TimeSpan(30, 0, 0, 0)
                };

                // Clearing first keeps exactly one tap handler when a recycled cell loads another
                // item.
                cell.Image.GestureRecognizers.Clear();
                cell.Image.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    NumberOfTapsRequired = 1,
                    Command = new Command(async () =>
                    {
                        var imgPage = new FullScreenImagePage()
                        {
                            BindingContext = new TransformImageViewModel()
                            {
                                ImageSource = uri,
                                Navigation = DesktopClient.Form.Navigation
                            }
                        };
                        await DesktopClient.Form.Navigation.PushAsync(imgPage);
                    })
                });
            }
        }

        public string Header
        {
            get { return (string) GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public string Detail
        {
            get { return (string) GetValue(DetailProperty); }
            set { SetValue(DetailProperty, value); }
        }

        /// <summary>
        /// The header text doubles as the item code for the image lookup.
        /// </summary>
        public static void HeaderPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var l = (bindable as ItemLookupCell);
            l._Header.Text = (string) newValue;
            // Same profile flag that CreateCell checks before adding the image view to the row.
            if (Services.DeviceSettings.CurrentUser.MFProfile.AllowAutoLoadItemImage && !string.IsNullOrEmpty(l._Header.Text))
            {
                LoadItemImage(l, l._Header.Text);
            }
        }

        public static void DetailPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ItemLookupCell lc = bindable as ItemLookupCell;
            string val = (string) newValue;
            lc._Detail.Text = val;
        }

        public static void HeaderTextColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ItemLookupCell lc = bindable as ItemLookupCell;
            lc._Header.TextColor = ((string)newValue).ColorFromName();
        }

        /// <summary>
        /// Builds a horizontal row holding the optional image and a vertical column of header and
        /// detail; the detail sits in its own stack with 8 units of left padding to indent it.
        /// </summary>
        protected virtual View CreateCell()
        {
            var l = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(5.0, 5.0, 5.0, 5.0),
                Spacing = 2.0
            };
            StackLayout r1 = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Spacing= 2.0
            };
            this._Header = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                FontFamily = DesktopClient.FontFamily,
            };

            this._Detail = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Style = Device.Styles.SubtitleStyle,
                FontFamily = DesktopClient.FontFamily,
            };

            l.Children.Add(_Header);
            StackLayout r2 = new StackLayout
            {
                Padding = new Thickness(8.0, 0, 0, 0)
            };
            r2.Children.Add(_Detail);
            l.Children.Add(r2);

            if (Services.DeviceSettings.CurrentUser.MFProfile.AllowAutoLoadItemImage)
            {
                r1.Children.Add(_imageView);
            }
            r1.Children.Add(l);
            return r1;
        }

        /// <summary>
        /// Rough characters per wrapped line, the minimum row height, and the extra added when a
        /// row falls under that minimum.
        /// </summary>
        const int avgCharsInRow = 30;
        const int defaultHeight = 40;
        const int extraLineHeight = 20;
        /// <summary>
        /// Only on Android does this set Height; other platforms keep their own sizing.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Console.WriteLine(string.Format("Cell height: {0}", RenderHeight));
            if (Device.OS == TargetPlatform.Android)
            {
                string _Text;
                double height = 0;

                _Text = Header;
                var headerSize = GetPropertyHeight(_Text, _DefaultFontSize);
                // The header adds half the default font size as spacing, but only when it has
                // text. With a default size of 14, header "ABC" gives 17.5 + 7 = 24.5.
                height += headerSize == 0 ? 0 : headerSize + (_DefaultFontSize / 2);
                _Text = Detail;
                var detailSize = GetPropertyHeight(_Text, _SmallFontSize);
                height += detailSize;


                // Heights under 40 become 60, so the 24.5 example above yields 60 while 41 stays
                // 41.
                Height = height < defaultHeight ? (defaultHeight + extraLineHeight) : height;
            }
        }

        /// <summary>
        /// Counts one line per newline-separated segment plus one more per 30 characters in it
        /// (integer division), then multiplies by 1.25 times the font size. A 65-character line and
        /// a 10-character line give (1+2)+(1+0)=4 lines, which is 70 at size 14. Text that is empty
        /// after NullToEmptyString gives 0.
        /// </summary>
        double GetPropertyHeight(string text, double fontSize)
        {
            double size = 0;

            if (text.NullToEmptyString().Length > 0)
            {
                int lineCount = 0;
                string[] lines = text.Split('\n');
                for (int li = 0; li < lines.Length; li++)
                {
                    lineCount += (1 + (lines[li].Length / avgCharsInRow));
                }
                size = lineCount * (fontSize + fontSize / 4);
            }
            return size;
        }

    }
}
