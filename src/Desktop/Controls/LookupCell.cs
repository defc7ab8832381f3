/*
 * A list cell with a bold header, an indented detail line and a row of two small accent-coloured
 * option labels. Each bindable string property writes straight into its label through a change
 * callback. A header colour name recolours the header and keeps it bold unless the name is blank
 * or black. CreateCell is virtual and is called from the constructor, so subclasses can wrap or
 * extend the view. On Android, a binding-context change estimates the row height from the header,
 * the detail and the joined option text.
 */
using System;
using Plugin.CurrentActivity;
using Evtetro.WMS.Native;
using Xamarin.Forms;

namespace Evtetro.WMS.Desktop.Controls
{
    public class LookupCell : ViewCell
    {
        /// <summary>
        /// Created by CreateCell. A subclass that calls CreateCell again gets new label instances,
        /// and the callbacks then write to those.
        /// </summary>
        protected internal Label _Header;
        protected internal Label _Detail;
        protected internal Label _Opt1;
        protected internal Label _Opt2;

        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create("Header", typeof(string), typeof(LookupCell), string.Empty,
                Xamarin.Forms.BindingMode.OneWay,
                null, HeaderPropertyChanged, null, null);

        public static readonly BindableProperty DetailProperty =
            BindableProperty.Create("Detail", typeof(string), typeof(LookupCell), string.Empty,
                Xamarin.Forms.BindingMode.OneWay,
                null, DetailPropertyChanged, null, null);

        public static readonly BindableProperty Opt1Property =
            BindableProperty.Create("Opt1", typeof(string), typeof(LookupCell), string.Empty,
                Xamarin.Forms.BindingMode.OneWay,
                null, Opt1PropertyChanged, null, null);

        public static readonly BindableProperty Opt2Property =
            BindableProperty.Create("Opt2", typeof(string), typeof(LookupCell), string.Empty,
                Xamarin.Forms.BindingMode.OneWay,
                null, Opt2PropertyChanged, null, null);
        
        /// <summary>
        /// Takes a colour name string rather than a Color; the change callback converts it.
        /// </summary>
        public static readonly BindableProperty HeaderTextColorProperty =
            BindableProperty.Create("HeaderTextColor", typeof(string), typeof(LookupCell), string.Empty,
                Xamarin.Forms.BindingMode.OneWay,
                null, HeaderTextColorPropertyChanged, null, null);

        public string HeaderTextColor
        {
            get { return (string) GetValue(HeaderTextColorProperty); }
            set { SetValue(HeaderTextColorProperty, value); }
        }

        /// <summary>
        /// Reads and writes the detail label directly rather than through a bindable property, so
        /// it cannot be a binding target.
        /// </summary>
        public Xamarin.Forms.Color DetailTextColor
        {
            get { return _Detail.TextColor; }
            set { _Detail.TextColor = value; }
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

        public string Opt1
        {
            get { return (string) GetValue(Opt1Property); }
            set { SetValue(Opt1Property, value); }
        }

        public string Opt2
        {
            get { return (string) GetValue(Opt2Property); }
            set { SetValue(Opt2Property, value); }
        }

        /// <summary>
        /// The callbacks cast with as and write through the result, so they work only on LookupCell
        /// instances.
        /// </summary>
        public static void HeaderPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as LookupCell)._Header.Text = (string) newValue;
        }

