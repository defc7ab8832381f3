// Stands in for Android.OS (Mono.Android): build facts, bundles, the vibrator and the main thread's message loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    // The device's build properties; the device program sets them to report a model.
    public static class Build
    {
        public static string Model { get; set; } = string.Empty;
        public static string Manufacturer { get; set; } = string.Empty;
        public static string User { get; set; } = string.Empty;
        public static string Fingerprint { get; set; } = string.Empty;
        public static string Tags { get; set; } = string.Empty;
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal void Put(string key, object value) => values[key] = value;
        internal object Get(string key) => values.TryGetValue(key, out var value) ? value : null;
        internal void Remove(string key) => values.Remove(key);

        public string GetString(string key) => Get(key) as string;
    }

    public interface IBinder : Android.Runtime.IJavaObject
    {
    }

    public class Vibrator : Java.Lang.Object
    {
        public void Vibrate(long milliseconds)
        {
            Android.Util.Log.Info("Vibrator", $"vibrate {milliseconds} ms");
        }
    }

    // The main thread's message queue. The thread that calls Prepare (Forms.Init does) is the main
    // thread; Run or RunPending executes what is posted to it, in order, on that thread.
    public static class MainLooper
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly Action quit = () => { };
        static int mainThreadId = -1;

        public static bool IsMainThread => Environment.CurrentManagedThreadId == mainThreadId;

        public static void Prepare()
        {
            mainThreadId = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext());
        }

        public static void Post(Action action) => queue.Add(action);

        // Runs posted work until Quit is called.
        public static void Run()
        {
            Prepare();
            foreach (var action in queue.GetConsumingEnumerable())
            {
                if (action == quit)
                    break;
                action();
            }
        }

        public static void Quit() => queue.Add(quit);

        // Runs posted work until the queue has stayed empty for waitMilliseconds; returns how many ran.
        public static int RunPending(int waitMilliseconds = 0)
        {
            Prepare();
            int count = 0;
            while (queue.TryTake(out var action, waitMilliseconds))
            {
                if (action == quit)
                    continue;
                action();
                count++;
            }
            return count;
        }

        class LooperSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLooper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    MainLooper.Post(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
