/*
 * Maps one sales order line to a SQLite table keyed by ID. SalesOrderNo holds the order number
 * that is the ID of the SalesOrder header, and together with LineKey it names the line that
 * OrderTierDist rows distribute.
 */
using SQLite;

namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// A sales order line ("salesorderitem" dataset).
    /// </summary>
    public class SalesOrderItem : ISyncEntity
    {
        [PrimaryKey]
        public string ID { get; set; }
        public string CompanyCode { get; set; }
        public long RowID { get; set; }
        public bool IsDeleteRow { get; set; }
        public string SalesOrderNo { get; set; }
        public string LineKey { get; set; }
        public string ItemCode { get; set; }
        public string ItemCodeDesc { get; set; }
        public string WarehouseCode { get; set; }
        public string ProductType { get; set; }
        public string Valuation { get; set; }
        public string UnitOfMeasure { get; set; }
        public decimal UnitOfMeasureConvFactor { get; set; }
        public string SalesKitLineKey { get; set; }
        public string ExplodedKitItem { get; set; }
        /// <summary>
        /// Ordered, shipped and backordered quantities are separate decimal columns, and nothing
        /// here keeps them consistent with one another.
        /// </summary>
        public decimal QuantityOrdered { get; set; }
        public decimal QuantityShipped { get; set; }
        public decimal QuantityBackordered { get; set; }
    }
}
