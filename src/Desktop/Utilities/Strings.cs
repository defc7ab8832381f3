namespace Evtetro.WMS.Desktop.Utilities
{
    /// <summary>
    /// Messages for failed argument checks.
    /// </summary>
    public static class Strings
    {
        public const string error_empty_Code = "The code must not be empty.";
    }
}
