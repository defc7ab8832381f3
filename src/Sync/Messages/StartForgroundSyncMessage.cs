namespace Evtetro.WMS.Sync.Messages
{
    /// <summary>
    /// Asks the host to start the background sync service.
    /// </summary>
    public class StartForgroundSyncMessage
    {
    }
}
