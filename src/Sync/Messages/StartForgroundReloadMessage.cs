namespace Evtetro.WMS.Sync.Messages
{
    /// <summary>
    /// Asks the host to start the reload service for ReloadType.
    /// </summary>
    public class StartForgroundReloadMessage
    {
        public LoadStaticDataType ReloadType { get; set; }
    }
}
