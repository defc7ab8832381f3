/*
 * An Editor that re-measures itself on each text change, so its layout follows the content.
 */
namespace Evtetro.WMS.Native
{
    using Xamarin.Forms;

    public class ExpandingEditor : Editor
    {
        public ExpandingEditor()
        {
            TextChanged += (sender, e) => InvalidateMeasure();
        }
    }
}
