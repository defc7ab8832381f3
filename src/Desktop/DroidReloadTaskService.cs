using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Evtetro.WMS.Sync;
using Evtetro.WMS.Sync.Services;
using XLabs.Ioc;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// The background service MainActivity starts for the offline reload task: clears the synced
    /// data and requests the package of the type the intent names.
    /// </summary>
    public class DroidReloadTaskService : Service
    {
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            var type = (LoadStaticDataType)intent.GetIntExtra("type", (int)LoadStaticDataType.Everything);
            Task.Run(async () =>
            {
                var sync = Resolver.Resolve<IBackgroundSyncTask>();
                await sync.FlushSyncData();
                sync.ResetTokenSource();
                await sync.StartReload(sync.TokenSource, true, type);
                StopSelf();
            });
            return StartCommandResult.NotSticky;
        }
    }
}
