namespace Evtetro.WMS.Sync.Messages
{
    /// <summary>
    /// Number of unread chat conversations of UserId.
    /// </summary>
    public class UnreadCountMessage
    {
        public UnreadCountMessage(int count, string userId)
        {
            Count = count;
            UserId = userId;
        }

        public int Count { get; private set; }
        public string UserId { get; private set; }
    }
}
