/*
 * Answers IDeviceService from the Android build, the running assembly, the Xamarin.Forms device
 * and MainForm. It also builds the sync credential from the current user in DeviceSettings.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Evtetro.WMS.Desktop.Services;
using Evtetro.WMS.Native;
using Xamarin.Forms;
using XLabs.Ioc;

namespace Evtetro.WMS.Desktop
{
    /// <summary>Facts about this device and app, and the credential the sync calls send.</summary>
    public class DeviceService : IDeviceService
    {
        public string DeviceId => MainForm.DeviceId;

        public string DeviceIdNoName => MainForm.DeviceIdNoName;

        public string DeviceName => Android.OS.Build.Model;

        public string PackageName => typeof(DeviceService).Assembly.GetName().Name;

        public string AppVersionName => typeof(DeviceService).Assembly.GetName().Version.ToString();

        public string AppVersionCode => typeof(DeviceService).Assembly.GetName().Version.Build.ToString();

        public string OSVersion => Environment.OSVersion.VersionString;

        public bool IsPad => Device.Idiom == TargetIdiom.Tablet;

        public string ConnectItVersion { get; set; }

        public string Architecture => RuntimeInformation.ProcessArchitecture.ToString();

        public string PLATFORM => Device.RuntimePlatform;

        /// <summary>Base64 of "user code:password:device id", as the Basic credential.</summary>
        public string AuthorizationToken
        {
            get
            {
                var user = DeviceSettings.CurrentUser;
                // With no current user, both user parts are empty, giving "::" followed by the
                // device id. User code U, password P and device D give "U:P:D" before UTF-8
                // encoding and Base64.
                var credentials = string.Format("{0}:{1}:{2}", user?.UserCode, user?.PasswordText, DeviceIdNoName);
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
            }
        }

        public bool HasModKey(string key)
        {
            // The service is looked up in the XLabs container anew on each call rather than kept
            // in a field.
            return Resolver.Resolve<ICurrentService>().HasModKey(key);
        }
    }
}
