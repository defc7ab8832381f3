/*
 * Asks the server for the update manifest, sending this device's ID, the running version and the
 * fixed product code. The first record it gets back becomes a SoftwareVersion. The server version
 * counts as available only when it is newer than the running version, compared as System.Version
 * values. The result goes out through eventSoftwareCheck rather than as a return value, so callers
 * must subscribe before calling. CheckForNewerVersion only awaits the Task-returning method.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Services;

namespace Evtetro.WMS.Desktop
{
    /// <summary>A newer build of this app that the server offers.</summary>
    public class SoftwareVersion
    {
        public string Version { get; set; }
        public string WhatsNew { get; set; }
        public string FileUrl { get; set; }
        public DateTime ReleaseDate { get; set; }
    }

    public class CheckForNewVersionAsyncCompletedArgs : EventArgs
    {
        public CheckForNewVersionAsyncCompletedArgs(bool isAvailable, SoftwareVersion version)
        {
            IsAvailable = isAvailable;
            Version = version;
        }

        public bool IsAvailable { get; }
        public SoftwareVersion Version { get; }
    }

    /// <summary>
    /// Asks the server's update manifest for this app's product and reports whether its version
    /// is newer than the running one.
    /// </summary>
    public class CheckForUpdates
    {
        public const string Product = "MF";

        public event SoftwareVersionUpdateAvailableEvent eventSoftwareCheck;

        public static string CurrentVersion
        {
            get { return typeof(CheckForUpdates).Assembly.GetName().Version.ToString(); }
        }

        public async void CheckForNewerVersion(Android.Content.Context context)
        {
            await CheckForNewerVersionAsync();
        }

        public async Task CheckForNewerVersionAsync()
        {
            var url = $"Update/Get?deviceId={DeviceSettings.DeviceId}&version={CurrentVersion}&product={Product}";
            var response = await DesktopClient.GetJsonAsync<ResultsSet<Manifest>>(url, string.Empty, false);
            var manifest = response?.RecordList?.FirstOrDefault();
            bool available = manifest != null && !string.IsNullOrEmpty(manifest.version)
                && manifest.version.DeNormalizeVersion() > CurrentVersion.DeNormalizeVersion();
            // The details are reported even when the version is not newer; only a missing
            // response, list or record gives null.
            var version = manifest == null ? null : new SoftwareVersion
            {
                Version = manifest.version,
                WhatsNew = manifest.whatsnew,
                FileUrl = manifest.downloaduri,
                ReleaseDate = manifest.releasedate
            };
            eventSoftwareCheck?.Invoke(this, new CheckForNewVersionAsyncCompletedArgs(available, version));
        }
    }
}
