namespace Evtetro.WMS.Sync.Messages
{
    /// <summary>
    /// A plain status line for the sync screens.
    /// </summary>
    public class BasicMessage
    {
        public string Message { get; set; }
    }
}
