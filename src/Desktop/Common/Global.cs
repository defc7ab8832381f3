using Xamarin.Forms;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// Global.Resources is the name some screens use for Properties.Resources.
    /// </summary>
    public static class Global
    {
        public static class Resources
        {
            public static Image Tool_Enter => Properties.Resources.Tool_Enter;
            public static Image Tool_Keyboard => Properties.Resources.Tool_Keyboard;
            public static Image Review_btn => Properties.Resources.Review_btn;
        }
    }
}
