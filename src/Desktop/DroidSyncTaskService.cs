using Android.App;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// The background service MainActivity starts and stops for the offline sync task.
    /// </summary>
    public class DroidSyncTaskService : Service
    {
    }
}
