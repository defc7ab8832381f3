namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// The SyncType column of SyncHistory: 0 for a full load from the server, 1 for a local sync.
    /// </summary>
    public enum SyncType
    {
        Synchronized = 0,
        Local = 1
    }
}
