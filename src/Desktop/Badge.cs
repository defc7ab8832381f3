using Xamarin.Forms;

namespace Evtetro.Common.UI
{
    /// <summary>
    /// A round count marker: the text sits in a coloured circle of the given size, and the
    /// marker hides while the text is empty or "0".
    /// </summary>
    public class Badge : ContentView
    {
        private readonly Frame _box;
        private readonly Label _label;

        public Badge(int size, double fontSize)
        {
            _label = new Label
            {
                FontSize = fontSize,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            _box = new Frame
            {
                WidthRequest = size,
                HeightRequest = size,
                CornerRadius = size / 2f,
                Padding = 0,
                HasShadow = false,
                BackgroundColor = Color.Red,
                Content = _label
            };
            Content = _box;
            IsVisible = false;
        }

        public string Text
        {
            get { return _label.Text; }
            set
            {
                _label.Text = value;
                IsVisible = !string.IsNullOrEmpty(value) && value != "0";
            }
        }

        public Color BoxColor
        {
            get { return _box.BackgroundColor; }
            set { _box.BackgroundColor = value; }
        }
    }
}
