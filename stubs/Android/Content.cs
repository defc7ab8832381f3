// Stands in for Android.Content, Android.Content.PM and Android.Content.Res (Mono.Android): contexts, intents, broadcasts, shared preferences.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string VibratorService = "vibrator";
        public const string WifiService = "wifi";

        class Registration
        {
            public Context Context;
            public BroadcastReceiver Receiver;
            public IntentFilter Filter;
        }

        // Receivers and sticky broadcasts are device-wide, whichever context registered or sent them.
        static readonly List<Registration> registrations = new List<Registration>();
        static readonly List<Intent> stickyIntents = new List<Intent>();
        static readonly Dictionary<string, Java.Lang.Object> systemServices = new Dictionary<string, Java.Lang.Object>
        {
            { NotificationService, new Android.App.NotificationManager() },
            { VibratorService, new Vibrator() },
            { WifiService, new Android.Net.Wifi.WifiManager() },
        };
        static readonly Dictionary<Type, Android.App.Service> runningServices = new Dictionary<Type, Android.App.Service>();
        static int lastStartId;

        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        public Java.Lang.Object GetSystemService(string name)
        {
            return systemServices.TryGetValue(name, out var service) ? service : null;
        }

        // Registers the receiver (when given) and returns the latest sticky broadcast the filter matches.
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (registrations)
            {
                if (receiver != null)
                    registrations.Add(new Registration { Context = this, Receiver = receiver, Filter = filter });
                return stickyIntents.LastOrDefault(filter.Matches);
            }
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (registrations)
                registrations.RemoveAll(r => r.Receiver == receiver);
        }

        // Delivered on the main thread to every receiver whose filter matches.
        public void SendBroadcast(Intent intent)
        {
            List<Registration> targets;
            lock (registrations)
                targets = registrations.Where(r => r.Filter.Matches(intent)).ToList();
            foreach (var target in targets)
                MainLooper.Post(() => target.Receiver.OnReceive(target.Context, intent));
        }

        public void SendStickyBroadcast(Intent intent)
        {
            lock (registrations)
            {
                // A sticky broadcast replaces any earlier one with the same action in this stub,
                // while Android replaces only one whose action, data, categories and component all
                // match.
                stickyIntents.RemoveAll(i => i.Action == intent.Action);
                stickyIntents.Add(intent);
            }
            SendBroadcast(intent);
        }

        // Creates the service named by the intent if it is not running, then hands it the intent on the main thread.
        public ComponentName StartService(Intent intent)
        {
            MainLooper.Post(() =>
            {
                Android.App.Service service;
                bool created = false;
                lock (runningServices)
                {
                    if (!runningServices.TryGetValue(intent.Component, out service))
                    {
                        service = (Android.App.Service)Activator.CreateInstance(intent.Component);
                        runningServices[intent.Component] = service;
                        created = true;
                    }
                }
                if (created)
                    service.OnCreate();
                // The start id counter is shared by all services in this stub, whereas Android
                // numbers start requests per service.
                service.OnStartCommand(intent, Android.App.StartCommandFlags.None, ++lastStartId);
            });
            return new ComponentName(intent.Component);
        }

        public bool StopService(Intent intent)
        {
            return StopService(intent.Component);
        }

        internal static bool StopService(Type component)
        {
            Android.App.Service service;
            lock (runningServices)
            {
                if (!runningServices.TryGetValue(component, out service))
                    return false;
                runningServices.Remove(component);
            }
            MainLooper.Post(service.OnDestroy);
            return true;
        }
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(Type type)
        {
            ClassName = type.FullName;
        }

        public string ClassName { get; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        Bundle extras;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        internal Type Component { get; }

        public Bundle Extras => extras;

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, int value) => Put(name, value);

        Intent Put(string name, object value)
        {
            if (extras == null)
                extras = new Bundle();
            extras.Put(name, value);
            return this;
        }

        public void RemoveExtra(string name)
        {
            extras?.Remove(name);
        }

        public string GetStringExtra(string name) => extras?.Get(name) as string;

        public int GetIntExtra(string name, int defaultValue) => extras?.Get(name) is int value ? value : defaultValue;
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();
        readonly List<string> categories = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            actions.Add(action);
        }

        public void AddAction(string action) => actions.Add(action);

        public void AddCategory(string category) => categories.Add(category);

        /// <summary>
        /// Only the action is compared in this stub, and categories added with AddCategory are
        /// never checked, unlike Android, which also matches categories and data.
        /// </summary>
        internal bool Matches(Intent intent) => intent.Action != null && actions.Contains(intent.Action);
    }

    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);
        void Apply();
    }

    // Preferences kept in a file under the app's data folder, as Android keeps them in shared_prefs.
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        readonly string path;
        readonly Dictionary<string, string> values;

        public SharedPreferences(string name)
        {
            path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "shared_prefs", name + ".json");
            values = File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
        }

        public string GetString(string key, string defValue)
        {
            lock (values)
                return values.TryGetValue(key, out var value) ? value : defValue;
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences owner;
            readonly Dictionary<string, string> changes = new Dictionary<string, string>();

            public Editor(SharedPreferences owner)
            {
                this.owner = owner;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                changes[key] = value;
                return this;
            }

            /// <summary>
            /// Writes the file before returning in this stub, whereas Android's Apply updates
            /// memory at once and writes to disk in the background.
            /// </summary>
            public void Apply()
            {
                lock (owner.values)
                {
                    foreach (var change in changes)
                        owner.values[change.Key] = change.Value;
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(owner.path));
                    File.WriteAllText(owner.path, JsonSerializer.Serialize(owner.values));
                }
            }
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
    }

    public class Resources : Java.Lang.Object
    {
        public class Theme : Java.Lang.Object
        {
        }
    }
}
