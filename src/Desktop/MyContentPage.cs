/*
 * Base page for the application screens. It forwards each layout helper to PageLayout and exposes
 * the icons the screens use through a Resources class, so every screen builds the same header,
 * content grid, toolbar and info bar.
 */
using Xamarin.Forms;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// Base page of the application screens: a ContentPage with the layout parts the screens are
    /// built from.
    /// </summary>
    public class MyContentPage : ContentPage
    {
        /// <summary>
        /// Page.Resources (a ResourceDictionary) would hide the icon catalogue from the screens,
        /// which name it as plain Resources; this passes the icons they use on to it.
        /// </summary>
        protected new static class Resources
        {
            /// <summary>
            /// Each of the 19 properties returns the Properties.Resources entry of the same name.
            /// An icon that a screen needs must be added here before it can be named as
            /// Resources.X.
            /// </summary>
            public static Image Tool_Enter { get { return Properties.Resources.Tool_Enter; } }
            public static Image Tool_Keyboard { get { return Properties.Resources.Tool_Keyboard; } }
            public static Image Review_btn { get { return Properties.Resources.Review_btn; } }
            public static Image Tool_Server { get { return Properties.Resources.Tool_Server; } }
            public static Image Tool_Process { get { return Properties.Resources.Tool_Process; } }
            public static Image Tool_Submit { get { return Properties.Resources.Tool_Submit; } }
            public static Image barcode_laser { get { return Properties.Resources.barcode_laser; } }
            public static Image DelItem_btn { get { return Properties.Resources.DelItem_btn; } }
            public static Image Tool_Settings { get { return Properties.Resources.Tool_Settings; } }
            public static Image Tool_Print_prompt { get { return Properties.Resources.Tool_Print_prompt; } }
            /// <summary>
            /// The print icons come in four variants: prompt, auto, active and plain.
            /// </summary>
            public static Image Tool_Print_auto { get { return Properties.Resources.Tool_Print_auto; } }
            public static Image Tool_Print_active { get { return Properties.Resources.Tool_Print_active; } }
            public static Image Tool_Print { get { return Properties.Resources.Tool_Print; } }
            public static Image Tool_Lookup { get { return Properties.Resources.Tool_Lookup; } }
            public static Image Tool_CheckData { get { return Properties.Resources.Tool_CheckData; } }
            public static Image Settings { get { return Properties.Resources.Settings; } }
            public static Image Login { get { return Properties.Resources.Login; } }
            public static Image DelLot_serial { get { return Properties.Resources.DelLot_serial; } }
            public static Image DelLot_btn { get { return Properties.Resources.DelLot_btn; } }
        }

        /// <summary>
        /// isMenu chooses an Auto-height toolbar row for menus and a fixed 50-unit row for
        /// application screens.
        /// </summary>
        protected Grid CreateContentGrid(bool isMenu = false)
        {
            return PageLayout.CreateContentGrid(isMenu);
        }

        protected Grid CreateHeaderGrid()
        {
            return PageLayout.CreateHeaderGrid();
        }

        protected StackLayout CreateToolBar()
        {
            return PageLayout.CreateToolBar();
        }

        /// <summary>
        /// MainForm has no matching helper, so only screens derived from this page get the tool
        /// grid.
        /// </summary>
        protected Grid CreateToolGrid()
        {
            return PageLayout.CreateToolGrid();
        }

        protected Label CreateInfoBar()
        {
            return PageLayout.CreateInfoBar();
        }
    }
}
