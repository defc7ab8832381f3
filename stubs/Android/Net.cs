// Stands in for Android.Net and Android.Net.Wifi (Mono.Android): URIs and the Wi-Fi connection info.
namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }
}

namespace Android.Net.Wifi
{
    public class WifiManager : Java.Lang.Object
    {
        public WifiInfo ConnectionInfo { get; } = new WifiInfo();
    }

    public class WifiInfo : Java.Lang.Object
    {
        // Android 6 and later report this fixed address to apps.
        public string MacAddress { get; set; } = "02:00:00:00:00:00";
    }
}
