using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;

namespace WMS.Tests
{
    /// <summary>
    /// Runs the web-service stand-in (stubs/Server) as its own process from data.json; its request
    /// log (one line a request) is kept in Log. Dispose stops it.
    /// </summary>
    public sealed class ServerRun : IDisposable
    {
        // Inside the range the app's server search probes.
        public const int Port = 50077;

        // A loopback address of its own (WMS_TEST_ADDRESS, default one picked at random per run) keeps runs
        // made side by side apart, e.g. stubs/run.sh's server on 127.0.0.1: the device's server search
        // probes this address only.
        public static readonly string Address = Environment.GetEnvironmentVariable("WMS_TEST_ADDRESS")
            ?? $"127.{Random.Shared.Next(1, 255)}.{Random.Shared.Next(0, 256)}.{Random.Shared.Next(1, 255)}";

        readonly Process _process;
        readonly List<string> _log = new List<string>();
        readonly string _folder;

        public string Certificate { get; }

        public string Log
        {
            get { lock (_log) return string.Join("\n", _log); }
        }

        /// <summary>How many requests of the log hold all the texts.</summary>
        public int Requests(params string[] texts) => Log.Split('\n').Count(l => texts.All(l.Contains));

        /// <summary>A copy of the server's data.json, changed by edit, in a file of its own.</summary>
        public static string DataFile(Action<JsonNode> edit)
        {
            var server = typeof(ServerRun).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "ServerPath").Value;
            var data = JsonNode.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(server), "data.json")));
            edit(data);
            var path = Path.Combine(Path.GetTempPath(), "wms-data-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, data.ToJsonString());
            return path;
        }

        public ServerRun(params string[] options)
        {
            var server = typeof(ServerRun).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "ServerPath").Value;
            _folder = Path.Combine(Path.GetTempPath(), "wms-server-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
            Certificate = Path.Combine(_folder, "server.pem");
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            foreach (var arg in new[] { server, "--port", Port.ToString(), "--cert", Certificate, "--address", Address }.Concat(options))
                info.ArgumentList.Add(arg);
            _process = Process.Start(info);
            var listening = new System.Threading.ManualResetEventSlim();
            _process.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null)
                    return;
                lock (_log) _log.Add(e.Data);
                if (e.Data.StartsWith("Listening"))
                    listening.Set();
            };
            _process.BeginOutputReadLine();
            if (!listening.Wait(60000))
            {
                Dispose();
                throw new TimeoutException("the server did not start: " + _process.StandardError.ReadToEnd());
            }
        }

        public void Dispose()
        {
            if (!_process.HasExited)
                _process.Kill(true);
            _process.WaitForExit();
            Directory.Delete(_folder, true);
        }
    }
}
