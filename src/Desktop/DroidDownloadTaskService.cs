using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Evtetro.WMS.Sync.Services;
using XLabs.Ioc;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// The background service MainActivity starts for the offline download task: downloads the
    /// sync package the server announced and loads it into the local database.
    /// </summary>
    public class DroidDownloadTaskService : Service
    {
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            var filename = intent.GetStringExtra("filename");
            Task.Run(async () =>
            {
                var sync = Resolver.Resolve<IBackgroundSyncTask>();
                var dataService = Resolver.Resolve<IDataService>();
                dataService.DefaultSetting.SyncFileName = filename;
                dataService.SaveDefaultSetting();

                await sync.DownloadSyncFile(filename, sync.TokenSource.Token);
                if (await new SyncFileExtractor().ExtractDownloadedFile(filename, dataService.DefaultSetting.SyncFileIsReload))
                {
                    dataService.DefaultSetting.SyncFileName = string.Empty;
                    dataService.SaveDefaultSetting();
                }
                StopSelf();
            });
            return StartCommandResult.NotSticky;
        }
    }
}
