namespace Evtetro.WMS.Sync.Messages
{
    /// <summary>
    /// The hub connection came up.
    /// </summary>
    public class ServerConnectedMessage
    {
    }
}
