// Stands in for the warehouse application's POForm.
using Xamarin.Forms;

namespace Evtetro.WMS.Desktop.Forms
{
    public class POForm : ContentPage
    {
    }
}
