namespace Evtetro.WMS.Sync.Helpers
{
    /// <summary>
    /// Inventory transaction kind of a queued line.
    /// </summary>
    public enum TransactionType
    {
        Inventory,
        Adjustment
    }
}
