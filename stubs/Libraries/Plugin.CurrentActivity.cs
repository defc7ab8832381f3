// Stand-in for Plugin.CurrentActivity: holds the activity it is given.
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public class CurrentActivityImplementation
    {
        public Activity Activity { get; set; }

        /// <summary>
        /// Only stores activity; bundle ignored, no lifecycle tracking.
        /// </summary>
        public void Init(Activity activity, Bundle bundle)
        {
            Activity = activity;
        }
    }

    public static class CrossCurrentActivity
    {
        public static CurrentActivityImplementation Current { get; } = new CurrentActivityImplementation();
    }
}
