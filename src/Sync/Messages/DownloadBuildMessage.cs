namespace Evtetro.WMS.Sync.Messages
{
    /// <summary>
    /// Progress text while the server builds the sync file.
    /// </summary>
    public class DownloadBuildMessage
    {
        public DownloadBuildMessage()
        {
        }

        public DownloadBuildMessage(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
    }
}
