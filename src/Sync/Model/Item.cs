/*
 * Maps one item master row to a SQLite table keyed by ID. Quantities, costs and prices are
 * decimals. LastReceiptDate and LastSoldDate are plain strings, so ordering or comparing them in a
 * query works on text, not on dates.
 */
using SQLite;

namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// Offline copy of an item master row, filled from the sync file's "item" dataset.
    /// </summary>
    public class Item : ISyncEntity
    {
        [PrimaryKey]
        public string ID { get; set; }
        public string CompanyCode { get; set; }
        public long RowID { get; set; }
        public bool IsDeleteRow { get; set; }
        public string ItemCode { get; set; }
        public string ItemCodeDesc { get; set; }
        public string ItemType { get; set; }
        public string ProductType { get; set; }
        public string ProductLine { get; set; }
        public string Valuation { get; set; }
        public string StandardUnitOfMeasure { get; set; }
        public string SalesUnitOfMeasure { get; set; }
        public decimal SalesUMConvFctr { get; set; }
        public string PurchaseUnitOfMeasure { get; set; }
        public decimal PurchaseUMConvFctr { get; set; }
        public decimal StandardUnitCost { get; set; }
        public decimal StandardUnitPrice { get; set; }
        public decimal QuantityOnHand { get; set; }
        public string InActiveItem { get; set; }
        public string InventoryCycle { get; set; }
        public string LastReceiptDate { get; set; }
        public string LastSoldDate { get; set; }
        /// <summary>
        /// FileNames rows are read from this column by a query that selects ImageFile as FileName.
        /// </summary>
        public string ImageFile { get; set; }
        public string UDF_DEVICE_ID { get; set; }
    }
}
