using System;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// Carries the time of a sync.
    /// </summary>
    public class SyncTimeEventArgs : EventArgs
    {
        public SyncTimeEventArgs(DateTime syncTime)
        {
            SyncTime = syncTime;
        }

        public DateTime SyncTime { get; }
    }
}
