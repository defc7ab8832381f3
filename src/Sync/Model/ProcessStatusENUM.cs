namespace Evtetro.WMS.Model.Enum
{
    /// <summary>
    /// PopulateMaster.Processing of a line posted straight away: it waits for upload like a proceeded line (2).
    /// </summary>
    public enum ProcessStatusENUM
    {
        PostingToMiddleWare = 2
    }
}
