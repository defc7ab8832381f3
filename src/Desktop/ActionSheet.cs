using System.Threading.Tasks;
using Xamarin.Forms;

namespace Evtetro.WMS.Desktop
{
    /// <summary>Shows an action sheet over the given page and returns the button chosen.</summary>
    public class ActionSheet : IActionSheet
    {
        public Task<string> UseActionSheet(Page p, string title, string cancel, string destruct, params string[] buttons)
        {
            return p.DisplayActionSheet(title, cancel, destruct, buttons);
        }
    }
}
