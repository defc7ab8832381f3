using SQLite;

namespace Evtetro.WMS.Desktop.DataAccess
{
    /// <summary>
    /// A device registered on the portal for this customer.
    /// </summary>
    public class PortalDevice
    {
        [PrimaryKey]
        public string DeviceKey { get; set; }
        public string DeviceName { get; set; }
        public bool Active { get; set; }
    }
}
