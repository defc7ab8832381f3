using Xamarin.Forms;

namespace Evtetro.WMS.Desktop
{
    /// <summary>The item lookup: a lookup form with its search bar shown, filtering as the user types.</summary>
    public class LookupItemForm : LookupForm
    {
        public LookupItemForm(INavigation nav) : base(nav, true)
        {
        }

        public LookupItemForm(LookupButtons buttons, INavigation nav) : base(buttons, nav, true)
        {
        }
    }
}
