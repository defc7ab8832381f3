using System.Collections.Generic;

namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// The setup the hub sends for this device: users, companies, warehouses, modifications and
    /// the registered devices.
    /// </summary>
    public class WMSSetup
    {
        public WMSSetup()
        {
            Users = new List<WMSUser>();
            Companies = new List<Evtetro.WMS.Desktop.DataAccess.Company>();
            Warehouses = new List<Warehouse>();
            Devices = new List<Evtetro.WMS.Desktop.DataAccess.PortalDevice>();
        }

        public List<WMSUser> Users { get; set; }
        public List<Evtetro.WMS.Desktop.DataAccess.Company> Companies { get; set; }
        public List<Warehouse> Warehouses { get; set; }
        public List<Evtetro.WMS.Desktop.DataAccess.Modification> Modifications { get; set; }
        public List<Evtetro.WMS.Desktop.DataAccess.PortalDevice> Devices { get; set; }
        public string ErrorDescription { get; set; }
    }
}
