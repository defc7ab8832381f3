/*
 * Defines three plain data shapes: a warehouse row with description and on-hand quantity, a
 * warehouse row with a UDF_Truck field, and a per-customer set of in-transit, consignment and
 * scanned warehouse codes.
 */
namespace Evtetro.WMS.Desktop.DataAccess
{
    public class UtilWarehouseLookup
    {
        public virtual string WarehouseCode { get; set; }

        public virtual string WarehouseDesc { get; set; }

        public virtual decimal QtyOnHand { get; set; }


    }

    /// <summary>
    /// Unlike UtilWarehouseLookup, its properties are not virtual, so derived types cannot override
    /// them.
    /// </summary>
    public class SkyLineWarehouseLookup
    {
        public string WarehouseCode { get; set; }

        public string WarehouseDesc { get; set; }

        public string UDF_Truck { get; set; }
    }

    public class ConsignmentWhse
    {
        public string CustomerCode { get; set; }
        public string WarehouseInTransit { get; set; }
        public string WarehouseConsignment { get; set; }
        public string WarehouseScanned { get; set; }
    }
}
