using System.Collections.Generic;
using SQLite;

namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// A user's profile from the setup; its warehouses are not stored with it.
    /// </summary>
    [Table("Profile")]
    public class WMSProfile
    {
        [PrimaryKey]
        public int ProfileId { get; set; }

        [Ignore]
        public List<Warehouse> Warehouses { get; set; } = new List<Warehouse>();
    }
}
