namespace SignalRMessaging.SignalR.Models
{
    /// <summary>
    /// Display name of a user who is not connected.
    /// </summary>
    public class OfflineName
    {
        public string UserId { get; set; }
        public string Name { get; set; }
    }
}
