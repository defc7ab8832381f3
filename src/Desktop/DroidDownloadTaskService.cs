using Android.App;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// The background service MainActivity starts and stops for the offline download task.
    /// </summary>
    public class DroidDownloadTaskService : Service
    {
    }
}
