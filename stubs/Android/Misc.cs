// Stands in for Android.Util, Android.Preferences, Android.Media and Android.Support.V4.App (Mono.Android / support library).
using System;
using Android.Content;

namespace Android.Util
{
    // Log lines go to standard error.
    public static class Log
    {
        /// <summary>
        /// Returns the formatted line's length, not the byte count Android's Log returns.
        /// </summary>
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Warn(string tag, string msg) => Write("W", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);

        static int Write(string level, string tag, string msg)
        {
            var line = $"{level}/{tag}: {msg}";
            Console.Error.WriteLine(line);
            return line.Length;
        }
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        static ISharedPreferences defaultPreferences;

        /// <summary>
        /// Ignores the context; callers share one instance.
        /// </summary>
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return defaultPreferences ?? (defaultPreferences = new SharedPreferences("default"));
        }
    }
}

namespace Android.Media
{
    public class ToneGenerator : Java.Lang.Object
    {
    }
}

namespace Android.Support.V4.App
{
    public class ActivityCompat : Java.Lang.Object
    {
    }
}
