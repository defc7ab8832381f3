namespace Evtetro.WMS.Sync.Helpers
{
    /// <summary>
    /// BCTransactionCode of queued count, receipt, shipping, invoicing and allocation lines. CountCard
    /// is 18, the code PostPopulateCountCardTransaction stores.
    /// </summary>
    public enum ProcessType
    {
        PhysicalCount,
        RPOItemReceived,
        ShippingItemShipped,
        InvoicingItemInvoiced,
        InventoryAllocation,
        CountCard = 18
    }
}
