using Xamarin.Forms;

namespace Evtetro.WMS.Desktop
{
    /// <summary>The item inquiry lookup, whose rows open the lot and bin detail of a line.</summary>
    public class LookupInquiryForm : LookupForm
    {
        public LookupInquiryForm(INavigation nav) : base(nav)
        {
        }
    }
}
