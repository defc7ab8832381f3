using System.ComponentModel;
using System.Threading;

namespace SignalRMessaging.SignalR
{
    /// <summary>
    /// A BindingList whose change notifications reach listeners on the thread that created it,
    /// even when items are added or removed from another thread.
    /// </summary>
    public class ThreadedBindingList<T> : BindingList<T>
    {
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        protected override void OnListChanged(ListChangedEventArgs e)
        {
            if (_context == null || _context == SynchronizationContext.Current)
            {
                base.OnListChanged(e);
            }
            else
            {
                _context.Send(_ => base.OnListChanged(e), null);
            }
        }
    }
}
