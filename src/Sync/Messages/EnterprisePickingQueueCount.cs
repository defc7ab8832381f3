namespace Evtetro.WMS.Sync.Messages
{
    /// <summary>
    /// Number of picking records queued for the current user.
    /// </summary>
    public class EnterprisePickingQueueCount
    {
        public EnterprisePickingQueueCount(int count)
        {
            Count = count;
        }

        public int Count { get; private set; }
    }
}
