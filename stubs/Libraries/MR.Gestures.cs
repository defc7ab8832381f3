// Stand-in for MR.Gestures: the page base and gesture event args the app names, and the licence key setting.
using System;

namespace MR.Gestures
{
    public class ContentPage : Xamarin.Forms.ContentPage
    {
    }

    public class TapEventArgs : EventArgs
    {
    }

    public class SwipeEventArgs : EventArgs
    {
    }

    public class RotateEventArgs : EventArgs
    {
    }
}

namespace MR.Gestures.Android
{
    public static class Settings
    {
        public static string LicenseKey { get; set; }
    }
}

namespace MR.Controls
{
    // The app imports this namespace without using anything from it.
    internal static class NamespaceMarker
    {
    }
}
