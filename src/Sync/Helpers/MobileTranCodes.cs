namespace Evtetro.WMS.Sync.Helpers
{
    /// <summary>
    /// Transaction kinds the offline mapper passes on as tranCode to the item and bin checks.
    /// </summary>
    public enum MobileTranCodes
    {
        InventoryReceive,
        InventoryTransfer,
        InventoryIssue,
        CountFreezing
    }
}
