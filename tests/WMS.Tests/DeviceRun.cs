using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

// The device keeps the app's static state per process and the runs share machine ports: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WMS.Tests
{
    /// <summary>
    /// Runs the device stand-in (stubs/Device) as its own process on a home folder with a command
    /// script, and returns the screens it printed. The server search probes 127.0.0.1 only.
    /// </summary>
    public sealed class DeviceRun
    {
        public string Output { get; private set; }
        public List<string> Screens { get; } = new List<string>();
        public string Last => Screens.LastOrDefault() ?? "";

        /// <summary>What the device showed after the n-th (from 1) run of a command.</summary>
        public string After(string command, int n = 1)
        {
            var steps = Output.Split("\n> ").Skip(1).Where(s => s.StartsWith(command + "\n")).ToList();
            Assert.True(steps.Count >= n, $"no run {n} of {command}");
            return steps[n - 1];
        }

        /// <summary>The home page: its toolbar holds Settings and Login.</summary>
        public static bool IsHome(string screen) => screen.Contains("  <Settings>\n") && screen.Contains("  <Login>");

        public static string NewHome()
        {
            var home = Path.Combine(Path.GetTempPath(), "wms-device-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            return home;
        }

        public static DeviceRun Start(string home, params string[] script) => Start(home, null, script);

        /// <summary>
        /// With a server, the device trusts its certificate; on a fresh home folder the app's server
        /// search finds it.
        /// </summary>
        public static DeviceRun Start(string home, ServerRun server, params string[] script)
        {
            var device = typeof(DeviceRun).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "DevicePath").Value;
            var info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            foreach (var arg in new[] { device, "--home", home, "--broadcast", ServerRun.Address })
                info.ArgumentList.Add(arg);
            if (server != null)
                info.Environment["SSL_CERT_FILE"] = server.Certificate;
            using (var process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                foreach (var line in script.Concat(new[] { "quit" }))
                    process.StandardInput.WriteLine(line);
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEndAsync();
                if (!process.WaitForExit(180000))
                {
                    process.Kill(true);
                    throw new TimeoutException("the device did not stop: " + output.Result);
                }
                var run = new DeviceRun { Output = output.Result };
                Assert.True(process.ExitCode == 0, "device exit code " + process.ExitCode + ": " + error.Result);
                foreach (var line in run.Output.Split('\n'))
                {
                    if (line.StartsWith("== "))
                        run.Screens.Add(line + "\n");
                    else if (line.StartsWith("  ") && run.Screens.Count > 0)
                        run.Screens[run.Screens.Count - 1] += line + "\n";
                }
                return run;
            }
        }
    }
}
