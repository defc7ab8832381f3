using Evtetro.WMS.Native;
using XLabs.Ioc;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// Device facts read from the registered device service.
    /// </summary>
    public static class DeviceHelper
    {
        public static string PLATFORM
        {
            get { return Resolver.Resolve<IDeviceService>().PLATFORM; }
        }
    }
}
