namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// One company's part of a sync request and of the answer the server puts in the sync file.
    /// Last...RowId is the highest local RowID per table, Last...Load the stamp of the last full load
    /// and Last...Sync the stamp of the last change sync per dataset. SyncType is a bit mask of the
    /// datasets the company syncs for its warehouse: 1 item, 2 bin, 4 sales order, 8 purchase order.
    /// </summary>
    public class Record100SyncRequest
    {
        public string CompanyCode { get; set; }
        public byte SyncType { get; set; }

        public long LastItemRowId { get; set; }
        public long LastAliasItemRowId { get; set; }
        public long LastItemWarehouseRowId { get; set; }
        public long LastItemLotSerialRowId { get; set; }
        public long LastItemFreezeRowId { get; set; }
        public long LastPalletRowId { get; set; }
        public long LastUnitOfMeasureRowId { get; set; }
        public long LastPurchaseOrderRowId { get; set; }
        public long LastPurchaseOrderItemRowId { get; set; }
        public long LastSalesOrderRowId { get; set; }
        public long LastSalesOrderItemRowId { get; set; }
        public long LastJobMasterRowId { get; set; }
        public long LastCostCodeRowId { get; set; }
        public long LastProductLineRowId { get; set; }
        public long LastGlAccountRowId { get; set; }
        public long LastBinLocationRowId { get; set; }
        public long LastSalesOrderDistributionRowId { get; set; }
        public long LastInvoiceDistributionRowId { get; set; }

        public long LastItemLoad { get; set; }
        public long LastAliasItemLoad { get; set; }
        public long LastItemWarehouseLoad { get; set; }
        public long LastItemLotSerialLoad { get; set; }
        public long LastItemFreezeLoad { get; set; }
        public long LastBinLoad { get; set; }
        public long LastPalletLoad { get; set; }
        public long LastUnitOfMeasureLoad { get; set; }
        public long LastSalesOrderLoad { get; set; }
        public long LastSalesOrderItemLoad { get; set; }
        public long LastOrderTierLoad { get; set; }
        public long LastPurchaseOrderLoad { get; set; }
        public long LastPurchaseOrderItemLoad { get; set; }
        public long LastJobMasterLoad { get; set; }
        public long LastCostCodeLoad { get; set; }
        public long LastGlAccountLoad { get; set; }
        public long LastProductLineLoad { get; set; }
        public long LastInvoiceTierLoad { get; set; }

        public long LastItemSync { get; set; }
        public long LastAliasItemSync { get; set; }
        public long LastItemWarehouseSync { get; set; }
        public long LastItemLotSerialSync { get; set; }
        public long LastItemFreezeSync { get; set; }
        public long LastBinSync { get; set; }
        public long LastPalletSync { get; set; }
        public long LastUnitOfMeasureSync { get; set; }
        public long LastSalesOrderSync { get; set; }
        public long LastSalesOrderItemSync { get; set; }
        public long LastOrderTierSync { get; set; }
        public long LastPurchaseOrderSync { get; set; }
        public long LastPurchaseOrderItemSync { get; set; }
        public long LastJobMasterSync { get; set; }
        public long LastCostCodeSync { get; set; }
        public long LastGlAccountSync { get; set; }
        public long LastProductLineSync { get; set; }
        public long LastInvoiceTierSync { get; set; }
    }
}
