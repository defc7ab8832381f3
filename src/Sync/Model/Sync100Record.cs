namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// One row of a sync file entry: the server row id, the entity as JSON text, and whether the
    /// row was deleted on the server.
    /// </summary>
    public class Sync100Record
    {
        public long ID { get; set; }
        public string Entity { get; set; }
        public bool IsDeleteRow { get; set; }
    }
}
