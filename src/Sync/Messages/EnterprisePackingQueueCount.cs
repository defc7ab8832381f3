namespace Evtetro.WMS.Sync.Messages
{
    /// <summary>
    /// Number of packing records queued for the current user.
    /// </summary>
    public class EnterprisePackingQueueCount
    {
        public EnterprisePackingQueueCount(int count)
        {
            Count = count;
        }

        public int Count { get; private set; }
    }
}
