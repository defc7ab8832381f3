using Xamarin.Forms;

namespace Evtetro.WMS.Desktop
{
    /// <summary>A label that draws one glyph of the FontAwesome icon font.</summary>
    public class FontAwesomeIcon : Label
    {
        public const string FontName = "FontAwesome";

        public FontAwesomeIcon() : this(string.Empty)
        {
        }

        public FontAwesomeIcon(string icon)
        {
            FontFamily = FontName;
            Text = icon;
        }

        /// <summary>The glyphs the app draws, by their code points in the font.</summary>
        public static class Icon
        {
            public const string Checkmark = "\uf00c";
            public const string EmptySquare = "\uf096";
            public const string CaretLeft = "\uf0d9";
            public const string CaretRight = "\uf0da";
        }
    }
}
