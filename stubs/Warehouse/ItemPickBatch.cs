// Stands in for the warehouse application's ItemPickBatch.
namespace Evtetro.WMS.Desktop.DataAccess.ERP
{
    public class ItemPickBatch
    {
        public string ItemBatchKey { get; set; }
        public string ItemBatch { get; set; }
        public string Comment { get; set; }
        public PitypeCode PiTypeCode { get; set; }
        public decimal QtyToComplete { get; set; }
        public decimal BatchQty { get; set; }
        public decimal Completed { get; set; }
        public string WarehouseCode { get; set; }
    }
}
