/*
 * Carries the progress of a paged load: how many items have arrived so far and the total expected.
 */
using System;

namespace Evtetro.WMS.Desktop.Services
{
    public class PagedLoadingEventArgs : System.EventArgs
    {
        public readonly int TotalCount, CurrentCount;

        public PagedLoadingEventArgs(int currentCount, int totalCount)
        {
            CurrentCount = currentCount;
            TotalCount = totalCount;
        }
    }
}
