// Stands in for the Android device: starts MainActivity as Android would, runs its main thread and takes commands from stdin.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Android.OS;
using Evtetro.WMS.Desktop;
using Xamarin.Forms;

namespace Device
{
    public static class Program
    {
        static TextWriter screenOut;
        static int quietMs = 700;
        static int capMs = 30000;
        static MainActivity activity;

        internal static MainActivity Activity => activity;

        public static int Main(string[] args)
        {
            string home = null;
            string broadcast = "127.0.0.1";
            string model = "CT40";
            bool verbose = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--home": home = args[++i]; break;
                    case "--broadcast": broadcast = args[++i]; break;
                    case "--model": model = args[++i]; break;
                    case "--settle": quietMs = int.Parse(args[++i]); break;
                    case "--cap": capMs = int.Parse(args[++i]); break;
                    case "--verbose": verbose = true; break;
                    default:
                        Console.Error.WriteLine("usage: Device --home DIR [--broadcast ADDR] [--model MODEL] [--settle MS] [--cap MS] [--verbose]");
                        return 2;
                }
            }
            if (home == null)
            {
                Console.Error.WriteLine("usage: Device --home DIR [--broadcast ADDR] [--model MODEL] [--settle MS] [--cap MS] [--verbose]");
                return 2;
            }

            // The app's own folders (documents, local data, shared prefs) all live under HOME.
            home = Path.GetFullPath(home);
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, ".local", "share"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", home);
            // GetFolderPath answers "" for a folder that does not exist yet.
            Directory.CreateDirectory(Path.Combine(home, ".local", "share"));
            Directory.CreateDirectory(Path.Combine(home, ".config"));

            // Screens go to stdout; what the app itself writes to the console goes to a log (or stderr).
            screenOut = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };
            TextWriter appOut = verbose ? Console.Error : TextWriter.Synchronized(new StreamWriter(Path.Combine(home, "console.log"), true) { AutoFlush = true });
            Console.SetOut(appOut);

            // The Settings server search probes this address, never the network's broadcast address;
            // the demo account's server is the server at this address.
            var settings = GlobalProgramSettings.Settings;
            settings.Default.BroadcastAddress = broadcast;
            settings.Default.DemoServer = broadcast;
            settings.Save();

            Build.Model = model;
            Build.Manufacturer = "Honeywell";
            Plugin.DeviceInfo.CrossDevice.Device.Model = model;

            HttpTracker.Start();
            // The notification shade: each local notification the app sends shows as a line.
            Acr.Notifications.Notifications.Instance.Sent += n => MainLooper.Post(() =>
            {
                int number;
                lock (Commands.Notifications)
                {
                    Commands.Notifications.Add(n);
                    number = Commands.Notifications.Count;
                }
                screenOut.WriteLine($"notification {number}: {n.Title} - {n.Message}");
            });
            Dialogs.Install();
            DependencyService.Register<Xamarin.Forms.Internals.IDeserializer, PropertyStore>();

            var commands = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                    commands.Add(line);
                commands.CompleteAdding();
            }) { IsBackground = true };

            MainLooper.Prepare();
            Run(() =>
            {
                activity = new MainActivity();
                activity.PerformCreate(null);
                Platform.Attach(Application.Current);
                activity.PerformStart();
                activity.PerformResume();
            });
            Settle();
            Print();

            reader.Start();
            while (true)
            {
                string line;
                while (!commands.TryTake(out line, 20))
                {
                    if (commands.IsCompleted)
                    {
                        Stop();
                        return 0;
                    }
                    Pump(0);
                }
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                screenOut.WriteLine("> " + line);
                if (line == "quit")
                {
                    Stop();
                    return 0;
                }
                string error = null;
                Run(() => error = Commands.Execute(line));
                if (error != null)
                {
                    screenOut.WriteLine("error: " + error);
                    continue;
                }
                Settle(Commands.WaitMs);
                Commands.WaitMs = 0;
                Print();
            }
        }

        internal static void Write(string text) => screenOut.WriteLine(text);

        static void Stop()
        {
            Run(() =>
            {
                activity.PerformPause();
                activity.PerformStop();
            });
            Pump(200);
            screenOut.Flush();
            Console.Out.Flush();
            Environment.Exit(0);
        }

        static void Print()
        {
            Run(() => screenOut.Write(Screen.Render()));
        }

        static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                screenOut.WriteLine("!! " + e.GetType().Name + ": " + e.Message);
                Console.WriteLine(e);
            }
        }

        // Runs posted work until the queue stayed empty for waitMs; an exception in posted work is
        // reported and the loop goes on, as the app's crash would be.
        static int Pump(int waitMs)
        {
            int count = 0;
            while (true)
            {
                try
                {
                    return count + MainLooper.RunPending(waitMs);
                }
                catch (Exception e)
                {
                    count++;
                    screenOut.WriteLine("!! " + e.GetType().Name + ": " + e.Message);
                    Console.WriteLine(e);
                }
            }
        }

        // Lets the app run until it is idle: nothing posted for the quiet time, no HTTP request and
        // no loading dialog pending; at most the cap.
        internal static void Settle(int minMs = 0)
        {
            var total = Stopwatch.StartNew();
            var quiet = Stopwatch.StartNew();
            while (total.ElapsedMilliseconds < Math.Max(capMs, minMs + quietMs))
            {
                // The app's setup load (the header's "Searching") and a locked screen (it ignores taps) with no
                // question open are work in progress as well.
                if (Pump(50) > 0 || HttpTracker.Pending > 0 || Dialogs.Busy || Evtetro.WMS.Desktop.Services.DeviceSettings.SetupIsBusy
                    || (Evtetro.WMS.Desktop.DesktopClient.CurrentApplication?.IsBusy == true && Dialogs.Top == null))
                    quiet.Restart();
                Platform.Attach(Application.Current);
                if (quiet.ElapsedMilliseconds >= quietMs && total.ElapsedMilliseconds >= minMs)
                    break;
            }
        }
    }
}
