namespace Evtetro.WMS.Sync.Messages
{
    /// <summary>
    /// The hub connection went down.
    /// </summary>
    public class ServerDisconnectedMessage
    {
    }
}
