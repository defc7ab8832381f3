using SQLite;

namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// A sales order header ("salesorder" dataset); ID is the order number. IsDirty/IsNew mark local edits, and ItemCount/ItemsAsString are the line summary UpdateOrderItemCounts builds (-1 = not built).
    /// </summary>
    public class SalesOrder : ISyncEntity
    {
        [PrimaryKey]
        public string ID { get; set; }
        public string CompanyCode { get; set; }
        public long RowID { get; set; }
        public bool IsDeleteRow { get; set; }
        public string OrderType { get; set; }
        public bool IsDirty { get; set; }
        public bool IsNew { get; set; }
        public int ItemCount { get; set; }
        public string ItemsAsString { get; set; }
    }
}
