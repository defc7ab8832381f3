using Evtetro.WMS.Desktop.DataAccess;
using Xamarin.Forms;

namespace Evtetro.WMS.Desktop
{
    /// <summary>The pallet lookup: its lists hold pallets rather than item lines.</summary>
    public class LookupPalletForm : LookupForm
    {
        public LookupPalletForm(INavigation nav) : base(nav)
        {
        }

        public new SortableBindingList<PalletLookup> DataSourcePrimary { get; set; }

        public new SortableBindingList<PalletLookup> DataSourceSecondary { get; set; }
    }
}
