// Stands in for the warehouse application's VelsarenShippingForm.
using Xamarin.Forms;

namespace Evtetro.WMS.Desktop.Forms
{
    public class VelsarenShippingForm : ContentPage
    {
    }
}
