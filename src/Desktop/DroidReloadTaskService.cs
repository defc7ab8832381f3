using Android.App;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// The background service MainActivity starts and stops for the offline reload task.
    /// </summary>
    public class DroidReloadTaskService : Service
    {
    }
}
