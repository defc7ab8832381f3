/*
 * Declares the delegates for chat changes and the background sync contract, which runs syncs and
 * reloads under a cancellation source and keeps a log.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Evtetro.WMS.Sync.Model;
using SignalRMessaging.Classes;

namespace Evtetro.WMS.Sync.Services
{
    public delegate void EventConversationUsersChanges(object sender, SwipedConversationEventArgs e);
    public delegate void EventUsersMessagesChanges(object sender, UserMessagesUpdatedArgs e);

    public interface IBackgroundSyncTask
    {
        event SyncEvent eventServerStatus;
        /// <summary>
        /// Takes a CancellationTokenSource rather than a token; TokenSource exposes the current
        /// source and ResetTokenSource resets it.
        /// </summary>
        Task StartBackgroundSync(CancellationTokenSource token, bool sendInProcess, bool forceUpdate = false);
        Task StartReload(CancellationTokenSource token, bool forceUpdate, LoadStaticDataType type);
        bool IsBusy { get; }
        Task DownloadSyncFile(string filename, CancellationToken token);
        void ResetTokenSource();
        void EnableSync();
        void DisableSync();
        Task FlushSyncData();
        /// <summary>
        /// Observable, so a bound view can show log entries as they are added.
        /// </summary>
        ObservableCollection<Sync100Log> Log { get; set; }
        CancellationTokenSource TokenSource { get; }
        Task<int> InProcessItems(int transCode = 0);
        Task<int> ProcessedItems(int transCode = 0);
        DateTime LastCheck { get; set; }
        string LastCheckHumanized { get; }
    }

}
