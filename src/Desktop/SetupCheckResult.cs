namespace Evtetro.WMS.Desktop
{
    /// <summary>Outcome of checking the server setup at launch.</summary>
    public enum SetupCheckResult
    {
        Connected,
        Offline,
        Critical
    }
}
