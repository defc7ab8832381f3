namespace Evtetro.WMS.Sync.Messages
{
    /// <summary>
    /// Number of receiving records queued for the current user.
    /// </summary>
    public class EnterpriseReceivingQueueCount
    {
        public EnterpriseReceivingQueueCount(int count)
        {
            Count = count;
        }

        public int Count { get; private set; }
    }
}
