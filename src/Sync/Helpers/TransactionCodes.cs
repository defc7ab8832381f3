namespace Evtetro.WMS.Sync.Helpers
{
    /// <summary>
    /// Transaction codes the offline bin and lot checks branch on.
    /// </summary>
    public enum TransactionCodes
    {
        PurchaseReceipt,
        RMAReceipt,
        StockIssue,
        StockIssueConversion,
        StockIssueCount,
        WarehouseTransfer
    }
}
