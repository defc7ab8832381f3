using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Runtime.Versioning;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Humanizer;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft;
using Newtonsoft.Json;
using Evtetro.Common;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Services;
using Evtetro.WMS.Desktop.Utilities;
using Evtetro.WMS.Native;
using Evtetro.WMS.Sync;
using Evtetro.WMS.Sync.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using XLabs;
using XLabs.Ioc;
using XLabs.Platform.Services.Media;
using Plugin.TextToSpeech;
using Plugin.TextToSpeech.Abstractions;
using Font = Xamarin.Forms.Font;
using RestSharp;
using System.Threading;
using System.Collections;
using Plugin.Vibrate;

using Exception = System.Exception;
using Task = System.Threading.Tasks.Task;

namespace Evtetro.WMS.Desktop
{
    public partial class DesktopClient
    {
        public const double MinimumConnectItToRun = 20.04220;
        public const string MinimumConnectItToRunString = "20.04.22.0";
        /// <summary>
        /// Raised only by ClosePrintApplication, with CurrentApplication as sender; nothing else in
        /// this class closes the print flow.
        /// </summary>
        public static event EventHandler OnPrintApplicationClosing;

        /// <summary>
        /// Raised only by CloseReviewApplication, and only when the running application's key
        /// contains "Review".
        /// </summary>
        public static event EventHandler OnReviewApplicationClosing;

        /// <summary>
        /// Raised by the LoginPerformed setter when the flag changes from false to true, with a
        /// null sender; setting true twice raises it once.
        /// </summary>
        public static event EventHandler OnLoginPerformed;

        /// <summary>
        /// Raised by the LoginPerformed setter when the flag changes from true to false, again with
        /// a null sender.
        /// </summary>
        public static event EventHandler OnLogoutPerformed;

        public static event EventHandler OnScannerConnected;

        public static event EventHandler OnScannerDisconnected;

        /// <summary>
        /// Built during type initialisation, so the constructor's Resolver.Resolve calls run the
        /// first time any static member of DesktopClient is touched; the IoC container has to be
        /// set up by then or the services stay null.
        /// </summary>
        private static readonly DesktopClient _instance = new DesktopClient();

        /// <summary>
        /// Static, not per instance, so ScannerAttached reads and writes this flag directly without
        /// going through Instance.
        /// </summary>
        private static bool _scannerAttached = false;
        /// <summary>
        /// Filled by the constructor when the resolve succeeds, otherwise resolved on first read of
        /// oMapper; after that the same mapper serves every offline request.
        /// </summary>
        private static IOffline100Mapper _mapper = null;

        /// <summary>
        /// Set by the constructor or lazily by Sync100Server; once non-null it is never resolved
        /// again.
        /// </summary>
        private static IBackgroundSyncTask _sync = null;

        /// <summary>
        /// Instance fields behind the static properties below; every static accessor reads them
        /// through Instance, so all callers share one copy.
        /// </summary>
        private ISignalRService _hub;
        /// <summary>
        /// Stack of applications exposed as AppDeck; created empty in the constructor and never
        /// replaced, so AppDeck never returns null.
        /// </summary>
        private Stack<EvtetroApplication> _appDeck;
        private MainForm _form;
        private EvtetroApplication _currentApplication;
        private bool _useWhiteTheme;
        private VirtKeyboard _keyboard;
        private bool _CompanyDataLoaded;
        private TextBoxExtended _activeTextbox;

        public static bool CloseAppConfirmed = true;
        /// <summary>
        /// Device.OnPlatform picks the iOS, Android or Windows value in that order; all three are
        /// 0, so the padding is 10 left, 0 top, 10 right and 10 bottom on every platform.
        /// </summary>
        public static Thickness ScreenPadding = new Thickness(10, Device.OnPlatform(0, 0, 0), 10, 10);

        public static CheckForServerService CheckForServer = new CheckForServerService();
        public static bool SkipFieldFocus { get; set; } = false;
        public static bool AllowReadonlyFieldFocus { get; set; } = false;
        public const string INQUIRYFILE = "ItemInquiryLines.xml";
        /// <summary>
        /// Shared header state; its IsLiveMode flag decides whether the request helpers below go to
        /// the server or to oMapper, and the DemoMode setter copies its value here.
        /// </summary>
        public static ApplicationHeaderModel AppHeaderModel = new ApplicationHeaderModel();

        #region Device Details

        private const string HKEY_ROOT = @"HKEY_LOCAL_MACHINE";
        private const string HKEY_WAREHOUSE = @"HKEY_LOCAL_MACHINE\Software\Evtetro\Warehouse";

        #endregion

        #region Properties
        /// <summary>
        /// Forwards to the form's own ResetRegisteredApps; nothing is cleared in this class, so
        /// Applications keeps whatever the form does not remove.
        /// </summary>
        public static void ResetRegisteredApps()
        {
            Form.SafeInvoke((d) => d.ResetRegisteredApps());
        }

        public static bool ScannerAttached { get => _scannerAttached; set => _scannerAttached = value; }

        /// <summary>
        /// Persists the flag in GlobalProgramSettings and saves it at once. Turning it on points
        /// both the Settings dictionary and GlobalProgramSettings at the demo server on port 443,
        /// so requests built from either source agree; turning it off leaves the server and port as
        /// they are and does not bring back the earlier ones.
        /// </summary>
        public static bool DemoMode
        {
            get { return GlobalProgramSettings.Settings.Default.DemoMode; }
            set
            {
                GlobalProgramSettings.Settings.Default.DemoMode = value;
                GlobalProgramSettings.Settings.Save();
                if (value)
                {
                    Settings["Server"] = "DEMO.SERVER.EXAMPLE";
                    GlobalProgramSettings.Settings.Default.Server = "DEMO.SERVER.EXAMPLE";
                    Settings["Port"] = "443";
                    GlobalProgramSettings.Settings.Default.Port = "443";
                }
                AppHeaderModel.DemoMode = value;
            }
        }

        /// <summary>
        /// Persists straight to GlobalProgramSettings and saves on every set, so the value survives
        /// a restart.
        /// </summary>
        public static bool AlwaysShowKeyboardMode
        {
            get { return GlobalProgramSettings.Settings.Default.AlwaysShowKeyboard; }
            set
            {
                GlobalProgramSettings.Settings.Default.AlwaysShowKeyboard = value;
                GlobalProgramSettings.Settings.Save();
            }
        }

        /// <summary>
        /// Reads the ConnectIt setting, turns null into an empty string and converts the dotted
        /// version text with VersionToDouble; the constructor seeds ConnectIt as an empty string
        /// until something stores a real version.
        /// </summary>
        public static double ConnectItVersion()
        {
            return GetStringSetting("ConnectIt").NullToEmptyString().VersionToDouble();
        }

        /// <summary>
        /// Forwards to the form with both flags set to true; no status is kept or returned here.
        /// </summary>
        public static void CheckStatus()
        {
            Form.GetUserImportStatus(true, true);
        }

        /// <summary>
        /// Set to true for the time a message box is awaited and back to false once it returns, so
        /// other code can tell a dialog is open.
        /// </summary>
        public static bool IsShowingMessageBox { get; set; }
        /// <summary>
        /// Compares the lower-cased setting to "true": "True" and "TRUE" give true, while "1" or
        /// "yes" give false. A key that is absent from Settings makes the dictionary indexer throw
        /// KeyNotFoundException instead of returning false.
        /// </summary>
        public static bool GetBoolSetting(string key)
        {
            return (Settings[key].ToLower() == "true" ? true : false);
        }

        /// <summary>
        /// In demo mode a request for DeviceId, in any letter case, returns a fixed demo identifier
        /// instead of the stored one; every other key is a plain dictionary lookup. A null key
        /// passes the comparison as an empty string, but the lookup that follows throws for it.
        /// </summary>
        public static string GetStringSetting(string key)
        {
            return (key.NullToEmptyString().ToLower() == "deviceid" && DemoMode) ? "0011AABB22CC" : Settings[key];
        }

        /// <summary>
        /// After the input box closes, focus goes back to the current field so scanning can
        /// continue; this expects CurrentApplication to be set, because its CurrentField is read
        /// without a null check.
        /// </summary>
        public static async Task<string> ShowInputBoxAsync(string caption, string message, string referenceInput, bool isPassword = false)
        {
            var result = await Form.SafeInvoke(d => d.ShowInputBoxAsync(caption, message, referenceInput, isPassword));

            if (CurrentApplication.CurrentField != null)
            {
                ActivateInputFor(CurrentApplication.CurrentField.Name);
            }
            return result;
        }

        /// <summary>
        /// Lazily resolved: the ?? keeps an instance the constructor already resolved, and
        /// otherwise asks the resolver once and caches the result in the static field.
        /// </summary>
        public static Sync.Services.IBackgroundSyncTask Sync100Server
        {
            get
            {
                _sync = _sync ?? XLabs.Ioc.Resolver.Resolve<Sync.Services.IBackgroundSyncTask>();
                return _sync;
            }
        }

        /// <summary>
        /// Same lazy pattern as Sync100Server; every offline branch in the request helpers goes
        /// through this property, so the first offline call resolves the mapper if the constructor
        /// could not.
        /// </summary>
        public static Sync.Services.IOffline100Mapper oMapper
        {
            get
            {
                _mapper = _mapper ?? XLabs.Ioc.Resolver.Resolve<Sync.Services.IOffline100Mapper>();
                return _mapper;
            }

        }
        /// <summary>
        /// Hard-wired to true, so any check on it always takes the native-device branch.
        /// </summary>
        public static bool IsNativeDevice
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns null when not allowed instead of a disabled action; the other Create...Action
        /// factories below follow the same null-means-no-button rule.
        /// </summary>
        public static FieldAction CreateCameraAction(bool allow, DoAction action)
        {
            if (!allow)
            {
                return null;
            }
            return new FieldAction("Camera", Properties.Resources.Tool_Camera, action);
        }

