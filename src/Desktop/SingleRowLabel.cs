using Xamarin.Forms;

namespace Evtetro.WMS.Desktop
{
    /// <summary>A field caption kept to one row: its text never wraps onto a second line.</summary>
    public class SingleRowLabel : Label
    {
        public SingleRowLabel()
        {
            MaxLines = 1;
        }
    }
}
