using SQLite;

namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// The device's default settings, kept as a single row in the local DefSetup table.
    /// </summary>
    public class DefSetup
    {
        [PrimaryKey]
        public int ID { get; set; }
        public string WebAddress { get; set; }
        public string Port { get; set; }
        public string CompanyCode { get; set; }
        public string Warehouse { get; set; }
        public string SyncFileName { get; set; }
        public bool SyncFileIsReload { get; set; }
    }
}