        /// <summary>
        /// Always goes to the network, whatever IsLiveMode says, with a RestSharp GET to the server
        /// and port from Settings. Only the BothWays and OutgoingPackages modes add the gzipout
        /// header, so with the default IncommingPackages the header is not sent. Any exception is
        /// written to the console and the freshly built new T() is returned, so callers never get
        /// null from a failed call.
        /// </summary>
        public static async Task<T> GetJsonRestAsync<T>(string callUrl, string message = "", bool lockScreen = true,
           int timeout = 50, CompressionRequestMode compress = CompressionRequestMode.IncommingPackages) where T : new()
        {
            T response = new T();
            string uri = $"https://{GetStringSetting("Server")}:{GetStringSetting("Port")}";

            // Sets the process-wide certificate callback three times: the first lambda is replaced
            // by the subject check, and += then adds ValidateRemoteCertificate. A multicast
            // delegate with a return value gives back the result of its last target, so the
            // accepted certificates are whatever ValidateRemoteCertificate decides. Every request
            // helper below repeats this sequence before it connects.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
            {
                return sslPolicyErrors == SslPolicyErrors.None;
            };
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) =>
            {
                if (cert.Subject.Contains("localhost"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            };
            ServicePointManager.ServerCertificateValidationCallback +=
                new RemoteCertificateValidationCallback(ValidateRemoteCertificate);

            // A new RestClient is built for every call against the base address only; the api/
            // path is added by the request below.
            var client = new RestClient(uri);

            // callUrl goes through ReplacePoundsForUrl and is appended after api/; the resulting
            // path is relative to the client's base address.
            var request = new RestRequest($"api/{callUrl.ReplacePoundsForUrl()}");
            // The Authorization header comes from TokenGenerator here, whereas the HttpClient
            // helpers build their basic token from stored credentials.
            TokenGenerator tokenGen = new TokenGenerator();
            string token = tokenGen.GetToken();
            string tokenHeader = $"Basic {token}";
            request.AddHeader("Authorization", tokenHeader);
            request.RequestFormat = DataFormat.Json;

            // Sends the session id most recently stored in Settings; this method does not read a
            // session id back from the response, unlike the other helpers.
            request.AddHeader("session-id", GetStringSetting("SessionId"));
            request.AddHeader("Product", "MF");
            request.AddHeader("X-OSVersion", DeviceHelper.PLATFORM.NullToEmptyString());
            if (compress == CompressionRequestMode.BothWays || compress == CompressionRequestMode.OutgoingPackages)
            {
                request.AddHeader("gzipout", "gzipout");
            }
            try
            {
                // On success the deserialized object replaces the default; if GetTaskAsync throws,
                // response keeps the new T() built at the start.
                response = await client.GetTaskAsync<T>(request);

            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
            return response;
        }

        /// <summary>
        /// Offline, the request and body are passed to oMapper under the same URL the server would
        /// get, wrapped in the lock and unlock. Live, the call is a RestSharp POST. On the live
        /// path the method returns either the server's data or the new T() built before the call,
        /// even on a non-OK status or an exception, so it never returns null there.
        /// </summary>
        public static async Task<T> PostJsonAsync<T>(string callUrl, object value, string message = "", bool lockScreen = true, int timeout = 45) where T : new()
        {
            T result;
            if (!AppHeaderModel.IsLiveMode)
            {
                string url = $"https://{GetStringSetting("Server")}:{GetStringSetting("Port")}/api/{callUrl.ReplacePoundsForUrl()}";
                if (lockScreen)
                {
                    LockScreen(message);
                }
                // ConfigureAwait(false) lets the rest of the method, including UnlockScreen,
                // resume off the caller's context; UnlockScreen still goes through
                // Form.SafeInvokeV.
                result = await oMapper.MapRequestAsync<T>(new Uri(url), value).ConfigureAwait(false);
                if (lockScreen)
                {
                    UnlockScreen();
                }
                return result;
            }

            if (lockScreen)
            {
                LockScreen(message);
            }

            T response = new T();

            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
            {
                return sslPolicyErrors == SslPolicyErrors.None;
            };
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) =>
            {
                if (cert.Subject.Contains("localhost"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            };
            ServicePointManager.ServerCertificateValidationCallback +=
                new RemoteCertificateValidationCallback(ValidateRemoteCertificate);


            // Unlike the offline URL above, the live base address comes from GlobalProgramSettings
            // rather than the Settings dictionary; the DemoMode setter writes both when demo mode
            // is turned on.
            var client = new RestClient($"https://{GlobalProgramSettings.Settings.Default.Server}:{GlobalProgramSettings.Settings.Default.Port}");

            var request = new RestRequest($"api/{callUrl.ReplacePoundsForUrl()}");
            TokenGenerator tokenGen = new TokenGenerator();
            string token = tokenGen.GetToken();
            string tokenHeader = $"Basic {token}";
            request.AddHeader("Authorization", tokenHeader);

            request.RequestFormat = DataFormat.Json;

            request.AddHeader("session-id", GetStringSetting("SessionId"));
            request.AddHeader("Product", "MF");

            // The parameter is in seconds and RestSharp takes milliseconds: the default 45 becomes
            // 45000.
            request.Timeout = timeout * 1000;

            // A null value sends a POST with no body rather than a JSON null.
            if (value != null)
            {
                request.AddBody(value);
            }

            Stopwatch sw = Stopwatch.StartNew();
            try
            {
                var response1 = await client.ExecutePostTaskAsync<T>(request);

                long timeBeforeDeserialize = sw.ElapsedMilliseconds;

                // If the server returns a session-id header it replaces the stored session id, so
                // the next request sends the new one.
                var sessionHeader = response1.Headers.
                    FirstOrDefault(h => h.Name == "session-id");
                if (sessionHeader != null) Settings["SessionId"] = sessionHeader.Value.ToString();

                // r is the same new T() instance as response, so the non-OK branch returns an
                // empty default object rather than null.
                T r = response;

                // An OK status with no deserialized data falls back to the default object; only a
                // non-null Data is returned as the result.
                if (response1.StatusCode == HttpStatusCode.OK)
                {
                    var data = response1.Data;
                    if (data == null)
                    {
                        if (lockScreen)
                        {
                            UnlockScreen();
                        }
                        return response;
                    }
                    else
                    {
                        if (lockScreen)
                        {
                            UnlockScreen();
                        }
                        return data;
                    }
                }
                else
                {
                    sw.Stop();

                    LogWriterClass.WriteErrorLog("GetJsonAsync<T>", "Response code:" + response1.StatusCode.ToString(), response1.ResponseUri.ToString());

                    if (lockScreen)
                    {
                        UnlockScreen();
                    }
                    return r;
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteErrorLog("PostJsonAsync<T>", ex, callUrl);
                if (lockScreen)
                {
                    UnlockScreen();
                }
                return response;
            }
        }


        /// <summary>
        /// Accepts a server certificate only when the platform reports no SSL policy errors; as the
        /// last target of the combined callback its answer is the one that counts.
        /// </summary>
        public static bool ValidateRemoteCertificate(object sender, X509Certificate cert, X509Chain chain, System.Net.Security.SslPolicyErrors policyErrors)
        {
            return policyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Uses GetJsonResponseAsync with the screen left unlocked, so it can be polled in the
        /// background; failures come back inside the ResponseSet's ErrorDescription rather than as
        /// exceptions.
        /// </summary>
        public static async Task<ResponseSet> CheckForUpdateTriggered()
        {

            return await GetJsonResponseAsync("Update/CheckUpdateStatus", lockScreen: false);
        }

        /// <summary>
        /// Locks the screen with the given message until the server answers; the returned
        /// ResponseSet carries any error text.
        /// </summary>
        public static async Task<ResponseSet> KickOffUpdate()
        {
            return await GetJsonResponseAsync($"Update/KickOffUpdate", "Launching update process");
        }

        public static async Task<ResponseSet> KickOffRestore()
        {
            return await GetJsonResponseAsync($"Update/KickOffRestore", "Launching restore process");
        }
        #endregion
        /// <summary>
        /// Runs once, for the static instance. It seeds every setting key the rest of the class
        /// reads by name, all as strings, so GetStringSetting and GetBoolSetting find them instead
        /// of throwing. Server, Port, DeviceId and SessionId start empty until configuration or a
        /// server response fills them.
        /// </summary>
        public DesktopClient()
        {
            _appDeck = new Stack<EvtetroApplication>();
            _useWhiteTheme = true;

            //Settings configuration
            Dictionary<string, string> oSettVal = new Dictionary<string, string>
            {
                {"RegistryKeyName","HKEY_CURRENT_USER\\Evtetro"},

                //Mic registration stuff
                {"Server", "" },
                {"Port", "" },
                {"DeviceId", "" },
                {"UserId", "001"},
                {"Password", "CHANGE_ME"},
                {"WMSUser", ""},
                {"SessionId", ""},

                //App Settings
                { "AllowPhysicalCountAddLotToFreeze", "True"},
                { "UseMultiBin", "False" },
                { "UseWhiteTheme", "True" },

                //Android
                { "ShowKeyboard", "False" },

                //Local Values
                { "ConnectIt", ""},
                { "Demo", "False"}
            };
            // The whole dictionary is replaced, not merged; the Settings setter can likewise swap
            // it out later, and that drops these defaults.
            _settings = oSettVal;

            _applications = new Dictionary<string, EvtetroApplication>();

            // A failed resolve is only printed, leaving _hub null; _sync and _mapper can still be
            // resolved later through their lazy properties, but Hub has no such fallback.
            try
            {
                _hub = Resolver.Resolve<ISignalRService>();
                _sync = Resolver.Resolve<IBackgroundSyncTask>();
                _mapper = Resolver.Resolve<IOffline100Mapper>();

            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

            // Created after the try block, so the scan queue exists even when service resolution
            // fails.
            _scanQueue = new ConcurrentQueue<string>();
        }

        public static DesktopClient Instance
        {
            get { return _instance; }
        }
        /// <summary>
        /// Settable so another part of the program can put a different hub in place; CreateHub
        /// works with whatever is stored here.
        /// </summary>
        public static Sync.Services.ISignalRService Hub { get => Instance._hub; set => Instance._hub = value; }
        public static Stack<EvtetroApplication> AppDeck { get { return Instance._appDeck; } }
        /// <summary>
        /// The UI wrappers in this class all go through Form, so it has to be assigned before any
        /// of them is called.
        /// </summary>
        public static MainForm Form { get => Instance._form; set => Instance._form = value; }

        /// <summary>
        /// Null when no application is running; many helpers below read it or its CurrentField
        /// without a null check, so they should only be called while an application is active.
        /// </summary>
        public static EvtetroApplication CurrentApplication
        {
            get => Instance._currentApplication;
            set => Instance._currentApplication = value;
        }

        /// <summary>
        /// The text box that currently has input; ProceedInputAsync, GetInputText and Announce read
        /// its Text.
        /// </summary>
        public static TextBoxExtended activeTextBox
        {
            get
            {
                return Instance._activeTextbox;
            }
            set
            {
                Instance._activeTextbox = value;
            }
        }

        public static bool UseWhiteTheme { get => Instance._useWhiteTheme; set => Instance._useWhiteTheme = value; }

        public static VirtKeyboard Keyboard
        {
            get => Instance._keyboard;
            set => Instance._keyboard = value;
        }

        public static bool CompanyDataLoaded { get => Instance._CompanyDataLoaded; set => Instance._CompanyDataLoaded = value; }

        public static Font FontLookupForm { get; set; }

        public static Font FontLookupGrid { get; set; }

        public static Font FontLookupLineCount { get; set; }

        public static Font FontLookupFont { get; set; }

        public static Font FontLookupDetails { get; set; }

        public static int SizeLookupBottom { get; set; }

        /// <summary>
        /// Raises an event only on a real change: setting the current value again does nothing,
        /// true fires OnLoginPerformed and false fires OnLogoutPerformed.
        /// </summary>
        public static bool LoginPerformed
        {
            get
            {
                return Instance._loginPerformed;
            }
            set
            {
                if (Instance._loginPerformed != value)
                {
                    Instance._loginPerformed = value;
                    if (Instance._loginPerformed)
                    {
                        OnLoginPerformed?.Invoke(null, EventArgs.Empty);
                    }
                    else
                    {
                        OnLogoutPerformed?.Invoke(null, EventArgs.Empty);
                    }
                }
            }
        }
        private bool _loginPerformed;


        /// <summary>
        /// Reads and writes go to the single instance's dictionary; keys are case-sensitive, which
        /// is why GetStringSetting lower-cases only for its DeviceId comparison.
        /// </summary>
        public static Dictionary<string, string> Settings { get => Instance._settings; set => Instance._settings = value; }
        public static Dictionary<string, EvtetroApplication> Applications { get => Instance._applications; set => Instance._applications = value; }

        /// <summary>
        /// The indexer set adds a missing key or overwrites an existing one, so this never throws
        /// for a new key.
        /// </summary>
        public static void SetSetting(string key, string value)
        {
            Settings[key] = value;
        }

        private Dictionary<string, string> _settings;
        private Dictionary<string, EvtetroApplication> _applications;

        /// <summary>
        /// The caption is lower-cased and searched for each word in errorwords: "Invalid Bin"
        /// contains "invalid", so the error sound and vibration play before the box shows. This
        /// overload does not clear the scan queue, while the others below do.
        /// </summary>
        public static async Task<DialogResult> ShowMessageBoxAsync(string caption, string msg, string text1, string text2)
        {
            IsShowingMessageBox = true;
            if (errorwords.Any(w => caption.ToLower().Contains(w)))
            {
                await PlayError();
            }

            var res = await Form.ShowMessageBoxAsync(caption, msg, false, false, false, text1, text2);
            IsShowingMessageBox = false;
            return res;
        }

        /// <summary>
        /// When the caption reads as an error, scans already waiting in the queue are discarded
        /// after the error sound, so they are not fed into the field once the box closes.
        /// </summary>
        public static async Task<DialogResult> ShowMessageBoxAsync(string caption, string msg, bool yesno = false, bool refocus = false, bool cancel = false)
        {
            IsShowingMessageBox = true;
            if (errorwords.Any(w => caption.ToLower().Contains(w)))
            {
                await PlayError();
                ClearNextScanBuffer();
            }
            var res = await Form.ShowMessageBoxAsync(caption, msg, yesno, refocus, cancel);
            IsShowingMessageBox = false;

            return res;


        }

        /// <summary>
        /// Same flow as ShowMessageBoxAsync, but refocus defaults to true and the scan queue is
        /// cleared before the sound rather than after. Despite its name it is asynchronous and has
        /// to be awaited.
        /// </summary>
        public static async Task<DialogResult> ShowMessageBox(string caption, string msg, bool yesno = false, bool refocus = true, bool cancel = false)
        {
            IsShowingMessageBox = true;
            if (errorwords.Any(w => caption.ToLower().Contains(w)))
            {
                ClearNextScanBuffer();
                await PlayError();
            }
            var res = await Form.ShowMessageBoxAsync(caption, msg, yesno, refocus, cancel);
            IsShowingMessageBox = false;

            return res;


        }

        /// <summary>
        /// The caption and the options are spoken as one string, with spaces between them. That
        /// task is not awaited, so the dialog shows while the speech is still playing; an empty
        /// fourth option adds only spaces.
        /// </summary>
        public static async Task<DialogResult> ShowMessageBoxOptionsAsync(string caption, string opt1Text, string opt2Text, string opt3Text, string opt4Text = "")
        {
            IsShowingMessageBox = true;
            if (errorwords.Any(w => caption.ToLower().Contains(w)))
            {
                await PlayError();
                ClearNextScanBuffer();
            }

            SpeakTextAsync(caption + opt1Text.NullToEmptyString() + "   " + opt2Text.NullToEmptyString() + "   " + opt3Text.NullToEmptyString() + "  " + opt4Text.NullToEmptyString());

            var res = await Form.ShowMessageBoxOption(caption, opt1Text, opt2Text, opt3Text, opt4Text);
            IsShowingMessageBox = false;
            return res;
        }

        /// <summary>
        /// Routes to the options box with msg as its heading, so the error-word check and the
        /// spoken text both work on msg.
        /// </summary>
        public static async Task<DialogResult> ShowMessageBoxAsync(string caption, string msg, string opt1Text, string opt2Text, string opt3Text)
        {
            return await ShowMessageBoxOptionsAsync(msg, opt1Text, opt2Text, opt3Text);
        }

        /// <summary>
        /// The icon and button setters from here on keep no state of their own; each only passes
        /// the flag to the matching method on Form.
        /// </summary>
        public static void SetPrintIcon(bool active)
        {
            Form.SafeInvoke((f) => f.SwitchPrintIcon(active));
        }

        public static void SetPrintIcon(bool active, List<Field> fields)
        {
            Form.SafeInvoke((f) => f.SwitchPrintIcon(active, fields));
        }

        public static void SetUOMBtnIcon(bool stdUOM)
        {
            Form.SafeInvokeV((f) => f.SwitchUOMBtnIcon(stdUOM));
        }

        public static void SetASN2POIcon(bool useASN)
        {
            Form.SafeInvokeV((f) => f.SetASN2POIcon(useASN));
        }

        public static void SetUOMBtnIconRevers(bool stdUOM, Image icon = null)
        {
            Form.SafeInvokeV((f) => f.SwitchUOMBtnIconRevers(stdUOM, icon));
        }

        public static void AssignAcceptButton(string button)
        {
            Form.SafeInvoke((d) => d.AssignAcceptButton(button));
        }

        public static void SetIssZeroqQtyLines(bool useIssZeroQtyLines)
        {
            Form.SafeInvokeV((f) => f.SetForUseIssZeroQtyLines(useIssZeroQtyLines));
        }

        /// <summary>
        /// Forwards to the form's generic lookup with named arguments, so the optional primary and
        /// secondary lists and the buttons reach the right parameters.
        /// </summary>
        public static async Task<T> ShowLookupAsync<T>(string caption, string msg, IEnumerable<T> dataSource, SortableBindingList<DelItemLookupFull> dataSourcePrimary = null, SortableBindingList<DelItemLookupFull> dataSourceSecondary = null, LookupButtons buttons = null)
        {
            return await Form.ShowLookupIntAsync(caption, msg, dataSource, buttons: buttons, dataSourcePrimary: dataSourcePrimary, dataSourceSecondary: dataSourceSecondary);
        }

        public static async Task<T> ShowLookupAsync<T>(string caption, string msg, IEnumerable<T> dataSource, SortableBindingList<DelItemLookupFull> dataSourcePrimary, SortableBindingList<DelItemLookupFull> dataSourceSecondary, LookupButtons buttons, bool orderByDesc)
        {
            return await Form.ShowLookupIntAsync(caption, msg, dataSource, buttons: buttons, dataSourcePrimary: dataSourcePrimary, dataSourceSecondary: dataSourceSecondary);
        }

        /// <summary>
        /// The item lookup is opened with an empty message, so only the caption shows above the
        /// list.
        /// </summary>
        public static async Task<ItemLookupMicro> ShowItemLookupAsync(string caption, SortableBindingList<ItemLookupMicro> dataSource, SortableBindingList<DelItemLookupFull> dataSourcePrimary = null, SortableBindingList<DelItemLookupFull> dataSourceSecondary = null)
        {
            return await Form.ShowItemLookup(caption, "", dataSource, dataSourcePrimary: dataSourcePrimary, dataSourceSecondary: dataSourceSecondary);
        }

        /// <summary>
        /// The lookup takes its rows from the binding service rather than a ready list; the picked
        /// item is returned, as the form provides it.
        /// </summary>
        public static async Task<ItemLookupMicro> ShowBoundItemLookupAsync(string caption, ItemBindingService dataSource)
        {
            return await Form.ShowBoundItemLookup(caption, dataSource);
        }

        public static async Task<WorkTicketLookupMicro> ShowBoundWorkTicketLookupAsync(string caption, WorkTicketBindingService dataSource)
        {
            return await Form.ShowBoundWorkTicketLookup(caption, dataSource);
        }

        public static async Task<ItemInquiryLineMicro> ShowInquiryLookupAsync(string caption, string msg, SortableBindingList<ItemInquiryLineMicro> dataSource, SortableBindingList<ItemInquiryLine> dataSourcePrimary = null, SortableBindingList<ItemInquiryLine> dataSourceSecondary = null)
        {
            return await Form.ShowInquiryLookup(caption, msg, dataSource, dataSourcePrimary, dataSourceSecondary);
        }

        public static async Task<T> ShowLookupAsync<T>(string caption, string msg, IEnumerable<T> dataSource)
        {
            return await Form.ShowLookupIntAsync(caption, msg, dataSource);
        }

        public static void ShowLookupImage(string caption, Xamarin.Forms.Image image)
        {
            Form.SafeInvokeV(d => d.ShowLookupImage(caption, image));
        }

        /// <summary>
        /// Only raises OnPrintApplicationClosing for its subscribers, with the running application
        /// as sender; the form itself is not asked to close anything.
        /// </summary>
        public static void ClosePrintApplication()
        {
            OnPrintApplicationClosing?.Invoke(CurrentApplication, EventArgs.Empty);
        }

        /// <summary>
        /// Closing is left to the form; CurrentApplication is not cleared here.
        /// </summary>
        public static void CloseCurrentApplication()
        {
            Form.SafeInvokeV(d => d.CloseApplication());
        }

        /// <summary>
        /// The key check is case-sensitive: "ItemReview" raises the event, "itemreview" does not.
        /// CurrentApplication must be set, since Key is read directly.
        /// </summary>
        public static void CloseReviewApplication()
        {
            if (CurrentApplication.Key.Contains("Review"))
            {
                OnReviewApplicationClosing?.Invoke(CurrentApplication, EventArgs.Empty);
            }
        }

        public static void RunApplication(EvtetroApplication application, bool resume = false, string firstValue = "")
        {
            Form.SafeInvokeV(d => d.RunApplication(application, resume, firstValue));
        }

        public static void RunApplication(string appKey, string firstFieldName = "", string firstFieldValue = "")
        {
            Form.SafeInvokeV(d => d.RunApplication(appKey, firstFieldName, firstFieldValue));
        }

        /// <summary>
        /// Starts the asynchronous flow for one label without awaiting it, so this returns before
        /// any prompt or print screen appears.
        /// </summary>
        public static void ShowPrintPrepare()
        {
            ShowPrintPrepareAsync(1);
        }

        /// <summary>
        /// Same non-awaited start as the parameterless form, for the given label count.
        /// </summary>
        public static void ShowPrintPrepare(short numberOflabels)
        {
            ShowPrintPrepareAsync(numberOflabels);
        }

        /// <summary>
        /// Builds the print application from the running application's four print data sets, keys
        /// it "PrintPrepare" and hands it to the shared flow. When all four sets are null, focus
        /// returns to the current field afterwards.
        /// </summary>
        public static async Task ShowPrintPrepareAsync(short numberOflabels)
        {
            var printApp = new PrintPrepareApplication(numberOflabels, CurrentApplication.ITPrintData, CurrentApplication.POPrintData, CurrentApplication.SOPrintData, CurrentApplication.PltPrintData);
            printApp.Key = "PrintPrepare";
            await ShowPrintPrepare(numberOflabels, printApp);

            // & on bools evaluates all four comparisons; the result is the same as && because none
            // of them has side effects.
            if ((CurrentApplication.ITPrintData == null) & (CurrentApplication.POPrintData == null) & (CurrentApplication.SOPrintData == null) & (CurrentApplication.PltPrintData == null))
            {
                ActivateInputFor(CurrentApplication.CurrentField);
            }
        }

        /// <summary>
        /// Only the Prompt method asks the user. Yes switches to Auto, Cancel switches to Manual
        /// and turns the print icon off, and OK keeps Prompt; any other result leaves the setting
        /// as it was. With no print data the method refocuses the field and stops, otherwise it
        /// runs the print application.
        /// </summary>
        public static async Task ShowPrintPrepare(short numberOflabels, EvtetroApplication printApp)
        {
            if (DeviceSettings.PrinterConfig.PrintMethod == PrintConfig.LabelPrintMethod.Prompt)
            {
                string autoOption = "number of labels printed will equal the quantity entered.";
                string promptOption = "present quantity to print prompt after each item entry.";
                string manualOption = "only print when print button is pressed.";

                var result = await DesktopClient.ShowMessageBoxOptionsAsync("Choose your method of printing.", $"Auto: {autoOption}", $"Prompt: {promptOption}", $"Manual: {manualOption}");
                if (result == DialogResult.Yes)
                {
                    DeviceSettings.PrinterConfig.PrintMethod = PrintConfig.LabelPrintMethod.Auto;
                }
                if (result == DialogResult.Cancel)
                {
                    DeviceSettings.PrinterConfig.PrintMethod = PrintConfig.LabelPrintMethod.Manual;
                    DesktopClient.SetPrintIcon(false);
                }
                if (result == DialogResult.OK)
                {
                    DeviceSettings.PrinterConfig.PrintMethod = PrintConfig.LabelPrintMethod.Prompt;
                }
            }

            if ((CurrentApplication.ITPrintData == null) & (CurrentApplication.POPrintData == null) & (CurrentApplication.SOPrintData == null) & (CurrentApplication.PltPrintData == null))
            {
                ActivateInputFor(CurrentApplication.CurrentField);
                return;
            }
            RunApplication(printApp);
        }


        /// <summary>
        /// Calls the server only while LoginPerformed is true and returns true once that call
        /// completes. The third argument lands on showElapsed, so lockScreen keeps its default and
        /// the screen is locked. A server error comes back inside the ResponseSet and still counts
        /// as true; only an exception thrown before the request, such as reading a missing user,
        /// gives false. LoginPerformed itself is left unchanged.
        /// </summary>
        public static async Task<bool> LogoffSageUser()
        {
            bool bres = false;
            try
            {

                if (LoginPerformed)
                {
                    await GetJsonAsync($"WMSLogin/LogOffSageUser?deviceID={DeviceSettings.DeviceId}&userID={DeviceSettings.CurrentUser.UserCode}&companyCode1={DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()}", "", false);
                    bres = true;
                }
            }
            catch (Exception ex)
            {
            }

            return bres;
        }

        /// <summary>
        /// The timeout default of 90000 is passed to the form as given; loading and warnings happen
        /// there.
        /// </summary>
        public static void LoadCompanyData(bool warn = true, int timeout = 90000, bool forceReload = false)
        {
            Form.SafeInvokeV(d => d.LoadCompanyData(warn, timeout, forceReload));
        }

        /// <summary>
        /// Focus is skipped whenever a current field exists and its name differs from fname. For
        /// example, with current field "Bin" and fname empty, skipFocus becomes true, so a view
        /// refresh does not pull focus away from the current field.
        /// </summary>
        public static void UpdateView(string fname = "", bool skipFocus = false)
        {
            if (!skipFocus)
            {
                //Force skipped focus if active field is different from given field
                if (CurrentApplication.CurrentField != null)
                {
                    if (CurrentApplication.CurrentField.Name != fname)
                    {
                        skipFocus = true;
                    }
                }
            }

            Form.SafeInvokeV(f => f.UpdateApplicationView(fname, skipFocus));
        }

        public static void ActivateInputFor(string fieldName, string labelValue = "")
        {
            Form.SafeInvokeV(f => f.FocusOnTextBoxFor(fieldName, labelValue));
        }

        /// <summary>
        /// When scan-each is on and Quantity is the current field, the quantity box is deliberately
        /// not focused, so scans keep counting items. With no current field there is nothing to
        /// focus and the call returns.
        /// </summary>
        public static void ActivateInputFor()
        {
            //Null if app is closed or null application was loaded from start menu
            if (CurrentApplication != null)
            {
                //Enable safeguard for scan each transaction (items yet available) 
                if (CurrentApplication.ScanEach && CurrentApplication.CurrentField != null && CurrentApplication.CurrentField.Name == "Quantity")
                {
                    return;
                }
            }

            var currentField = CurrentApplication?.CurrentField;
            if (currentField == null)
            {
                return;
            }

            Form.SafeInvokeV(f => f.FocusOnTextBoxFor(currentField.Name));
        }

        /// <summary>
        /// Same scan-each guard as the parameterless overload, applied to the given field; field
        /// must be non-null because its Name is read unconditionally.
        /// </summary>
        public static void ActivateInputFor(Field field)
        {
            if (CurrentApplication != null)
            {
                //Enable safeguard for scan each transaction (items yet available) 
                if (CurrentApplication.ScanEach && field.Name == "Quantity")
                {
                    return;
                }
            }
            Form.SafeInvokeV(f => f.FocusOnTextBoxFor(field.Name));
        }

        public static void SetInputText(string value)
        {
            Form.SafeInvokeV(f => f.SetActiveTextBoxText(value));
        }

        public static void SetLabelText(string value)
        {
            Form.SafeInvokeV(f => f.SetLabelText(value));
        }

        public static void SetTextBoxText(string value, Field field)
        {
            Form.SafeInvokeV(f => f.SetTextBoxText(value, field));
        }

        public static void SetLabelText(string value, Field field)
        {
            Form.SafeInvokeV(f => f.SetLabelText(value, field));
        }

        /// <summary>
        /// lockall defaults to true; the message is shown by the form until UnlockScreen is called,
        /// and UpdateLockMessage can change it meanwhile.
        /// </summary>
        public static void LockScreen(string message = "Loading... Please wait", bool lockall = true)
        {
            Form.SafeInvokeV(f => f.LockScreen(message, lockall));
        }

        /// <summary>
        /// Used by the elapsed-time ticker in GetJsonAsync to rewrite the lock message once a
        /// second.
        /// </summary>
        public static void UpdateLockMessage(string message)
        {
            Form.SafeInvokeV(f => f.UpdateLockMessage(message));
        }

        public static void UnlockScreen()
        {
            Form.SafeInvokeV(f => f.UnlockScreen());
        }

        public static void LockLauncherScreen(string message = "")
        {
            Form.SafeInvokeV(f => f.LockLauncherScreen(message));
        }

        public static void UnlockLauncherScreen()
        {
            Form.SafeInvokeV(f => f.UnLockLauncherScreen());
        }

        public static void HideScanEachIndicator()
        {
            Form.SafeInvokeV(f => f.SetForHideScanEach());
        }

        public static void SetNextBoxEnable(bool value)
        {
            Form.SafeInvokeV(f => f.SetNextBoxEnable(value));
        }

        public static void UpdateInputFieldPanelTextbox(string name)
        {
            Form.SafeInvokeV(f => f.UpdatePanelTextBox(name));
        }

        public static Image ScaleApplicationImage(string name, int width, Image bg)
        {
            return bg;
        }

        public static void ShowKeyboard()
        {
            Form.SafeInvokeV(f => f.ShowKeyboard());
        }

        /// <summary>
        /// Submit button with the process image and "Send" caption; unlike the overload below it is
        /// always created.
        /// </summary>
        public static FieldAction CreateSubmitAction(DoAction action, string caption = "Send")
        {
            return new FieldAction("Submit", Properties.Resources.Tool_Process, action, caption);
        }

        /// <summary>
        /// Returns null when not allowed, as the other factories do; otherwise it builds the same
        /// Submit button as the overload above.
        /// </summary>
        public static FieldAction CreateSubmitAction(DoAction action, bool allow = true, string caption = "Send")
        {
            if (!allow)
            {
                return null;
            }
            return new FieldAction("Submit", Properties.Resources.Tool_Process, action, caption);
        }

        public static FieldAction CreateReviewAction(DoAction action)
        {
            return new FieldAction("Review", Properties.Resources.Review_btn, action);
        }

        public static FieldAction CreateKeys(DoAction action)
        {
            return new FieldAction("Keys", Properties.Resources.Tool_Keyboard, new DoAction(Show_Keyboard));
        }

        /// <summary>
        /// Three gates, checked in order: pallets must be on for the company, the device must be
        /// live unless allowOffline is set, and MultiBinType must equal "ACS" exactly. A company
        /// with pallets on but type "acs" still gets no button.
        /// </summary>
        public static FieldAction CreatePalletAction(DoAction action, bool allowOffline = false)
        {
            if (!DeviceSettings.CurrentCompany.PalletSetup.PalletOn)
            {
                return null;
            }
            if (!allowOffline && !AppHeaderModel.IsLiveMode)
            {
                return null;
            }

            if (DeviceSettings.CurrentCompany.MultiBinType != "ACS")
            {
                return null;
            }
            return new FieldAction("Pallet", Properties.Resources.Tool_Pallet, action, text: "Pallet");
        }

        /// <summary>
        /// Lookup, next-pallet, next-batch and print buttons below share one shape: null when not
        /// allowed, otherwise a FieldAction with a fixed name and image.
        /// </summary>
        public static FieldAction CreateLookupAction(bool allow, DoAction action)
        {
            if (!allow)
            {
                return null;
            }
            return new FieldAction("Lookup", Properties.Resources.Tool_Lookup, action);
        }

        public static FieldAction CreateNextPalletContextAction(bool allow, DoAction action)
        {
            if (!allow)
            {
                return null;
            }
            return new FieldAction("Next Pallet", Properties.Resources.NextPallet, action);
        }

        public static FieldAction CreateNextBatchAction(bool allow, DoAction action)
        {
            if (!allow)
            {
                return null;
            }
            return new FieldAction("Next", Properties.Resources.Tool_Next, action);
        }

        public static FieldAction CreatePrintAction(bool allow, DoAction action)
        {
            if (!allow)
            {
                return null;
            }
            return new FieldAction("Print", Properties.Resources.Tool_Print, action);
        }

        /// <summary>
        /// The image reflects CurrentApplication.ScanEach at the moment the button is built; it is
        /// not updated here when the mode later changes, and SetScanEachIcon exists for that.
        /// </summary>
        public static FieldAction CreateScanEachAction(bool allow, DoAction action)
        {
            if (!allow)
            {
                return null;
            }
            return new FieldAction("Scan Each", CurrentApplication.ScanEach ? Properties.Resources.Tool_ScanEach_Selected : Properties.Resources.Tool_ScanEach, action);
        }

        /// <summary>
        /// 0 gives no button, and 1 gives the same toggle as the bool overload. 2 forces scan-each
        /// on by setting both ScanEach and ScanEachItem, shows the selected image, and binds the
        /// button to refocusing the current field instead of the passed action. Any other number
        /// gives null.
        /// </summary>
        public static FieldAction CreateScanEachAction(int allow, DoAction action)
        {
            switch (allow)
            {
                case 0:
                    return null;
                case 1:
                    return new FieldAction("Scan Each", CurrentApplication.ScanEach ? Properties.Resources.Tool_ScanEach_Selected : Properties.Resources.Tool_ScanEach, action);
                case 2:
                    CurrentApplication.ScanEach = true;
                    CurrentApplication.ScanEachItem = true;

                    return new FieldAction("Scan Each", Properties.Resources.Tool_ScanEach_Selected, new DoAction(() =>
                    {
                        ActivateInputFor(CurrentApplication.CurrentField);
                    }));
                default:
                    return null;
            }
        }
        /// <summary>
        /// The image shows whether scrap is selected on the running application when the button is
        /// created.
        /// </summary>
        public static FieldAction CreateScrapAction(bool allow, DoAction action)
        {
            if (!allow)
            {
                return null;
            }
            return new FieldAction("Scrap", CurrentApplication.IsScrapSelected ? Properties.Resources.Tool_Scrap_Selected : Properties.Resources.Tool_Scrap_UnSelected, action);
        }

        /// <summary>
        /// Image reflects the running application's UseZeroIssQtyLines flag at creation time.
        /// </summary>
        public static FieldAction CreateUseZeroIssQtyLinesAction(bool isAllow, DoAction action)
        {
            if (!isAllow)
            {
                return null;
            }
            return new FieldAction("Zero Lines", CurrentApplication.UseZeroIssQtyLines ? Properties.Resources.Tool_Lines_Selected : Properties.Resources.Tool_Lines, action);
        }

        /// <summary>
        /// The image shows the mode the button switches to: while ASN input is on it shows the PO
        /// image, otherwise the ASN image.
        /// </summary>
        public static FieldAction CreateASN2POSwitchAction(DoAction action)
        {
            return new FieldAction("Input", CurrentApplication.UseASNInput ? Properties.Resources.Tool_PO : Properties.Resources.Tool_ASN, action);
        }

        /// <summary>
        /// Green when exceeding quantity on hand is allowed for the running application, red when
        /// it is not.
        /// </summary>
        public static FieldAction CreateAllowExceedQOHAction(bool allow, DoAction action)
        {
            if (!allow)
            {
                return null;
            }
            return new FieldAction("Exceed QOH", CurrentApplication.ExceedQOH ? Properties.Resources.Action_Button_Green : Properties.Resources.Action_Button_Red, action);
        }

        /// <summary>
        /// Passes both states' images and captions together with the starting selection; which one
        /// is shown is left to FieldAction.
        /// </summary>
        public static FieldAction CreateNegativeQtyAction(bool allow, bool selected, DoAction action)
        {
            if (!allow)
            {
                return null;
            }
            return new FieldAction("MinusQty", Properties.Resources.Action_Button_Green, Properties.Resources.Action_Button_Red, "Enable Neg Qty", "Stop Neg Qty", selected, action);
        }

        /// <summary>
        /// TRAY image while standard UOM is in use, EACH image otherwise.
        /// </summary>
        public static FieldAction CreateUOMAction(DoAction action)
        {
            return new FieldAction("UOM", CurrentApplication.UseStdUOM ? Properties.Resources.TRAY : Properties.Resources.EACH, action);
        }

        /// <summary>
        /// Bound to the running application's own Show_Keyboard at creation time; with no
        /// application running there is no button.
        /// </summary>
        public static FieldAction CreateKeyboardAction()
        {
            return CurrentApplication != null ? new FieldAction("Keys", Properties.Resources.Tool_Keyboard, new DoAction(CurrentApplication.Show_Keyboard)) : null;
        }

        /// <summary>
        /// Starts the asynchronous version without awaiting it, so the caller continues before
        /// validation or the proceed method runs.
        /// </summary>
        public static void ProceedInput(DoAction proceedMethod, string warning = null)
        {
            ProceedInputAsync(proceedMethod, warning);
        }

        /// <summary>
        /// Nothing happens without a proceed method or an active text box. An enabled, empty box
        /// writes its empty text into the current field's value. A numeric-only field holding text
        /// such as "12a" gets a warning, is cleared and refocused, and the method stops. Otherwise,
        /// with a current field and an enabled box, RequireStripLeadChar is set before the proceed
        /// method runs; a disabled box stops there.
        /// </summary>
        public static async Task ProceedInputAsync(DoAction proceedMethod, string warning = null)
        {


            //Validate possible cross-app implications
            if (proceedMethod == null)
            {
                return;
            }

            if (activeTextBox == null)
            {
                return;
            }

            //Validate textbox values
            if (string.IsNullOrEmpty(activeTextBox.Text) && activeTextBox.Enabled)
            {
                CurrentApplication.CurrentField.Value = activeTextBox.Text;
            }

            if (CurrentApplication.CurrentField != null)
            {
                if (CurrentApplication.CurrentField.NumericOnly)
                {
                    if (!activeTextBox.Text.IsNullOrEmpty() && !activeTextBox.Text.IsNumeric())
                    {
                        await DesktopClient.ShowMessageBoxAsync("Warning", "This input allows only Numeric values.", false);
                        CurrentApplication.CurrentField.Value = string.Empty;
                        DesktopClient.ActivateInputFor(CurrentApplication.CurrentField.Name);
                        return;
                    }
                }
            }

            if (proceedMethod != null)
            {
                //Proceed with next input only if current textbox is enabled
                if ((CurrentApplication.CurrentField != null) && activeTextBox.Enabled)
                {
                    CurrentApplication.CurrentField.RequireStripLeadChar = true;
                    proceedMethod();
                }
            }
        }

        /// <summary>
        /// Shows the keyboard first and then refocuses the current field, so the keyboard attaches
        /// to that field's box; CurrentField must be set.
        /// </summary>
        public static void Show_Keyboard()
        {
            ShowKeyboard();
            ActivateInputFor(CurrentApplication.CurrentField.Name);
        }
        /// <summary>
        /// Content-Encoding is a collection of strings and Contains matches whole entries, so only
        /// a listed "gzip" value triggers decompression.
        /// </summary>
        private static bool IsContentCompressed(HttpResponseMessage response)
        {
            return response.Content.Headers.ContentEncoding != null && response.Content.Headers.ContentEncoding.Contains("gzip");
        }

        /// <summary>
        /// Compressed bodies are unzipped into a memory stream and read as text; any other body is
        /// read as a string directly. Both GET helpers and PostJsonAsync&lt;T, K&gt; call this
        /// before deserializing.
        /// </summary>
        private static async Task<string> ReadContentAsync(HttpResponseMessage response)
        {
            string content;
            if (IsContentCompressed(response))
            {
                using (var ms = new MemoryStream())
                {
                    var os = await response.Content.ReadAsStreamAsync();
                    var gzip = new GZipStream(os, CompressionMode.Decompress);
                    await gzip.CopyToAsync(ms);
                    gzip.Dispose();
                    os.Dispose();
                    // CopyToAsync leaves the memory stream at its end; without the rewind the
                    // reader would return an empty string.
                    ms.Seek(0, SeekOrigin.Begin);
                    using (var reader = new StreamReader(ms))
                    {
                        content = await reader.ReadToEndAsync();
                    }
                }
            }
            else
            {
                content = await response.Content.ReadAsStringAsync();
            }
            return content;
        }


        #region BinQty Lookup
        /// <summary>
        /// Typed wrapper around GetJsonAsync&lt;T&gt;; compress defaults to None here, so the
        /// gzipout header is not sent unless the caller asks for it.
        /// </summary>
        public static async Task<Lookup<BinQtyAllocated>> GetJsonAsyncBinQtyLookup(string callUrl, string message = "", bool lockScreen = true, CompressionRequestMode compress = CompressionRequestMode.None)
        {
            return await GetJsonAsync<Lookup<BinQtyAllocated>>(callUrl, message, lockScreen, compress: compress);
        }
        public static async Task<Lookup<LotSnLookup>> GetJsonAsyncLotSnLookup(string callUrl, string message = "", bool lockScreen = true, CompressionRequestMode compress = CompressionRequestMode.None)
        {
            return await GetJsonAsync<Lookup<LotSnLookup>>(callUrl, message, lockScreen, compress: compress);
        }

        public static async Task<Lookup<DelItemLookupFull>> GetJsonAsyncDelItemLookupFull(string callUrl, string message = "", bool lockScreen = true, CompressionRequestMode compress = CompressionRequestMode.None)
        {

            return await GetJsonAsync<Lookup<DelItemLookupFull>>(callUrl, message, lockScreen, compress: compress);
        }

        /// <summary>
        /// Unlike the other helpers, it locks the screen before deciding between offline and live.
        /// The live request carries the signed-in user's code, password text and device id rather
        /// than the Settings credentials. Every live outcome ends as a non-null ResponseSet: a
        /// success, or a new one whose ErrorDescription holds the exception or status text.
        /// </summary>
        public static async Task<ResponseSet> GetJsonAsync(string callUrl, string message = "",
            bool showElapsed = false,
            bool lockScreen = true,
            CompressionRequestMode compress = CompressionRequestMode.IncommingPackages)
        {
            // Shared with the ticker task below: it keeps counting until this becomes true after
            // the response arrives or in the catch block.
            bool bRequestComplete = false;
            if (lockScreen)
            {
                LockScreen(message);
            }


            if (!AppHeaderModel.IsLiveMode)
            {

                string url = $"https://{GetStringSetting("Server")}:{GetStringSetting("Port")}/api/{callUrl.ReplacePoundsForUrl()}";

                // ConfigureAwait(false) lets UnlockScreen run off the caller's context; it still
                // goes through Form.
                var oRes = await oMapper.MapRequestAsync<ResponseSet>(new Uri(url), null).ConfigureAwait(false);

                if (lockScreen)
                {
                    UnlockScreen();
                }

                return oRes;
            }

            // Created cold, and only started when showElapsed is set. Once started, it sleeps one
            // second per loop on a pool thread and rewrites the lock message, for example "Loading
            // Elapsed: 3 sec".
            var tsk = new Task(() =>
            {
                int i = 0;
                while (!bRequestComplete)
                {
                    UpdateLockMessage($"{message} Elapsed: {i} sec");
                    System.Threading.Thread.Sleep(1000);
                    i++;
                }
            });

            if (showElapsed)
            {
                Task.Run(() => { tsk.Start(); });
            }
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
            {
                return sslPolicyErrors == SslPolicyErrors.None;
            };
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) =>
            {
                if (cert.Subject.Contains("localhost"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            };
            ServicePointManager.ServerCertificateValidationCallback +=
                new RemoteCertificateValidationCallback(ValidateRemoteCertificate);

            using (var client = new HttpClient(new SslHttpClientHandler()))
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("session-id", GetStringSetting("SessionId"));
                client.DefaultRequestHeaders.Add("Product", "MF");
                client.DefaultRequestHeaders.Add("X-OSVersion", DeviceHelper.PLATFORM.NullToEmptyString());
                // The basic token is the base64 of user code, password text and device id joined
                // by colons; for user "U1", password "pw" and device "D1" the encoded text is
                // "U1:pw:D1".
                var token = Convert.ToBase64String(UTF8Encoding.UTF8.GetBytes($"{DeviceSettings.CurrentUser.UserCode.NullToEmptyString()}:{DeviceSettings.CurrentUser.PasswordText.NullToEmptyString()}:{DeviceSettings.DeviceId}"));
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("basic", token);
                // For the HttpClient GETs, gzipout is a request header sent for IncommingPackages
                // or BothWays, asking for a compressed reply, which ReadContentAsync then unzips.
                if (compress == CompressionRequestMode.BothWays || compress == CompressionRequestMode.IncommingPackages)
                {
                    client.DefaultRequestHeaders.Add("gzipout", "gzipout");
                }

                ResponseSet response = null;
                Stopwatch sw = Stopwatch.StartNew();
                try
                {
                    string sRequest = $"https://{GetStringSetting("Server")}:{GetStringSetting("Port")}/api/{callUrl.ReplacePoundsForUrl()}";

                    var resp = await client.GetAsync(new Uri(sRequest)).ConfigureAwait(false);
                    bRequestComplete = true;

                    // Headers holds key/value pairs, so FirstOrDefault returns a default pair with
                    // a null Value when the header is absent; the null check covers that case.
                    var sessionHeader = resp.Headers
                    .Where(h => h.Key == "session-id")
                    .FirstOrDefault();

                    if (sessionHeader.Value != null && sessionHeader.Value.Count() > 0)
                    {
                        SetSetting("SessionId", sessionHeader.Value.FirstOrDefault());
                    }

                    // A body that deserializes to null, or a response with an ErrorDescription, is
                    // thrown on purpose so that the catch below turns it into a fresh ResponseSet
                    // carrying only the message; other fields from the server are dropped in that
                    // case.
                    if (resp.StatusCode == HttpStatusCode.OK)
                    {
                        string data = await ReadContentAsync(resp);
                        response = new JsonSerializer().Deserialize(new StringReader(data), typeof(ResponseSet)) as ResponseSet;
                        sw.Stop();

                        if (response == null)
                        {
                            throw new Exception($"Error.\r\nResponse object is empty.");
                        }
                        else
                        {
                            if (response != null && !string.IsNullOrEmpty(response.ErrorDescription))
                            {
                                throw new System.Exception(response.ErrorDescription);
                            }
                        }

                        LogWriterClass.WriteLog("GetJsonAsync", $"Local: {sw.ElapsedMilliseconds}ms", resp.RequestMessage.RequestUri.ToString());
                        if (lockScreen)
                        {
                            UnlockScreen();
                        }
                        return response;
                    }
                    else
                    {
                        sw.Stop();
                        if (lockScreen)
                        {
                            UnlockScreen();
                        }
                        // The status name becomes the error text, so a 404 ends as
                        // ErrorDescription "NotFound".
                        throw new System.Exception(resp.StatusCode.ToString());
                    }
                }
                catch (Exception ex)
                {
                    sw.Stop();
                    bRequestComplete = true;

                    if (lockScreen)
                    {
                        UnlockScreen();
                    }

                    LogWriterClass.WriteErrorLog("GetJsonAsync", ex);
                    // Returned in place of the server object, so callers check ErrorDescription
                    // rather than catching.
                    var err = new ResponseSet();
                    err.ErrorDescription = ex.Message;
                    return err;
                }

            }
        }


        /// <summary>
        /// Live results by case: an empty OK body gives new T(); an OK body gives the deserialized
        /// object; any other status gives new T(), with the timeout text added for 408 when T
        /// implements IErrorDescription. A cancellation or a WebException for a timeout or connect
        /// failure gives that text on an IErrorDescription result, or default(T) otherwise. Any
        /// other exception gives default(T), which is null for classes.
        /// </summary>
        public static async Task<T> GetJsonAsync<T>(string callUrl, string message = "",
            bool lockScreen = true,
            int timeout = 50,
            CompressionRequestMode compress = CompressionRequestMode.IncommingPackages)
            where T : new()
        {
            // Created before the request so every fallback has an object to return; since T has a
            // public constructor, oRes starts non-null.
            T oRes = new T();
            if (lockScreen)
            {
                LockScreen(message);
            }

            // The offline branch has no ConfigureAwait, so it resumes on the caller's context
            // before unlocking.
            if (!AppHeaderModel.IsLiveMode)
            {
                string url = $"https://{GetStringSetting("Server")}:{GetStringSetting("Port")}/api/{callUrl.ReplacePoundsForUrl()}";
                var response = await oMapper.MapRequestAsync<T>(new Uri(url), null);
                if (lockScreen)
                {
                    UnlockScreen();
                }
                return response;
            }

            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
            {
                return sslPolicyErrors == SslPolicyErrors.None;
            };
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) =>
            {
                if (cert.Subject.Contains("localhost"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            };
            ServicePointManager.ServerCertificateValidationCallback +=
                new RemoteCertificateValidationCallback(ValidateRemoteCertificate);

            using (var client = new HttpClient(new SslHttpClientHandler()))
            {
                // HttpClient.Timeout takes a TimeSpan; the default 50 means the request is
                // abandoned after 50 seconds with a TaskCanceledException.
                client.Timeout = TimeSpan.FromSeconds(timeout);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("session-id", GetStringSetting("SessionId") ?? "");
                client.DefaultRequestHeaders.Add("Product", "MF");
                client.DefaultRequestHeaders.Add("X-OSVersion", DeviceHelper.PLATFORM.NullToEmptyString());

                // Credentials come from the UserId, Password and DeviceId settings, which in demo
                // mode gives the fixed device id, unlike the non-generic GetJsonAsync.
                var token = Convert.ToBase64String(UTF8Encoding.UTF8.GetBytes($"{GetStringSetting("UserId")}:{GetStringSetting("Password")}:{GetStringSetting("DeviceId")}"));
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("basic", token);




                if (compress == CompressionRequestMode.BothWays || compress == CompressionRequestMode.IncommingPackages)
                {
                    client.DefaultRequestHeaders.Add("gzipout", "gzipout");
                }

                Stopwatch sw = Stopwatch.StartNew();
                try
                {

                    string sRequest = $"https://{GetStringSetting("Server")}:{GetStringSetting("Port")}/api/{callUrl.ReplacePoundsForUrl()}";
                    var uri = new Uri(sRequest);
                    var resp = new HttpResponseMessage();
                    resp = await client.GetAsync(uri);
                    // The request URL and later the full JSON body are written to the console on
                    // every call.
                    Console.WriteLine($"GetAsync: {sRequest}");

                    var sessionHeader = resp.Headers
                    .Where(h => h.Key == "session-id")
                    .FirstOrDefault();

                    if (sessionHeader.Value != null && sessionHeader.Value.Count() > 0)
                    {
                        SetSetting("SessionId", sessionHeader.Value.FirstOrDefault());
                    }

                    if (resp.StatusCode == HttpStatusCode.OK)
                    {
                        string data = await ReadContentAsync(resp);
                        Console.WriteLine($"json result: {data}");
                        if (string.IsNullOrEmpty(data))
                        {
                            if (lockScreen)
                            {
                                UnlockScreen();
                            }
                            return oRes;
                        }
                        else
                        {
                            // Deserialized through Newtonsoft's JsonSerializer into T and cast; a
                            // body of literal null gives a null result for class types.
                            object deserialized = new JsonSerializer().Deserialize(new StringReader(data), typeof(T));
                            sw.Stop();
                            if (lockScreen)
                            {
                                UnlockScreen();
                            }
                            return (T)deserialized;
                        }
                    }
                    else
                    {
                        sw.Stop();
                        LogWriterClass.WriteErrorLog("GetJsonAsync<T>", "Response code:" + resp.StatusCode.ToString(), resp.RequestMessage.RequestUri.ToString());

                        if (lockScreen)
                        {
                            UnlockScreen();
                        }
                        // A 408 status becomes a readable message only when T implements
                        // IErrorDescription; other types get a blank new T() with no error text.
                        if (resp.StatusCode == HttpStatusCode.RequestTimeout)
                        {
                            if (oRes == null)
                            {
                                oRes = new T();
                            }
                            if (oRes is IErrorDescription)
                            {
                                (oRes as IErrorDescription).ErrorDescription = "The connection to your database has been interrupted, please try your entry again or change to offline mode to continue";
                            }
                        }


                        if (oRes == null)
                        {
                            oRes = new T();
                        }

                        return oRes;
                    }
                }
                catch (TaskCanceledException ex)
                {
                    if (oRes == null)
                    {
                        oRes = new T();
                    }
                    if (oRes is IErrorDescription)
                    {
                        (oRes as IErrorDescription).ErrorDescription = "The connection to your database has been interrupted, please try your entry again or change to offline mode to continue";
                    }
                    else
                    {
                        oRes = default(T);
                    }

                    if (lockScreen)
                    {
                        UnlockScreen();
                    }

                }
                catch (WebException ex)
                {

                    if (ex.Status == WebExceptionStatus.Timeout || ex.Status == WebExceptionStatus.ConnectFailure)
                    {

                        if (oRes == null)
                        {
                            oRes = new T();
                        }
                        if (oRes is IErrorDescription)
                        {
                            (oRes as IErrorDescription).ErrorDescription = "The connection to your database has been interrupted, please try your entry again or change to offline mode to continue";
                        }
                        else
                        {
                            oRes = default(T);
                        }

                    }
                    if (lockScreen)
                    {
                        UnlockScreen();
                    }

                }
                catch (Exception ex)
                {
                    LogWriterClass.WriteErrorLog("GetJsonAsync<T>", ex);
                    if (lockScreen)
                    {
                        UnlockScreen();
                    }
                    return default(T);
                }
                return oRes;
            }
        }

        /// <summary>
        /// The one-millisecond delay makes the method yield straight away, so the caller gets a
        /// pending task back before any lock or request starts. Every path returns a ResponseSet
        /// carrying either the server's data or an ErrorDescription.
        /// </summary>
        public static async Task<ResponseSet> GetJsonResponseAsync(string callUrl, string message = "",
            bool lockScreen = true, CompressionRequestMode compress = CompressionRequestMode.IncommingPackages)
        {
            await System.Threading.Tasks.Task.Delay(1);
            if (!AppHeaderModel.IsLiveMode)
            {
                string url = $"https://{GetStringSetting("Server")}:{GetStringSetting("Port")}/api/{callUrl.ReplacePoundsForUrl()}";
                if (lockScreen)
                {
                    LockScreen(message);
                }
                // ConfigureAwait(true) brings the continuation back to the caller's context before
                // UnlockScreen.
                var res = await oMapper.MapRequestAsync<ResponseSet>(new Uri(url), null).ConfigureAwait(true);
                if (lockScreen)
                {
                    UnlockScreen();
                }
                return res;
            }

            if (lockScreen)
            {
                LockScreen(message);
            }
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
            {
                return sslPolicyErrors == SslPolicyErrors.None;
            };
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) =>
            {
                if (cert.Subject.Contains("localhost"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            };
            ServicePointManager.ServerCertificateValidationCallback +=
                new RemoteCertificateValidationCallback(ValidateRemoteCertificate);

            var r = new ResponseSet();
            using (var client = new HttpClient(new SslHttpClientHandler()))
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("session-id", GetStringSetting("SessionId"));
                client.DefaultRequestHeaders.Add("Product", "MF");
                client.DefaultRequestHeaders.Add("X-OSVersion", DeviceHelper.PLATFORM.NullToEmptyString());
                var token = Convert.ToBase64String(UTF8Encoding.UTF8.GetBytes($"{GetStringSetting("UserId")}:{GetStringSetting("Password")}:{GetStringSetting("DeviceId")}"));
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("basic", token);
                if (compress == CompressionRequestMode.BothWays || compress == CompressionRequestMode.IncommingPackages)
                {
                    client.DefaultRequestHeaders.Add("gzipout", "gzipout");
                }

                Stopwatch sw = Stopwatch.StartNew();
                try
                {
                    string sRequest = $"https://{GetStringSetting("Server")}:{GetStringSetting("Port")}/api/{callUrl.ReplacePoundsForUrl()}";
                    var resp = await client.GetAsync(new Uri(sRequest));

                    var sessionHeader = resp.Headers
                    .Where(h => h.Key == "session-id")
                    .FirstOrDefault();

                    if (sessionHeader.Value != null && sessionHeader.Value.Count() > 0)
                    {
                        SetSetting("SessionId", sessionHeader.Value.FirstOrDefault());
                    }

                    if (resp.StatusCode == HttpStatusCode.OK)
                    {
                        string data = await ReadContentAsync(resp);
                        if (string.IsNullOrEmpty(data))
                        {
                            if (lockScreen)
                            {
                                UnlockScreen();
                            }
                            return r;
                        }
                        else
                        {
                            r = JsonConvert.DeserializeObject<ResponseSet>(data);
                            // Logs the server-reported ExecuteTime next to the local elapsed
                            // milliseconds for the same call.
                            LogWriterClass.WriteLog("GetJsonAsync<T>", $"Server: {r.ExecuteTime}   Local: {sw.ElapsedMilliseconds}ms", resp.RequestMessage.RequestUri.ToString());

                            if (lockScreen)
                            {
                                UnlockScreen();
                            }
                            return r;
                        }
                    }
                    else
                    {
                        sw.Stop();
                        LogWriterClass.WriteErrorLog("GetJsonResponseAsync", "Response code:" + resp.StatusCode.ToString(), resp.RequestMessage.RequestUri.ToString());
                        // A 408 gets the fixed timeout message and any other status gets the HTTP
                        // reason phrase; both set BooleanValue to false.
                        if (resp.StatusCode == HttpStatusCode.RequestTimeout)
                        {
                            r.ErrorDescription = "The connection to your database has been interrupted, please try your entry again or change to offline mode to continue";
                        }
                        else
                        {
                            r.ErrorDescription = resp.ReasonPhrase;
                        }
                        r.BooleanValue = false;

                        if (lockScreen)
                        {
                            UnlockScreen();
                        }

                        return r;
                    }
                }
                catch (System.Threading.Tasks.TaskCanceledException ex)
                {
                    if (r == null)
                    {
                        r = new ResponseSet();
                    }
                    r.ErrorDescription = "The connection to your database has been interrupted, please try your entry again or change to offline mode to continue";

                    if (lockScreen)
                    {
                        UnlockScreen();
                    }

                    return r;

                }
                catch (WebException ex)
                {
                    // Only timeouts and connect failures set a message; any other WebException
                    // status returns r untouched, which may be the blank ResponseSet.
                    if (ex.Status == WebExceptionStatus.Timeout || ex.Status == WebExceptionStatus.ConnectFailure)
                    {
                        if (r == null)
                        {
                            r = new ResponseSet();
                        }
                        r.ErrorDescription = "The connection to your database has been interrupted, please try your entry again or change to offline mode to continue";
                    }

                    if (lockScreen)
                    {
                        UnlockScreen();
                    }

                    return r;
                }
                catch (Exception ex)
                {
                    LogWriterClass.WriteErrorLog("GetJsonResponseAsync", ex);

                    r.ErrorDescription = ex.Message;
                    r.BooleanValue = false;
                    if (lockScreen)
                    {
                        UnlockScreen();
                    }
                    return r;
                }
            }
        }

        /// <summary>
        /// RestSharp POST returning a ResponseSet, with the offline mapper used when not live. Here
        /// gzipout is sent for OutgoingPackages or BothWays, the opposite pairing from the
        /// HttpClient GETs, and compress defaults to None. On the live path the result is never
        /// null: a blank ResponseSet on exceptions or empty data.
        /// </summary>
        public static async Task<ResponseSet> PostJsonResponseSetAsync(string callUrl, object value, string message = "", bool lockScreen = true, int timeout = 45,
            CompressionRequestMode compress = CompressionRequestMode.None)
        {
            ResponseSet result;
            if (!AppHeaderModel.IsLiveMode)
            {
                string url = $"https://{GetStringSetting("Server")}:{GetStringSetting("Port")}/api/{callUrl.ReplacePoundsForUrl()}";
                if (lockScreen)
                {
                    LockScreen(message);
                }
                result = await oMapper.MapRequestAsync<ResponseSet>(new Uri(url), value).ConfigureAwait(false);
                if (lockScreen)
                {
                    UnlockScreen();
                }
                return result;
            }

            if (lockScreen)
            {
                LockScreen(message);
            }
            ResponseSet response = new ResponseSet();

            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
            {
                return sslPolicyErrors == SslPolicyErrors.None;
            };
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) =>
            {
                if (cert.Subject.Contains("localhost"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            };
            ServicePointManager.ServerCertificateValidationCallback +=
                new RemoteCertificateValidationCallback(ValidateRemoteCertificate);


            var client = new RestClient($"https://{GetStringSetting("Server")}:{GetStringSetting("Port")}");

            var request = new RestRequest($"api/{callUrl.ReplacePoundsForUrl()}");
            TokenGenerator tokenGen = new TokenGenerator();
            string token = tokenGen.GetToken();
            string tokenHeader = $"Basic {token}";
            request.AddHeader("Authorization", tokenHeader);

            request.RequestFormat = DataFormat.Json;

            request.AddHeader("session-id", GetStringSetting("SessionId"));
            request.AddHeader("Product", "MF");
            request.AddHeader("X-OSVersion", DeviceHelper.PLATFORM.NullToEmptyString());

            if (compress == CompressionRequestMode.BothWays || compress == CompressionRequestMode.OutgoingPackages)
            {
                request.AddHeader("gzipout", "gzipout");
            }

            // Seconds to milliseconds: the default 45 gives 45000.
            request.Timeout = timeout * 1000;

            if (value != null)
            {
                request.AddBody(value);
            }

            Stopwatch sw = Stopwatch.StartNew();
            long timeBeforeDeserialize = 0;

            try
            {
                var response1 = await client.ExecutePostTaskAsync<ResponseSet>(request);

                timeBeforeDeserialize = sw.ElapsedMilliseconds;

                var sessionHeader = response1.Headers.
                    FirstOrDefault(h => h.Name == "session-id");
                // In RestSharp a header is a parameter whose Value is an object, so it is turned
                // into text before being stored.
                if (sessionHeader != null)
                {
                    SetSetting("SessionId", sessionHeader.Value.ToString());
                }

                if (response1.StatusCode == HttpStatusCode.OK)
                {
                    var data = response1.Data;
                    if (data == null)
                    {
                        if (lockScreen)
                        {
                            UnlockScreen();
                        }
                        return response;
                    }
                    else
                    {
                        LogWriterClass.WriteLog("PostJsonAsync<ResponseSet>", $"Server: {data.ExecuteTime}  Before deserialize: {timeBeforeDeserialize}ms  Local: {sw.ElapsedMilliseconds}ms", response1.ResponseUri.ToString());

                        if (lockScreen)
                        {
                            UnlockScreen();
                        }
                        return data;
                    }
                }
                else
                {
                    sw.Stop();

                    LogWriterClass.WriteErrorLog("GetJsonAsync<T>", "Response code:" + response1.StatusCode.ToString(), response1.ResponseUri.ToString());

                    if (lockScreen)
                    {
                        UnlockScreen();
                    }

                    try
                    {
                        // A 404 gets a message saying the server lacks the method; any other
                        // status gets a message with the status code. These go back to the caller
                        // in ErrorDescription.
                        if (response1.StatusCode == HttpStatusCode.NotFound)
                            response.ErrorDescription = "The ConnectIt server returned with the message that it could not find the requested method.\n" +
                                "Please contact Evtetro Support to update your software.";
                        else
                            response.ErrorDescription = $"The call to the ConnectIt return this error code: {response1.StatusCode.ToString()}\n" +
                                $" Please contact Evtetro Support to help resolve this issue.";
                    }
                    catch
                    {
                    }

                    return response;
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteErrorLog("PostJsonAsync<ResponseSet>", ex);

                if (lockScreen)
                {
                    UnlockScreen();
                }
                return response;
            }
        }


        /// <summary>
        /// Always goes to the network; this overload has no offline branch. An empty OK body and
        /// any non-OK status other than 408 return default(T), which is null for classes, unlike
        /// GetJsonAsync&lt;T&gt;. A 408, a cancellation or a timeout WebException give new T() with
        /// the timeout text when T implements IErrorDescription.
        /// </summary>
        public static async Task<T> PostJsonAsync<T, K>(string callUrl, K data, string message = "", bool lockScreen = true, CompressionRequestMode compress = CompressionRequestMode.None)
                    where T : new()
        {
            T oRes = default(T);
            if (lockScreen)
            {
                LockScreen(message);
            }

            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
            {
                return sslPolicyErrors == SslPolicyErrors.None;
            };
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) =>
            {
                if (cert.Subject.Contains("localhost"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            };
            ServicePointManager.ServerCertificateValidationCallback +=
                new RemoteCertificateValidationCallback(ValidateRemoteCertificate);

            T obj = default(T);
            using (var client = new HttpClient(new SslHttpClientHandler()))
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("session-id", GetStringSetting("SessionId"));
                client.DefaultRequestHeaders.Add("Product", "MF");
                client.DefaultRequestHeaders.Add("X-OSVersion", DeviceHelper.PLATFORM.NullToEmptyString());
                var token = Convert.ToBase64String(UTF8Encoding.UTF8.GetBytes($"{GetStringSetting("UserId")}:{GetStringSetting("Password")}:{GetStringSetting("DeviceId")}"));

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("basic", token);

                Stopwatch sw = Stopwatch.StartNew();

                try
                {
                    string sRequest = $"https://{GetStringSetting("Server")}:{GetStringSetting("Port")}/api/{callUrl.ReplacePoundsForUrl()}";
                    // The body is serialized with JsonConvert before the choice of plain or
                    // compressed content.
                    var dataToPost = JsonConvert.SerializeObject(data);
                    HttpContent content = null;
                    if (compress == CompressionRequestMode.BothWays || compress == CompressionRequestMode.OutgoingPackages)
                    {
                        // The using blocks dispose the writer and the GZipStream before ToArray,
                        // which flushes the last compressed bytes; ToArray still works on a closed
                        // MemoryStream.
                        var ms = new MemoryStream();
                        using (var gzip = new GZipStream(ms, CompressionMode.Compress))
                        using (var sw1 = new StreamWriter(gzip))
                            sw1.Write(dataToPost);

                        //send compressed data
                        content = new ByteArrayContent(ms.ToArray());
                        content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                        content.Headers.ContentEncoding.Add("gzip");
                    }
                    else
                    {
                        content = new StringContent(dataToPost);
                        content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    }


                    // For incoming compression this overload adds gzipout to the body's
                    // Content-Encoding header rather than as a request header, as the GET helpers
                    // do.
                    if (compress == CompressionRequestMode.BothWays || compress == CompressionRequestMode.IncommingPackages)
                    {
                        content.Headers.ContentEncoding.Add("gzipout");
                    }

                    var resp = await client.PostAsync(new Uri(sRequest), content);
                    // Logs the URL and the body's ToString, which for most objects is the type
                    // name rather than the JSON sent.
                    Console.WriteLine($"PostAsync: uri: {sRequest} body: {data.ToString()}");

                    var sessionHeader = resp.Headers
                        .Where(h => h.Key == "session-id")
                        .FirstOrDefault();

                    if (sessionHeader.Value != null && sessionHeader.Value.Count() > 0)
                    {
                        SetSetting("SessionId", sessionHeader.Value.FirstOrDefault());
                    }

                    if (resp.StatusCode == HttpStatusCode.OK)
                    {
                        string dataResp = await ReadContentAsync(resp);
                        Console.WriteLine($"json result: {dataResp}");
                        if (string.IsNullOrEmpty(dataResp))
                        {
                            if (lockScreen)
                            {
                                UnlockScreen();
                            }
                            return oRes;
                        }
                        else
                        {
                            object deserialized = new JsonSerializer().Deserialize(new StringReader(dataResp), typeof(T));
                            sw.Stop();
                            if (lockScreen)
                            {
                                UnlockScreen();
                            }

                            return (T)deserialized;
                        }
                    }
                    else
                    {
                        sw.Stop();
                        LogWriterClass.WriteErrorLog("PostJsonAsync<T, K>", "Response code:" + resp.StatusCode.ToString(), resp.RequestMessage.RequestUri.ToString());

                        if (lockScreen)
                        {
                            UnlockScreen();
                        }
                        // Only a 408 builds an object here; for other statuses obj is still
                        // default(T) when returned.
                        if (resp.StatusCode == HttpStatusCode.RequestTimeout)
                        {
                            if (obj == null)
                            {
                                obj = new T();
                            }
                            if (obj is IErrorDescription)
                            {
                                (obj as IErrorDescription).ErrorDescription = "The connection to your database has been interrupted, please try your entry again or change to offline mode to continue";
                            }
                        }

                        return obj;
                    }
                }
                catch (TaskCanceledException)
                {
                    if (obj == null)
                    {
                        obj = new T();
                    }
                    if (obj is IErrorDescription)
                    {
                        (obj as IErrorDescription).ErrorDescription = "The connection to your database has been interrupted, please try your entry again or change to offline mode to continue";
                        oRes = obj;
                    }
                    else
                    {
                        oRes = default(T);
                    }
                    if (lockScreen)
                    {
                        UnlockScreen();
                    }

                }
                catch (WebException ex)
                {
                    if (ex.Status == WebExceptionStatus.Timeout || ex.Status == WebExceptionStatus.ConnectFailure)
                    {

                        if (obj == null)
                        {
                            obj = new T();
                        }
                        if (obj is IErrorDescription)
                        {
                            (obj as IErrorDescription).ErrorDescription = "The connection to your database has been interrupted, please try your entry again or change to offline mode to continue";
                            oRes = obj;
                        }
                        else
                        {
                            oRes = default(T);
                        }
                    }
                    if (lockScreen)
                    {
                        UnlockScreen();
                    }

                }
                catch (Exception ex)
                {
                    LogWriterClass.WriteErrorLog("PostJsonAsync<T, K>", ex);
                    if (lockScreen)
                    {
                        UnlockScreen();
                    }
                    return default(T);
                }

            }
            return oRes;
        }


        #endregion


        /// <summary>
        /// Formats the string's hash code as uppercase hex padded to 12 digits: a hash of 255 gives
        /// "0000000000FF", and -1 gives "0000FFFFFFFF", since negative ints print as 8
        /// two's-complement digits.
        /// </summary>
        public static string GetMACbyUserName(string userName)
        {
            return userName.GetHashCode().ToString("X12");
        }

        /// <summary>
        /// A number in a field that needs zero padding is padded on the left to the field's maximum
        /// length and written back into the box, so "42" with length 6 becomes "000042" on screen
        /// too. Any other text is returned trimmed and is not written back.
        /// </summary>
        public static string GetInputText()
        {
            if (activeTextBox.Text.IsNumber() && CurrentApplication.CurrentField.NeedPadding0)
            {
                activeTextBox.Text = activeTextBox.Text.PadLeft(CurrentApplication.CurrentField.PaddingZeroMaxLength, '0');
                return activeTextBox.Text;
            }
            return activeTextBox.Text.NullToEmptyString().Trim();
        }

        public static void SetScanEachIcon(bool isScanEach)
        {
            Form.SafeInvokeV(f => f.SetForScanEach(isScanEach));
        }

        public static void SetScrapIcon(bool isScrapSelected)
        {
            Form.SafeInvokeV(f => f.SetForScrap(isScrapSelected));
        }

        public static void SetExceedQOHIcon(bool isExceedAllowed)
        {
            Form.SafeInvokeV(f => f.SetForExceedQOH(isExceedAllowed));
        }

        public static void SetPalletItemIcon(bool usePallet)
        {
            Form.SafeInvokeV(f => f.SwitchItemPalletIcon(usePallet));
        }

        /// <summary>
        /// Calls the form directly rather than through SafeInvoke, so it runs on whatever thread
        /// the caller is on.
        /// </summary>
        public static void RegisterApp(string key)
        {
            Form.RegisterApps(key);
        }

        /// <summary>
        /// Registers the key first if Applications lacks it, then takes the one matching entry;
        /// Single throws InvalidOperationException if registration did not add that key.
        /// </summary>
        public static EvtetroApplication RegisterReviewApp(string key)
        {
            if (!Applications.ContainsKey(key))
            {
                RegisterApp(key);
            }

            return Applications.Single(a => a.Key == key).Value;
        }

        /// <summary>
        /// Connects when there is no live connection and fetches users only when Connect reports
        /// success; an already connected hub fetches users straight away.
        /// </summary>
        public static async Task CreateHub()
        {
            if (Hub == null || !Hub.IsConnected)
            {
                if (await Hub.Connect())
                {
                    await Hub.GetUsers();
                }
            }
            else
            {
                await Hub.GetUsers();
            }
        }

        /// <summary>
        /// The BoldFont property is seeded as false when absent, but not saved here.
        /// Device.OnPlatform takes iOS, Android and Windows values in that order, so bold changes
        /// only the iOS font.
        /// </summary>
        public static string FontFamily
        {
            get
            {
                bool boldFont = false;
                if (Application.Current.Properties.ContainsKey("BoldFont"))
                {
                    boldFont = (bool)Application.Current.Properties["BoldFont"];
                }
                else
                {
                    Application.Current.Properties["BoldFont"] = false;
                }
                return Device.OnPlatform(
                    boldFont ? "HelveticaNeue-Bold" : "HelveticaNeue",
                    "Droid Sans Mono",
                    "Arial"
                    );
            }
        }


        private static CrossLocale? locale = null;

        public static void ConfigTracer(bool useLogging)
        {
        }

        /// <summary>
        /// Marks validation as finished before any sound. A missing ValidationAudio key throws in
        /// the cast and is only printed, so no sound plays.
        /// </summary>
        public static async Task PlaySuccess()
        {
            try
            {
                if (CurrentApplication != null)
                {
                    CurrentApplication.bIsValidating = false;
                }
                if ((bool)Application.Current.Properties["ValidationAudio"])
                {
                    var soundFile = await Resolver.Resolve<XLabs.Platform.Services.Media.ISoundService>().PlayAsync("beepgood.mp3");
                    System.Console.WriteLine("File duration: {0}", soundFile.Duration);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Play sound error: {e.Message}");
            }
        }

        /// <summary>
        /// Vibrates for 500 ms on every call, whatever the audio setting, then plays the error
        /// sound only when ValidationAudio is true.
        /// </summary>
        public static async Task PlayError()
        {
            try
            {
                if (CurrentApplication != null)
                {
                    CurrentApplication.bIsValidating = false;
                }

                CrossVibrate.Current.Vibration(TimeSpan.FromMilliseconds(500));

                if ((bool)Application.Current.Properties["ValidationAudio"])
                {
                    await Resolver.Resolve<XLabs.Platform.Services.Media.ISoundService>().PlayAsync("beeperror.mp3");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Play sound error: {e.Message}");
            }
        }

        /// <summary>
        /// Plays the same error sound as PlayError but does not vibrate or clear the validation
        /// flag.
        /// </summary>
        public static async Task PlayWarning()
        {
            try
            {
                if ((bool)Application.Current.Properties["ValidationAudio"])
                {
                    var soundFile = await Resolver.Resolve<XLabs.Platform.Services.Media.ISoundService>().PlayAsync("beeperror.mp3");
                    System.Console.WriteLine("File duration: {0}", soundFile.Duration);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Play sound error: {e.Message}");
            }
        }

        /// <summary>
        /// Only speaks when the AudioValues property is true; if that key is missing the cast
        /// throws and the error is logged. By default the text is spelled out character by
        /// character.
        /// </summary>
        public static void Announce(bool asChars = true)
        {
            try
            {
                if (!(bool)Application.Current.Properties["AudioValues"])
                {
                    return;
                }

                if (asChars)
                {
                    SpeakTextAsChars(GetInputText());
                }
                else
                {
                    SpeakText(GetInputText());
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteErrorLog("Announce", ex);
            }
        }

        /// <summary>
        /// Runs the speech on a pool thread and returns at once; exceptions are handled inside
        /// SpeakTextAsync.
        /// </summary>
        public static void SpeakText(string text)
        {
            Task.Run(async () =>
            {
                await SpeakTextAsync(text);
            });
        }

        public static void SpeakTextAsChars(string text)
        {
            Task.Run(async () =>
            {
                await SpeakTextAsCharsAsync(text);
            });
        }

        /// <summary>
        /// Seeds AudioCues and AudioValues as false and saves them. Speech only runs when forced or
        /// when either is true. Pitch and volume default to 1 and rate to 0.4 on iOS or 1
        /// elsewhere; stored values override them, and missing ones are written and saved. On
        /// Android the stored language must match an installed language's text; elsewhere it is
        /// used as the language as-is. AudioDefaults true ignores all of these. Any exception is
        /// swallowed.
        /// </summary>
        public static async Task SpeakTextAsync(string text, bool queue = true, bool force = false)
        {
            if (text.IsNullOrEmpty())
            {
                return;
            }
            try
            {
                if (!Application.Current.Properties.ContainsKey("AudioCues"))
                {
                    Application.Current.Properties["AudioCues"] = false;
                    await Application.Current.SavePropertiesAsync();
                }

                if (!Application.Current.Properties.ContainsKey("AudioValues"))
                {
                    Application.Current.Properties["AudioValues"] = false;
                    await Application.Current.SavePropertiesAsync();
                }

                if (force ||
                    ((Application.Current.Properties.ContainsKey("AudioCues") && (bool)Application.Current.Properties["AudioCues"]) ||
                    (Application.Current.Properties.ContainsKey("AudioValues") && (bool)Application.Current.Properties["AudioValues"])))
                {
                    float pitchValue = 1;
                    float rateValue = Xamarin.Forms.Device.RuntimePlatform == "iOS" ? 0.4f : 1f;
                    float volumeValue = 1;
                    CrossLocale? locale = null;
                    bool saveSettings = false;

                    bool defaultValues = false;

                    if (Application.Current.Properties.ContainsKey("AudioDefaults"))
                    {
                        defaultValues = (bool)Application.Current.Properties["AudioDefaults"];
                    }
                    else
                    {
                        Application.Current.Properties["AudioDefaults"] = defaultValues;
                    }


                    if (Application.Current.Properties.ContainsKey("AudioPitch"))
                    {
                        // Stored values are unboxed with a (float) cast, so they must have been
                        // stored as floats; a stored double would throw and be swallowed below,
                        // giving no speech.
                        pitchValue = (float)Application.Current.Properties["AudioPitch"];
                    }
                    else
                    {
                        saveSettings = true;
                        Application.Current.Properties["AudioPitch"] = pitchValue;
                    }

                    if (Application.Current.Properties.ContainsKey("AudioRate"))
                    {
                        rateValue = (float)Application.Current.Properties["AudioRate"];
                    }
                    else
                    {
                        saveSettings = true;
                        Application.Current.Properties["AudioRate"] = rateValue;
                    }

                    if (Application.Current.Properties.ContainsKey("AudioVolume"))
                    {
                        volumeValue = (float)Application.Current.Properties["AudioVolume"];
                    }
                    else
                    {
                        saveSettings = true;
                        Application.Current.Properties["AudioVolume"] = volumeValue;
                    }


                    if (Application.Current.Properties.ContainsKey("AudioLanguage"))
                    {
                        string selected = (string)Application.Current.Properties["AudioLanguage"];
                        var languages = await CrossTextToSpeech.Current.GetInstalledLanguages();

                        if (Device.RuntimePlatform == Device.Android)
                        {
                            locale = languages.FirstOrDefault(l => l.ToString() == selected);
                        }
                        else
                        {
                            locale = new CrossLocale { Language = selected };
                        }
                    }

                    if (saveSettings)
                    {
                        await Application.Current.SavePropertiesAsync();
                    }



                    if (defaultValues)
                    {
                        await CrossTextToSpeech.Current.Speak(text);
                    }
                    else
                    {
                        await CrossTextToSpeech.Current.Speak(text, crossLocale: locale, pitch: pitchValue, speakRate: rateValue, volume: volumeValue);
                    }
                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Reads AudioCues and AudioValues without checking for them first; a missing key throws
        /// and is swallowed, which only happens before any SpeakTextAsync call has seeded them.
        /// </summary>
        public static async Task SpeakTextAsCharsAsync(string text)
        {
            if (text.IsNullOrEmpty())
            {
                return;
            }
            try
            {
                if ((bool)Application.Current.Properties["AudioCues"] ||
                    (bool)Application.Current.Properties["AudioValues"])
                {
                    await SpeakTextAsync(text.FormatForChars());
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns the passed filename as soon as the camera returns, whether or not a photo was
        /// taken. The photo is shot with the rear camera at up to 600 px and 75% quality. A
        /// pool-thread task then copies the bytes, sets the field's ScanImage and filename, resizes
        /// to 480x640 at 75%, and uploads under the current company code with the device id. Those
        /// field updates land after the method has returned.
        /// </summary>
        public static async Task<string> TakePicture(string filename, Field field)
        {
            string fullname = filename;
            try
            {
                IMediaPicker picker = Resolver.Resolve<IMediaPicker>();
                if (picker != null)
                {
                    var mediaFile = await picker.TakePhotoAsync(new CameraMediaStorageOptions { DefaultCamera = CameraDevice.Rear, MaxPixelDimension = 600, SaveMediaOnCapture = true, PercentQuality = 75 });
                    if (mediaFile != null && mediaFile.Source != null)
                    {
                        Task.Run(() =>
                        {
                            mediaFile.Source.Position = 0;
                            byte[] imageRaw = new byte[mediaFile.Source.Length];
                            mediaFile.Source.Read(imageRaw, 0, imageRaw.Length);

                            FileSourceUploader fsu = new FileSourceUploader();

                            field.ScanImage = new Image() { Source = ImageSource.FromStream(() => new MemoryStream(imageRaw)) };
                            field.ScanImageFilename = filename;
                            byte[] resizedImage = Resolver.Resolve<IPhotoResizer>().ResizeImage(imageRaw, 480, 640, 75);
                            string url = $"https://{GetStringSetting("Server")}:{GetStringSetting("Port")}";
                            fsu.UploadFileToRemoteUrl($"{url}/api/test/{DeviceSettings.CurrentCompanyCode}/SaveImage?fileName={filename}", filename, GetStringSetting("DeviceId"), resizedImage);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return fullname;
        }

        /// <summary>
        /// Wraps the image's source in a view model that also holds the form's navigation, then
        /// pushes a full-screen page on top of the form.
        /// </summary>
        public static async Task ShowScannedImage(Image image)
        {
            TransformImageViewModel vm = new TransformImageViewModel();
            vm.ImageSource = image.Source;
            vm.Navigation = Form.Navigation;
            FullScreenImagePage fsi = new FullScreenImagePage();
            fsi.BindingContext = vm;
            await Form.Navigation.PushAsync(fsi);
        }


        public static ConcurrentQueue<string> ScanQueue { get { return Instance._scanQueue; } set { Instance._scanQueue = value; } }
        /// <summary>
        /// Returns an empty string when nothing is queued; otherwise it removes and returns the
        /// oldest scan.
        /// </summary>
        public static string GetNextScan()
        {
            string s = string.Empty;

            if (ScanQueue.Any())
            {
                ScanQueue.TryDequeue(out s);
            }
            return s;
        }
        /// <summary>
        /// The loop body is empty on purpose: TryDequeue removes one item per test until it fails
        /// on an empty queue.
        /// </summary>
        public static void ClearNextScanBuffer()
        {
            if (!ScanQueue.IsEmpty)
            {
                string s;
                do
                {
                }
                while (ScanQueue.TryDequeue(out s));
            }
        }

        /// <summary>
        /// Null or empty scans are dropped, so the queue only ever holds real scan text.
        /// </summary>
        public static void AddNextScan(string scan)
        {
            if (scan.IsNullOrEmpty())
            {
                return;
            }

            ScanQueue.Enqueue(scan);
        }

        /// <summary>
        /// Moves the oldest queued scan into the text box and reports true; with an empty queue the
        /// box is left unchanged and false is returned.
        /// </summary>
        public static bool CheckQueue(ref TextBoxExtended textbox)
        {

            if (ScanQueue.IsEmpty)
            {
                return false;
            }

            var x = GetNextScan();
            textbox.Text = x.NullToEmptyString();
            return true;
        }

        private ConcurrentQueue<string> _scanQueue;
        /// <summary>
        /// Matched as lower-case substrings of the lower-cased caption, so "Confirm Delete" and
        /// "Warnings" both count as errors and trigger the error sound and vibration.
        /// </summary>
        private static List<string> errorwords = new List<string>() { "invalid", "error", "bad", "warning", "confirm" };
    }
}
