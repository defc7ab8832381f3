/*
 * Builds the mirrored cell for a chat message drawn on the right side. The avatar is at the far
 * right, the bubble sits just left of it with a tail pointing right, and the timestamp and name
 * form a lower row. It fills the same inherited fields as the left-side cell, but picks the text
 * color per platform and shows no loading placeholder for the image.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using Evtetro.WMS.Desktop;
using Xamarin.Forms;

namespace Evtetro.WMS.Native
{
	public class ChatRightMessageItem : ChatMessageItemBase
    {
        public override View BuildCell()
        {
            // The bubble and tail share one per-platform color, and the text color below switches
            // with it, black on Android and white elsewhere, so each bubble tone has its own text
            // contrast.
            var bgColor = Device.OS == TargetPlatform.Android ?
                (Color.FromRgb(198, 232, 241)) :
                (Color.FromRgb(36, 142, 246));

            var textColor = Device.OS == TargetPlatform.Android ?
                (Color.Black) : (Color.White);

            _avatar = new CircleImage
            {                
                Source = "empty_avatar.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BorderColor = Color.Green,
                BorderThickness = 2,
                WidthRequest = 35,
                HeightRequest = 35,
                Aspect = Aspect.AspectFill
            };

            _names = new Label
            {
                FontSize = 0.67 * Device.GetNamedSize(Device.Idiom == TargetIdiom.Phone ? NamedSize.Micro : NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start
            };

            // The label itself starts at the left of the bubble, but its lines are right-aligned
            // within it.
            _message = new Label
            {
                FontFamily = FontFamily,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = Device.GetNamedSize(Device.Idiom == TargetIdiom.Phone ? NamedSize.Medium : NamedSize.Large, typeof(Label)),
                TextColor = textColor
            };

            // EndAndExpand plus end alignment pushes the timestamp to the right edge of the bubble
            // column, under the bubble's right side.
            _when = new Label
            {         
                FontSize = Device.GetNamedSize(Device.Idiom == TargetIdiom.Phone ? NamedSize.Micro : NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,                
                TextColor = Color.Gray
            };

            // Source starts as null, so the image takes no visible content until a source is
            // assigned.
            _image = new Image
            {                
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Aspect = Aspect.AspectFit,
                Source = null
            };

            var state = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    _message,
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

            // Columns mirror the left cell: a 40-unit left margin, a Star filler that pushes the
            // Auto-sized bubble to the right, the 10-unit tail column and the 40-unit avatar
            // column.
            var grid = new Grid
            {
                ColumnSpacing = 0,
                Padding = new Thickness(5, 5, 5, 5),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 40 },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                    new ColumnDefinition { Width = 10 },
                    new ColumnDefinition { Width = 40 }                    
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            // TranslationX of -1 shifts the caret one unit left so it overlaps the bubble's right
            // edge.
            var bubbleTail = new FontAwesomeIcon(FontAwesomeIcon.Icon.CaretRight)
            {
                VerticalOptions = LayoutOptions.Center,                
                FontSize = 20,
                TextColor = bgColor,
                TranslationX = -1
            };

            // The avatar and name share column 4, the tail takes column 3, and the bubble and
            // timestamp share column 2 in rows 0 and 1.
            grid.Children.Add(_avatar, 4, 0);
            grid.Children.Add(bubbleTail, 3, 0);
            grid.Children.Add(_bubble, 2, 0);
            grid.Children.Add(_when, 2, 1);
            grid.Children.Add(_names, 4, 1);

            return grid;
        }
    }
}
