// Stands in for the warehouse application's PhysicalCountsForm.
using Xamarin.Forms;

namespace Evtetro.WMS.Desktop.Forms
{
    public class PhysicalCountsForm : ContentPage
    {
    }
}
