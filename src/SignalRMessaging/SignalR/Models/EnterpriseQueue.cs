namespace SignalRMessaging.SignalR.Models
{
    /// <summary>
    /// Number of records queued for a user in a company, pushed by the hub.
    /// </summary>
    public class EnterpriseQueue
    {
        public string UserId { get; set; }
        public string CompanyCode { get; set; }
        public int Count { get; set; }
    }
}
