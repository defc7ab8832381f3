/*
 * An untyped XLabs dynamic list view with no added members.
 */
using Xamarin.Forms;
using XLabs.Forms.Controls;

namespace Evtetro.WMS.Desktop.Controls
{
    public class BasicList : DynamicListView<object>
    {
    }
}
