// Stands in for Android.App (Mono.Android): activities, the application context, services and notifications.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Views.SoftInput WindowSoftInputMode { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1,
    }

    public class Application : Context
    {
        static Context context;

        // The process-wide application context.
        public static Context Context => context ?? (context = new Application());
    }

    // The lifecycle methods are the framework's hooks and do nothing here; the device program
    // drives them through the Perform* methods, as Android's instrumentation does.
    public class Activity : Context
    {
        public Intent Intent { get; set; } = new Intent();

        public Android.Views.Window Window { get; } = new Android.Views.Window();

        /// <summary>
        /// CurrentFocus is always null in this stub, unlike Android, which returns the view that
        /// has focus.
        /// </summary>
        public Android.Views.View CurrentFocus => null;

        public ActionBar ActionBar { get; } = new ActionBar();

        public void RunOnUiThread(Action action)
        {
            if (MainLooper.IsMainThread)
                action();
            else
                MainLooper.Post(action);
        }

        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformStart() => OnStart();
        public void PerformResume()
        {
            OnResume();
            OnPostResume();
        }
        public void PerformPause() => OnPause();
        public void PerformStop() => OnStop();
        public void PerformDestroy() => OnDestroy();
        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        public void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPostResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        protected virtual void OnApplyThemeResource(Android.Content.Res.Resources.Theme theme, int resid, bool first) { }
        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
        public virtual bool OnMenuOpened(int featureId, Android.Views.IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(Android.Views.IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(Android.Views.IMenuItem item) => false;
        /// <summary>
        /// Does nothing in this stub, unlike Android's Activity, whose default back handling
        /// finishes the activity.
        /// </summary>
        public virtual void OnBackPressed() { }
    }

    public class ActionBar : Java.Lang.Object
    {
        public bool IsShowing { get; private set; } = true;

        public void Show() => IsShowing = true;
    }

    public enum StartCommandFlags
    {
        None = 0,
        Redelivery = 1,
        Retry = 2,
    }

    public enum StartCommandResult
    {
        StickyCompatibility = 0,
        Sticky = 1,
        NotSticky = 2,
        RedeliverIntent = 3,
    }

    // Context.StartService creates the service and calls OnCreate and OnStartCommand on the main thread;
    // StopService or StopSelf calls OnDestroy.
    public abstract class Service : Context
    {
        public virtual void OnCreate() { }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public virtual void OnDestroy() { }

        public void StopSelf() => StopService(GetType());
    }

    public class Notification : Java.Lang.Object
    {
        internal string Title;
        internal string Text;
        internal readonly List<string> Lines = new List<string>();

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context)
            {
            }

            /// <summary>
            /// Auto-cancel, both icons and the content intent are dropped in this stub, unlike
            /// Android, which keeps them on the notification.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) => this;

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            public Builder SetSmallIcon(int icon) => this;

            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) => this;

            public Builder SetContentIntent(PendingIntent intent) => this;

            public Builder SetStyle(InboxStyle style)
            {
                notification.Lines.AddRange(style.Lines);
                return this;
            }

            public Notification Build() => notification;
        }

        public class InboxStyle : Java.Lang.Object
        {
            internal readonly List<string> Lines = new List<string>();

            public InboxStyle AddLine(string line)
            {
                Lines.Add(line);
                return this;
            }
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>
        /// Writes the notification to the log in this stub, instead of posting it to the status bar
        /// as Android does.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            Android.Util.Log.Info("Notification", $"{id}: {notification.Title} - {notification.Text}" + string.Concat(notification.Lines.ConvertAll(l => "\n  " + l)));
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Intent intent)
        {
            Intent = intent;
        }

        internal Intent Intent { get; }

        /// <summary>
        /// The request code and flags are ignored and a new object is made on each call, unlike
        /// Android, which can return an existing matching PendingIntent and honours OneShot.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);
    }
}
