// Stands in for Android.Views and Android.Views.InputMethods (Mono.Android): windows, menus and the soft keyboard.
using System;
using Android.Content;

namespace Android.Views
{
    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0x00,
        StateUnchanged = 0x01,
        StateHidden = 0x02,
        StateAlwaysHidden = 0x03,
        StateVisible = 0x04,
        StateAlwaysVisible = 0x05,
        AdjustResize = 0x10,
    }

    public enum WindowFeatures
    {
        ActionBar = 8,
    }

    public class Window : Java.Lang.Object
    {
        public SoftInput SoftInputMode { get; private set; }

        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
    }

    public class View : Java.Lang.Object
    {
        public Android.OS.IBinder WindowToken => null;
    }

    public interface IMenu : Android.Runtime.IJavaObject
    {
    }

    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int ItemId { get; }
    }

    public class ViewConfiguration : Java.Lang.Object
    {
        public static ViewConfiguration Get(Context context) => new ViewConfiguration();
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0,
    }

    public class InputMethodManager : Java.Lang.Object
    {
        static readonly InputMethodManager instance = new InputMethodManager();

        public static InputMethodManager FromContext(Context context) => instance;

        /// <summary>
        /// Hides nothing; reports true for any non-null token, but View.WindowToken here is always
        /// null, so passing a view's token gives false.
        /// </summary>
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => windowToken != null;
    }
}
