namespace Evtetro.WMS.Sync.Messages
{
    /// <summary>
    /// The server has a sync file ready; Url is its file name.
    /// </summary>
    public class DownloadMessage
    {
        public string Url { get; set; }
    }
}
