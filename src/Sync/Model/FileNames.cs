namespace Evtetro.WMS.Sync.Model
{
    /// <summary>
    /// One file name read by a query ("select ImageFile as FileName ...").
    /// </summary>
    public class FileNames
    {
        public string FileName { get; set; }
    }
}
