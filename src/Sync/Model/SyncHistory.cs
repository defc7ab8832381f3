namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// When a dataset of a company was last loaded (SyncType 0) or synchronised. SyncDate is the
    /// server's stamp as a long.
    /// </summary>
    public class SyncHistory
    {
        public long SyncDate { get; set; }
        public string CompanyCode { get; set; }
        public string DataSet { get; set; }
        public int SyncType { get; set; }
    }
}
