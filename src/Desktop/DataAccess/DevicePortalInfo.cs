namespace Evtetro.WMS.Desktop.DataAccess
{
    /// <summary>
    /// The app version and platform this device reports to the portal.
    /// </summary>
    public class DevicePortalInfo
    {
        public string DeviceKey { get; set; }
        public string Manufacturing100Version { get; set; }
        public string OS { get; set; }
    }
}
