/*
 * Builds the cell for a chat message drawn on the left side. It shows an avatar, a colored bubble
 * holding the message text and an image, a tail icon pointing from the bubble toward the avatar,
 * and a timestamp and name label in a lower row. BuildCell creates each control and stores most of
 * them in the inherited fields _avatar, _names, _message, _when, _image and _bubble. It then
 * places them in a five-column, two-row grid, which it returns.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using Evtetro.WMS.Desktop;
using Xamarin.Forms;

namespace Evtetro.WMS.Native
{
	public class ChatLeftMessageItem : ChatMessageItemBase
	{
        public override View BuildCell()
        {
            // The same color fills both the bubble and its tail, so the tail looks like part of
            // the bubble; Android gets one tone and every other platform another.
            var bgColor = Device.OS == TargetPlatform.Android ?
                (Color.FromRgb(247, 229, 139)) :
                (Color.FromRgb(229, 229, 232));


            var textColor = Color.Black;

            _avatar = new CircleImage
            {                
                Source = "empty_avatar.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BorderColor = Color.Gray,
                BorderThickness = 2,
                WidthRequest = 35,
                HeightRequest = 35,
                Aspect = Aspect.AspectFill
            };

            // The sender label uses two thirds of the Micro size on phones or the Small size
            // elsewhere; if the named size were 12, the font would be 8.04.
            _names = new Label
            {
                FontSize = 0.67 * Device.GetNamedSize(Device.Idiom == TargetIdiom.Phone ? NamedSize.Micro : NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start
            };

            _message = new Label
            {
                FontFamily = FontFamily,
                HorizontalOptions = LayoutOptions.Start,
                FontSize = Device.GetNamedSize(Device.Idiom == TargetIdiom.Phone ? NamedSize.Medium : NamedSize.Large, typeof(Label)),
                TextColor = textColor                
            };

            _when = new Label
            {
                FontSize = Device.GetNamedSize(Device.Idiom == TargetIdiom.Phone ? NamedSize.Micro : NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Gray                
            };

            _image = new Image
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Aspect = Aspect.AspectFit
            };

            // This placeholder picture is bound to _image rather than to the cell's data, so the
            // "IsLoading" path resolves on the Image control itself and the placeholder is visible
            // only while _image is loading.
            var imageActivity = new Image
            {                
                Source = "picture.png",
                BindingContext = _image
            };

            imageActivity.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");

            // Text, placeholder and image stack vertically inside the bubble, so an empty label or
            // an image without a source adds little height.
            var state = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    _message,
                    imageActivity,
                    _image
                }
            };

            _bubble = new Frame
            {                
                Padding = new Thickness(10),              
                HasShadow = false,           
                BackgroundColor = bgColor,
                Content = state
            };

            // Columns are the avatar (40), the tail (10), the bubble sized to its content (Auto),
            // a Star filler that takes the leftover width so the bubble hugs the left, and a
            // 40-unit right margin. The Star row holds the bubble and the Auto row holds the
            // timestamp and name.
            var grid = new Grid
            {                
                ColumnSpacing = 0,
                Padding = new Thickness(5, 5, 5, 5),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 40 },
                    new ColumnDefinition { Width = 10 },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = 40 }                
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = GridLength.Auto }
                },
            };

            // The caret sits right-aligned in the 10-unit tail column, and TranslationX of 1
            // nudges it one unit into the bubble's edge so no seam shows between them.
            var bubbleTail = new FontAwesomeIcon(FontAwesomeIcon.Icon.CaretLeft)
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,                
                FontSize = 20,
                TextColor = bgColor,
                TranslationX = 1
            };

            // The name goes under the avatar (column 0, row 1) and the timestamp goes under the
            // bubble (column 2, row 1).
            grid.Children.Add(_avatar, 0, 0);
            grid.Children.Add(bubbleTail, 1, 0);
            grid.Children.Add(_bubble, 2, 0);
            grid.Children.Add(_when, 2, 1);
            grid.Children.Add(_names, 0, 1);

            return grid;
        }
    }
}
