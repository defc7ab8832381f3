using SQLite;

namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// A label print request queued offline: the REST path and the label entity as JSON with its
    /// type name, sent when the device is online again.
    /// </summary>
    public class PrintData
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string UrlData { get; set; }
        public string EntityData { get; set; }
        public string EntityType { get; set; }
    }
}
