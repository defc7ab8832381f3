/*
 * Lets shared code show an action sheet over a given page and await a string result.
 */
using System.Threading.Tasks;

using Xamarin.Forms;

namespace Evtetro.WMS.Desktop
{
    public interface IActionSheet
    {
        Task<string> UseActionSheet(Page p , string title, string cancel, string destruct, params string[] buttons);
    }

}