        public static void DetailPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var lc = bindable as LookupCell;
            var val = (string) newValue;
            lc._Detail.Text = val;
        }

        public static void Opt1PropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as LookupCell)._Opt1.Text = (string) newValue;
        }

        public static void Opt2PropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as LookupCell)._Opt2.Text = (string) newValue;
        }

        /// <summary>
        /// For example, "Red" sets a red header and bold text, while "" or "BLACK" set the colour
        /// but leave FontAttributes as it is, without resetting it to normal. The header is already
        /// bold from CreateCell.
        /// </summary>
        public static void HeaderTextColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var lc = bindable as LookupCell;
            lc._Header.TextColor = ((string)newValue).ColorFromName();
            if (((string)newValue).NullToEmptyString() != "" && ((string)newValue).NullToEmptyString().ToLower() != "black")
            {
                lc._Header.FontAttributes = FontAttributes.Bold;
            }
        }
        
        /// <summary>
        /// Field initializers run before the constructor body, so these sizes are ready before
        /// CreateCell and any height estimate.
        /// </summary>
        double _DefaultFontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label));
        double _SmallFontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
        double _MicroFontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));

        /// <summary>
        /// For a subclass that overrides CreateCell, this call runs the override before the
        /// subclass's own constructor body has run.
        /// </summary>
        public LookupCell()
        {
            View = CreateCell();
        }

        /// <summary>
        /// Layout: a vertical stack of the header, the detail inside an 8-unit left-padded stack,
        /// and a horizontal row with Opt1 at the start and Opt2 at the end.
        /// </summary>
        protected virtual View CreateCell()
        {
            var l = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(5.0, 5.0, 5.0, 5.0),
                Spacing = 2.0
            };
            var v = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 2.0
            };

            this._Header = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof (Label)),
                TextColor = Xamarin.Forms.Color.Default,
                FontFamily = DesktopClient.FontFamily
            };

            this._Detail = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof (Label)),
                Style = Device.Styles.SubtitleStyle,
                FontFamily = DesktopClient.FontFamily
            };

            this._Opt1 = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof (Label)),
                TextColor = Xamarin.Forms.Color.Accent,
                FontFamily = DesktopClient.FontFamily
            };

            this._Opt2 = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof (Label)),
                TextColor = Xamarin.Forms.Color.Accent,
                FontFamily = DesktopClient.FontFamily
            };

            v.Children.Add(_Opt1);
            v.Children.Add(_Opt2);

            l.Children.Add(_Header);
            var r = new StackLayout
            {
                Padding = new Thickness(8.0, 0, 0, 0)
            };
            r.Children.Add(_Detail);
            l.Children.Add(r);
            l.Children.Add(v);

            return l;
        }

        /// <summary>
        /// Uses 35 characters per estimated row, compared with 30 in ItemLookupCell.
        /// </summary>
        const int avgCharsInRow = 35;
        const int defaultHeight = 40;
        const int extraLineHeight = 20;

        /// <summary>
        /// Only on Android does this set Height, adding the header (plus half the default font
        /// size), the detail and the option row.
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
                height += headerSize == 0 ? 0 : headerSize + (_DefaultFontSize / 2);
                _Text = Detail;
                var detailSize = GetPropertyHeight(_Text, _SmallFontSize);
                height += detailSize;
                // The two options share one row, so they are measured as one joined string in the
                // micro size. Two null options join to an empty string and add 0.
                _Text = Opt1 + Opt2;
                var microSize = GetPropertyHeight(_Text, _MicroFontSize);
                height += microSize;

                
                // Totals under 40 become 60; a header-only row at size 14 (24.5) ends up 60.
                Height = height < defaultHeight ? (defaultHeight + extraLineHeight) : height; 
            }
        }

        /// <summary>
        /// Splits on newlines and counts 1 + length/35 lines per segment, times 1.25 times the font
        /// size. "Bin A\nBin B" at size 12 gives 2 lines, which is 30. Null or empty text gives 0.
        /// </summary>
        double GetPropertyHeight(string text, double fontSize)
        {
            double size = 0;

            if (!string.IsNullOrEmpty(text))
            {
                int lineCount = 0;
                string[] lines = text.Split('\n');
                for (int li = 0; li < lines.Length; li++)
                {
                    lineCount += (1 + (lines[li].Length / avgCharsInRow));
                }
                size = lineCount*(fontSize + fontSize/4);
            }
            return size;
        }
    }
}
