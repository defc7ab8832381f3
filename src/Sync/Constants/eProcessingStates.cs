namespace Evtetro.WMS.Sync.Constants
{
    /// <summary>
    /// PopulateMaster.Processing: 1 is a line still being collected, 2 a line proceeded and waiting for upload (the background sync sends Processing = 2).
    /// </summary>
    public enum eProcessingStates
    {
        MasProcessed = 2
    }
}
