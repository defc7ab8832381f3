namespace Evtetro.WMS.Sync.Messages
{
    /// <summary>
    /// The running sync or download was given up.
    /// </summary>
    public class CancelledMessage
    {
    }
}
