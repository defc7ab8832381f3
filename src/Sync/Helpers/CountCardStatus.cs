namespace Evtetro.WMS.Sync.Helpers
{
    /// <summary>
    /// State of a count card number, returned in Int32Value.
    /// </summary>
    public enum CountCardStatus
    {
        Unknown,
        Available,
        AlreadyAssigned,
        PendingReconcile
    }
}
