namespace Evtetro.WMS.Sync.Helpers
{
    /// <summary>
    /// Status filter for collected lines.
    /// </summary>
    public enum RecordStatusFlags
    {
        Active
    }
}
