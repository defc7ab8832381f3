/*
 * Maps one item's stock figures in one warehouse to a SQLite table keyed by ID. ItemCode and
 * WarehouseCode name the pair, and the decimal columns hold the quantities, reorder point and
 * average cost.
 */
using SQLite;

namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// Quantities of one item in one warehouse ("itemwarehouse" dataset).
    /// </summary>
    public class ItemWarehouse : ISyncEntity
    {
        [PrimaryKey]
        public string ID { get; set; }
        public string CompanyCode { get; set; }
        public long RowID { get; set; }
        public bool IsDeleteRow { get; set; }
        public string ItemCode { get; set; }
        public string WarehouseCode { get; set; }
        public string BinLocation { get; set; }
        public string BinLocationPrimary1 { get; set; }
        public decimal QuantityOnHand { get; set; }
        public decimal QuantityOnSalesOrder { get; set; }
        public decimal QuantityOnBackOrder { get; set; }
        public decimal QuantityOnPurchaseOrder { get; set; }
        public decimal QuantityInShipping { get; set; }
        public decimal ReorderPointQty { get; set; }
        public decimal AverageCost { get; set; }
        /// <summary>
        /// Kept as a string, not a DateTime, so queries compare it as text.
        /// </summary>
        public string LastPhysicalCountDate { get; set; }
    }
}
