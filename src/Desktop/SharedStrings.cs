namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// Texts shared by the entry screens.
    /// </summary>
    public static class SharedStrings
    {
        public const string PLEASE_WAIT_SENDING_RESULTS = "Please wait. Sending results...";
        public const string SEND_COLLECTED_DATA_FROM_MEMORY = "Send";
    }
}
