namespace Evtetro.WMS.Sync.Messages
{
    /// <summary>
    /// Bytes of the sync file downloaded so far.
    /// </summary>
    public class DownloadProgressMessage
    {
        public long BytesWritten { get; set; }
        public long TotalBytesExpectedToWrite { get; set; }
        public int Percentage { get; set; }
    }
}
