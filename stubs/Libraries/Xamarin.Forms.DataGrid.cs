// Stand-in for Xamarin.Forms.DataGrid: the app only initialises the component.
namespace Xamarin.Forms.DataGrid
{
    public static class DataGridComponent
    {
        // The grid is not used by any page, so there is nothing to set up.
        public static void Init()
        {
        }
    }
}
