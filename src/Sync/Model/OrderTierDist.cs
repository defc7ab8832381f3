/*
 * Maps one distribution row of a sales order line to a SQLite table keyed by ID. SalesOrderNo with
 * LineKey points at the SalesOrderItem, and the row adds the warehouse, bin, pallet, lot and
 * quantity for that share.
 */
using SQLite;

namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// A lot/bin distribution of a sales order line ("ordertierdist" dataset).
    /// </summary>
    public class OrderTierDist : ISyncEntity
    {
        [PrimaryKey]
        public string ID { get; set; }
        public string CompanyCode { get; set; }
        public long RowID { get; set; }
        public bool IsDeleteRow { get; set; }
        public string SalesOrderNo { get; set; }
        public string LineKey { get; set; }
        public string ItemCode { get; set; }
        public string WarehouseCode { get; set; }
        public string BinLocation { get; set; }
        public string PalletID { get; set; }
        public string LotSerialNo { get; set; }
        public decimal QuantityOrdered { get; set; }
    }
}
