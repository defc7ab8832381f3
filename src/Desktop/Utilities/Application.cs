using Evtetro.WMS.Native;
using XLabs.Ioc;

namespace Evtetro.WMS.Desktop.Helpers
{
    /// <summary>
    /// The running app's version, as the device service reports it.
    /// </summary>
    public static class Application
    {
        public static string ProductVersion
        {
            get { return Resolver.Resolve<IDeviceService>().AppVersionName; }
        }
    }
}
