/*
 * Maps one purchase order line to a SQLite table keyed by ID. PurchaseOrderNo links the line to
 * its PurchaseOrder header, whose ID is the order number.
 */
using SQLite;

namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// A purchase order line ("purchaseorderitem" dataset).
    /// </summary>
    public class PurchaseOrderItem : ISyncEntity
    {
        [PrimaryKey]
        public string ID { get; set; }
        public string CompanyCode { get; set; }
        public long RowID { get; set; }
        public bool IsDeleteRow { get; set; }
        public string PurchaseOrderNo { get; set; }
    }
}
