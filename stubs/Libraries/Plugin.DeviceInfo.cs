// Stand-in for Plugin.DeviceInfo: the device program sets the model it reports.
namespace Plugin.DeviceInfo
{
    public class DeviceInfoImplementation
    {
        public string Model { get; set; } = string.Empty;
    }

    public static class CrossDevice
    {
        public static DeviceInfoImplementation Device { get; } = new DeviceInfoImplementation();
    }
}
