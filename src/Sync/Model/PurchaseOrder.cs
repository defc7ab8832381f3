using SQLite;

namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// A purchase order header ("purchaseorder" dataset); ID is the order number.
    /// </summary>
    public class PurchaseOrder : ISyncEntity
    {
        [PrimaryKey]
        public string ID { get; set; }
        public string CompanyCode { get; set; }
        public long RowID { get; set; }
        public bool IsDeleteRow { get; set; }
    }
}
