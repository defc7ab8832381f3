using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Evtetro.WMS.Sync.Services;
using XLabs.Ioc;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// The background service MainActivity starts for the offline sync task: uploads the collected
    /// lines and requests the sync package.
    /// </summary>
    public class DroidSyncTaskService : Service
    {
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            Task.Run(async () =>
            {
                var sync = Resolver.Resolve<IBackgroundSyncTask>();
                sync.ResetTokenSource();
                await sync.StartBackgroundSync(sync.TokenSource, false, true);
                StopSelf();
            });
            return StartCommandResult.NotSticky;
        }
    }
}
