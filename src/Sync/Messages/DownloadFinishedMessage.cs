namespace Evtetro.WMS.Sync.Messages
{
    /// <summary>
    /// The sync file was saved to FilePath; Url is the name it was requested by.
    /// </summary>
    public class DownloadFinishedMessage
    {
        public string FilePath { get; set; }
        public string Url { get; set; }
    }
}
