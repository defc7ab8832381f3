// Stands in for the warehouse application's ShippingForm.
using Xamarin.Forms;

namespace Evtetro.WMS.Desktop.Forms
{
    public class ShippingForm : ContentPage
    {
    }
}
