namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// Application-wide values used when writing log entries.
    /// </summary>
    public static class AppVariables
    {
        public enum gEnumAppMode
        {
            None,
        }
    }
}
