/*
 * Hosts the Xamarin.Forms application in a single Android activity and feeds barcode data from
 * several kinds of scanner into whichever text box is active. OnCreate initialises the UI plugins,
 * the IoC container and the Forms app, then starts vendor-specific readers chosen by the device
 * model string. OnStart connects the Cognex MX reader, OnResume/OnPause register broadcast
 * receivers and claim or release hardware, and OnStop stops the background services and closes
 * readers. Every scan path, whether a reader callback, a broadcast or a new intent, ends in
 * SetTextIntoActiveTextbox. Scanner presence is shared through DesktopClient.ScannerAttached,
 * which also decides whether the soft keyboard is shown.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Content.PM;

using Android.Graphics;

using Plugin.DeviceInfo;
using Com.Cognex.Mobile.Barcode.Sdk;

using Java.Lang;
using Java.Nio;
using Java.Util;
using Java.Util.Concurrent.Atomic;
using JavaException = Java.Lang.Exception;
using JavaObject = Java.Lang.Object;

using Xamarin.Forms;

using XLabs;
using XLabs.Ioc;
using Xamarin.Forms.Platform.Android;
using Acr.Notifications;
using Acr.UserDialogs;
using MR.Gestures;
using Evtetro.WMS.Data;
using Evtetro.WMS.Data.Droid;
using Evtetro.WMS.Desktop.Properties;
using Evtetro.WMS.Native;
using Evtetro.WMS.Native.Messages;
using Java.Lang.Reflect;
using Evtetro.WMS.Sync.Messages;
using Evtetro.WMS.Sync.Services;
using ScannerHardware;
using Evtetro.WMS.Sync.Data;
using Com.Cognex.Dataman.Sdk;
using Com.Cipherlab.Barcode;
using ImageCircle.Forms.Plugin.Droid;
using Plugin.CurrentActivity;
using Android.Graphics.Drawables;

using Com.Honeywell.Aidc;
using Android.Util;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// Declaring orientation and screen-size changes means rotation calls OnConfigurationChanged
    /// instead of recreating the activity, so readers and receivers survive it. SingleTop means an
    /// intent aimed at the running top instance arrives through OnNewIntent rather than starting a
    /// second copy.
    /// </summary>
    [Activity(Label = "Sage Shop Floor", Icon = "@mipmap/icon", Theme = "@style/Theme.Evtetro", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.AdjustResize, LaunchMode = LaunchMode.SingleTop)]
    public class MainActivity : FormsApplicationActivity,
        Com.Honeywell.Aidc.BarcodeReader.IBarcodeListener,
        ReaderDevice.IReaderDeviceListener,
        ReaderDevice.IOnConnectionCompletedListener
    {
        /// <summary>
        /// Receives scan broadcasts; built in OnCreate, registered in OnResume and unregistered in
        /// OnPause, with myReceiverRegistered guarding against a double register or unregister.
        /// </summary>
        MotorolaScannerReceiver myReceiver;
        bool myReceiverRegistered = false;

        // datamx receiver
        MotorolaAvailableReceiver motorolaAvailableReceiver;

        // cipherlab broascast
        CipherLabDataReceiver myCipherDataReceiver;
        /// <summary>
        /// Set once the enumerated-scanner-list receiver is registered; nothing here clears it, so
        /// that receiver is registered at most once per instance and is not unregistered in
        /// OnPause.
        /// </summary>
        private bool motorolaReceiverRegistered;

        /// <summary>
        /// Set to this instance during OnCreate and never cleared here.
        /// </summary>
        public static Android.App.Activity InvokeActivity = null;

        /// <summary>
        /// Backs PrimaryActivity; assigned at the very end of OnCreate and cleared in OnDestroy
        /// only if it still points at this instance, so a newer instance is not wiped out by an
        /// older one being destroyed.
        /// </summary>
        static MainActivity _current = null;
        public static MainActivity PrimaryActivity
        {
            get
            {
                return _current;
            }
        }

        /// <summary>
        /// Device model string read in OnCreate; the substring checks on it choose which scanner
        /// SDKs are started and whether a lost external reader really counts as no scanner.
        /// </summary>
        public string ModelName;
        public bool Is_TC55 { get; set; }
        /// <summary>
        /// Created in OnCreate and also used by ReaderDisconnected and the battery loop to report
        /// battery info.
        /// </summary>
        public static App MainApp;
        static bool _initialized = false;
        bool isListeningForUsb = false;
        /// <summary>
        /// Both Honeywell members stay null until AidcCallback.OnCreated runs asynchronously after
        /// AidcManager.Create, which is why every lifecycle method null-checks the reader.
        /// </summary>
        protected Com.Honeywell.Aidc.BarcodeReader _honeywellBarcodeReader { set; get; }
        protected Com.Honeywell.Aidc.AidcManager _honeywellAidcManager { set; get; }

        private SimpleContainer resolverContainer = new SimpleContainer();
        /// <summary>
        /// Controls the battery-report loop; ReaderConnected replaces it before starting a new loop
        /// and ReaderDisconnected cancels it.
        /// </summary>
        CancellationTokenSource _cancelationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Static, so the CipherLab receiver class can reach it; set in OnCreate before that
        /// receiver is registered.
        /// </summary>
        private static ReaderManager cipherReaderModule;
        /// <summary>
        /// Ignores the requested resid and always applies Theme_Normal.
        /// </summary>
        protected override void OnApplyThemeResource(Android.Content.Res.Resources.Theme theme, int resid, bool first)
        {
            base.OnApplyThemeResource(theme, Resource.Style.Theme_Normal, first);
        }

        /// <summary>
        /// Becomes true on the first Connected state from the MX reader and is not reset here;
        /// before that, connection errors and disconnects from that reader are ignored.
        /// </summary>
        bool mx1000Exists = false;

        protected override void OnCreate(Bundle bundle)
        {
            Console.WriteLine("OnCreate before");
            base.OnCreate(bundle);
            Console.WriteLine("OnCreate");

            //** ADD THIS LINE IF USE Acr.UserDialogs.**
            Xamarin.Forms.Forms.Init(this, bundle);

            //MR.Gestures
            MR.Gestures.Android.Settings.LicenseKey = "YOUR-MRGESTURES-LICENSE-KEY";

            // The dialogs library gets the current activity from a delegate, so it is evaluated
            // when a dialog is shown rather than now.
            UserDialogs.Init(() => Xamarin.Forms.Forms.Context as Android.App.Activity);

            // For ImageCircle.Forms.Plugin
            ImageCircleRenderer.Init();

            //for permission x
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, bundle);

            // Runs before the App is created and loaded, so the registrations already exist when
            // the Forms app starts.
            SetupIoc();

            MainApp = new App();

            LoadApplication(MainApp);

            // Keeps the soft keyboard hidden while a scanner is connected and shows it again when
            // one disconnects.
            DesktopClient.OnScannerConnected += (sender, e) => { Window.SetSoftInputMode(SoftInput.AdjustResize | SoftInput.StateAlwaysHidden); };
            DesktopClient.OnScannerDisconnected += (sender, e) => { Window.SetSoftInputMode(SoftInput.AdjustResize | SoftInput.StateVisible); };


            //Motorola MC40
            myReceiver = new MotorolaScannerReceiver(ScannerActivity.Home);

            InvokeActivity = this;

            // Datalogic Chivalric
            ModelName = CrossDevice.Device.Model;

            // Case-insensitive substring match on the model; a match starts the Honeywell AIDC
            // manager, whose callback later builds and claims the reader.
            if (ModelName.ToUpper().Contains("D75E") || ModelName.ToUpper().Contains("CT"))
            {
                // Initialize the HSM barcode reader.
                AidcManager.Create(this, new AidcCallback(this));
                DesktopClient.ScannerAttached = true;
            }

            // A CipherLab model starts the ReaderManager and listens for its service-connected
            // broadcast, where the reader output and beep settings are applied.
            if (ModelName.ToLower().Contains("cipherlab rs"))
            {
                cipherReaderModule = ReaderManager.InitInstance(this);
                myCipherDataReceiver = new CipherLabDataReceiver();

                IntentFilter filter = new IntentFilter();
                filter.AddAction("com.cipherlab.barcodebaseapi.SERVICE_CONNECTED");
                RegisterReceiver(myCipherDataReceiver, filter);
                DesktopClient.ScannerAttached = true;
            }
            // Uses reflection to set the framework's private permanent-menu-key flag to false so
            // the device is treated as having no hardware menu key; if the field is not there the
            // exception is swallowed and startup continues.
            try
            {
                ViewConfiguration config = ViewConfiguration.Get(this);
                Java.Lang.Reflect.Field menuKeyField = config.Class.GetDeclaredField("sHasPermanentMenuKey");
                if (menuKeyField != null)
                {
                    menuKeyField.Accessible = true;
                    menuKeyField.SetBoolean(config, false);
                }
            }
            catch (System.Exception ex)
            {
            }

            System.Diagnostics.Trace.AutoFlush = true;
            // Posted to the main thread, so the scanner enumeration broadcast and the message
            // subscriptions happen after OnCreate returns.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                //Print List of the scanners
                Intent intent = new Intent();
                intent.SetAction("com.motorolasolutions.emdk.datawedge.api.ACTION_ENUMERATESCANNERS");
                this.SendBroadcast(intent);
                WireUpSyncTasks();
            });

            _initialized = true;

            _current = this;
        }

        protected override void OnStart()
        {
            base.OnStart();
            // InitCognex runs on every start, which is always before OnResume, so ReaderDevice is
            // already set when OnResume checks it.
            InitCognex();
        }

        protected override void OnResume()
        {
            base.OnResume();
            System.Console.WriteLine("OnResume");

            string model = Plugin.DeviceInfo.CrossDevice.Device.Model.ToLower();

            // Same model test as in OnCreate, lowercased; these devices always count as having a
            // scanner.
            if (model.Contains("d75e") || model.Contains("ct"))
            {
                DesktopClient.ScannerAttached = true;
            }


            if (!myReceiverRegistered)
            {
                // One receiver handles every scan broadcast action listed here; the default
                // category is added because intents sent with that category only match filters
                // that include it.
                IntentFilter filter = new IntentFilter();

                //Default for motorola MC40
                filter.AddAction("com.evtetro.SCAN");
                filter.AddAction("com.barcode.sendBroadcast");

                // for datalogic chivalric
                filter.AddAction("com.honeywell.scantointent.intent.action.SCAN_ACTION");

                // dal76
                filter.AddAction("com.cipherlab.barcodebaseapi.SOFTTRIGGER_DATA");
                filter.AddAction("com.cipherlab.barcodebaseapi.PASS_DATA_2_APP");

                filter.AddCategory(Intent.CategoryDefault);

                RegisterReceiver(myReceiver, filter);
                myReceiverRegistered = true;
            }

            // Asks for the scanner list again; any reply reaching MotorolaAvailableReceiver marks
            // a scanner as attached.
            if (!motorolaReceiverRegistered)
            {
                if (motorolaAvailableReceiver == null)
                    motorolaAvailableReceiver = new MotorolaAvailableReceiver();

                this.RegisterReceiver(motorolaAvailableReceiver, new IntentFilter("com.motorolasolutions.emdk.datawedge.api.ACTION_ENUMERATEDSCANNERLIST"));

                motorolaReceiverRegistered = true;

                Intent intent = new Intent();
                intent.SetAction("com.motorolasolutions.emdk.datawedge.api.ACTION_ENUMERATESCANNERS");
                this.SendBroadcast(intent);
            }

            // OnPause disconnects the MX reader, so a reader left disconnected is reconnected on
            // return; the toast only appears once it has connected at least once.
            if (ScannerHardware.ScannerHardware.ReaderDevice != null && ScannerHardware.ScannerHardware.ReaderDevice.ConnectionState == Com.Cognex.Dataman.Sdk.ConnectionState.Disconnected)
            {
                if (mx1000Exists)
                    AddLog("trying to reconnect on resume");

                ScannerHardware.ScannerHardware.ReaderDevice.Connect(this);
            }

            // Claim pairs with Release in OnPause; failures are swallowed so a reader in an
            // unexpected state does not stop the resume.
            if (_honeywellBarcodeReader != null)
            {
                try
                {
                    _honeywellBarcodeReader.Claim();
                }
                catch (System.Exception)
                {
                }
            }

            // StateAlwaysHidden while a scanner is attached, StateAlwaysVisible otherwise, so
            // users without a scanner get the keyboard straight away.
            if (DesktopClient.ScannerAttached)
            {
                this.Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            }
            else
            {
                this.Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
            }
        }

        protected override void OnPause()
        {
            if (myReceiverRegistered)
            {
                this.UnregisterReceiver(myReceiver);
                myReceiverRegistered = false;
            }

            // Disconnect only when connected; OnResume reconnects it.
            if (ScannerHardware.ScannerHardware.ReaderDevice != null && ScannerHardware.ScannerHardware.ReaderDevice.ConnectionState == Com.Cognex.Dataman.Sdk.ConnectionState.Connected)
                ScannerHardware.ScannerHardware.ReaderDevice.Disconnect();

            if (_honeywellBarcodeReader != null)
            {
                try
                {
                    _honeywellBarcodeReader.Release();
                }
                catch (System.Exception)
                {
                }
            }
            base.OnPause();
        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // Replaces the activity's Intent so that OnPostResume reads the extras of this newest
            // intent, not the one the activity was started with.
            Intent = intent;

            // An intent with this decode action carries scan text in its extra and goes to the
            // active text box; the task is not awaited. Every new intent's action is then shown as
            // a toast.
            if ("com.evtetro.receiver.DECODE_HOME".Equals(intent.Action))
            {
                string data = intent.GetStringExtra("com.evtetro.receiver.EXTRA_PARAMETER");
                SetTextIntoActiveTextbox(data);
            }

            UserDialogs.Instance.Toast(intent.Action);
        }

        public override bool OnMenuOpened(int featureId, IMenu menu)
        {
            //** I can't find a place to sitting an action when a menu is showing.
            // when a menu is showing make the menu icons visible.
            if (featureId == (int)WindowFeatures.ActionBar && menu != null)
            {
                // Calls the Java menu's setOptionalIconsVisible(true) through JNI so item icons
                // are drawn; if the method cannot be found the exception is logged and the menu
                // still opens.
                try
                {
                    IntPtr intPtr = Android.Runtime.JNIEnv.GetMethodID(Android.Runtime.JNIEnv.GetObjectClass(menu.Handle), "setOptionalIconsVisible", "(Z)V");
                    Android.Runtime.JNIEnv.CallVoidMethod(menu.Handle, intPtr, new Android.Runtime.JValue(true));
                }
                catch (System.Exception exception)
                {
                    System.Console.WriteLine("MainActivity - Something went wrong calling setOptionalIconsVisible(Z) - exception: {0}", exception.Message);
                }

            }

            return base.OnMenuOpened(featureId, menu);
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            //** XF don't have a way to pass the action when the menu is showing.
            try
            {
                // Same JNI call as in OnMenuOpened, done on every menu preparation rather than
                // only for the action bar.
                IntPtr intPtr = Android.Runtime.JNIEnv.GetMethodID(Android.Runtime.JNIEnv.GetObjectClass(menu.Handle), "setOptionalIconsVisible", "(Z)V");
                Android.Runtime.JNIEnv.CallVoidMethod(menu.Handle, intPtr, new Android.Runtime.JValue(true));
            }
            catch (System.Exception exception)
            {
                System.Console.WriteLine("MainActivity - Something went wrong calling setOptionalIconsVisible(Z) - exception: {0}", exception.Message);

            }

            return base.OnPrepareOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            bool retValue = true;

            // This item id closes the current application and reports the item as not handled;
            // every other item goes to the base class.
            if (item.ItemId == 16908332)
            {
                DesktopClient.CloseCurrentApplication();
                retValue = false;
            }
            else
            {
                retValue = base.OnOptionsItemSelected(item);
            }

            return retValue;
        }

        protected override void OnStop()
        {
            // Each service stop has its own try so a failure stopping one does not skip the
            // others.
            try
            {
                Intent intent = new Intent(this, typeof(DroidReloadTaskService));
                StopService(intent);
            }
            catch
            {

            }

            try
            {
                Intent intent = new Intent(this, typeof(DroidSyncTaskService));
                StopService(intent);
            }
            catch
            {

            }
            try
            {
                Intent intent = new Intent(this, typeof(DroidDownloadTaskService));
                StopService(intent);
            }
            catch
            {

            }

            if (ScannerHardware.ScannerHardware.ReaderDevice != null)
            {
                // Resetting isListeningForUsb lets the next OnStart call
                // StartAvailabilityListening again.
                try
                {
                    ScannerHardware.ScannerHardware.ReaderDevice.StopAvailabilityListening();
                    isListeningForUsb = false;
                }
                catch (System.Exception)
                {
                }
            }

            if (_honeywellBarcodeReader != null)
            {
                // Honeywell reader and manager are closed on every stop; the fields keep their
                // references afterwards.
                _honeywellBarcodeReader.Close();
            }

            if (_honeywellAidcManager != null)
            {
                _honeywellAidcManager.Close();
            }

            base.OnStop();
        }

        protected override void OnPostResume()
        {
            base.OnPostResume();
            // A "MessageID" extra opens that conversation through MessagingCenter on the main
            // thread; the extra is then removed so the same intent does not reopen it on a later
            // resume.
            if (Intent.Extras != null)
            {
                var openConversation = Intent.Extras.GetString("MessageID");
                if (!string.IsNullOrEmpty(openConversation))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send<OpenConversationMessage>(new OpenConversationMessage(openConversation), "OpenConversationMessage");
                    });
                }
                Intent.RemoveExtra("MessageID");
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }

        protected override void OnDestroy()
        {
            // Only clears the static pointer if no newer instance has taken it over.
            if (_current == this)
            {
                _current = null;
            }


            if (_honeywellBarcodeReader != null)
            {
                _honeywellBarcodeReader.RemoveBarcodeListener(this);
            }

            if (cipherReaderModule != null)
            {
                // The CipherLab module is static, so releasing it here affects the whole process.
                cipherReaderModule.Release();
            }

            base.OnDestroy();
        }

        void InitCognex()
        {
            // Gets a fresh MX device every time and replaces the shared
            // ScannerHardware.ReaderDevice.
            ScannerHardware.ScannerHardware.ReaderDevice = ReaderDevice.GetMXDevice(this);

            if (!isListeningForUsb)
            {
                // isListeningForUsb makes StartAvailabilityListening run at most once per start of
                // the activity.
                ScannerHardware.ScannerHardware.ReaderDevice.StartAvailabilityListening();
                isListeningForUsb = true;
            }

            //This class MainActivity gets status callback.
            ScannerHardware.ScannerHardware.ReaderDevice.SetReaderDeviceListener(this);
            // Image and image graphics are enabled so read results carry the Image and
            // ImageGraphics used in OnReadResultReceived.
            ScannerHardware.ScannerHardware.ReaderDevice.EnableImage(true);
            ScannerHardware.ScannerHardware.ReaderDevice.EnableImageGraphics(true);

            // The outcome is reported to OnConnectionCompleted and state changes to
            // OnConnectionStateChanged.
            ScannerHardware.ScannerHardware.ReaderDevice.Connect(this);
        }

        #region ReaderDevice.IReaderDeviceListener, ReaderDevice.IOnConnectionCompletedListener
        public void OnConnectionCompleted(ReaderDevice reader, Java.Lang.Throwable error)
        {
            // Errors are acted on only once the MX reader has connected before; an error on a
            // device that never connected one is ignored.
            if (error != null && mx1000Exists)
            {
                ReaderDisconnected();
                System.Console.WriteLine(error.Message.ToString());
            }
        }

        public void OnAvailabilityChanged(ReaderDevice reader)
        {
            // Reader plugged in or woken: connect. Any other availability: disconnect and run the
            // disconnected handling.
            if (reader.GetAvailability() == ReaderDevice.Availability.Available)
            {
                ScannerHardware.ScannerHardware.ReaderDevice.Connect(this);
            }
            else
            {
                ScannerHardware.ScannerHardware.ReaderDevice.Disconnect();
                ReaderDisconnected();
            }
        }

        public void OnConnectionStateChanged(ReaderDevice reader)
        {
            if (reader.ConnectionState == ConnectionState.Connected)
            {
                mx1000Exists = true;
                ReaderConnected();
            }
            else if (mx1000Exists && reader.ConnectionState == ConnectionState.Disconnected)
            {
                ReaderDisconnected();
            }
        }

        /// <summary>
        /// async void callback: only the first result is used, and only a good read. It vibrates
        /// 100 ms, then sends text alone when images are off. With images on, the SVG overlay is
        /// drawn onto the image when graphics exist, otherwise the raw image is used, and a missing
        /// image falls back to text alone.
        /// </summary>
        public async void OnReadResultReceived(ReaderDevice reader, ReadResults results)
        {
            if (results != null)
            {
                DesktopClient.ScannerAttached = true;
                if (results.Count > 0)
                {
                    ReadResult result = results.GetResultAt(0);
                    if (result.IsGoodRead)
                    {
                        // generate vibration on good read
                        var v = (Vibrator)GetSystemService(Context.VibratorService);
                        v.Vibrate(100);

                        if (!ScannerHardware.ScannerHardware.IncludeBarcodeImage)
                        {
                            await SetTextIntoActiveTextbox(result.ReadString);
                            return;
                        }
                        else
                        {
                            Bitmap image = null;
                            if (result.Image != null)
                            {
                                if (!result.ImageGraphics.IsNullOrEmpty())
                                {
                                    image = ScannerHardware.ScannerHardware.RenderSvg(result.ImageGraphics, result.Image);
                                }
                                else
                                {
                                    image = result.Image;
                                }
                            }

                            if (image == null)
                            {
                                await SetTextIntoActiveTextbox(result.ReadString);
                                return;
                            }
                            else
                            {
                                await SetTextIntoActiveTextbox(result.ReadString, image);
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks the DataMan reader as the active scanner and raises the "connected" state change.
        /// The toast uses whatever name is already stored, or "the device" if none, because the GET
        /// DEVICE.TYPE reply is stored by the listener only later. A new token source is created
        /// before the battery loop starts because ReaderDisconnected cancels the previous one.
        /// </summary>
        private void ReaderConnected()
        {
            DesktopClient.ScannerAttached = true;
            ScannerHardware.ScannerHardware.ScannerType = ScannerHardware.ScannerType.DataMan;
            ScannerHardware.ScannerHardware.ScannerStateChanged(new ScannerHardware.BarcodeMessageEventArgs("connected"));

            DeviceTypeListener deviceTypeListener = new DeviceTypeListener();
            deviceTypeListener.SetResponseAction((obj) => ScannerHardware.ScannerHardware.ScannerName = obj);
            AddLog($"Connected to {(ScannerHardware.ScannerHardware.ScannerName ?? "the device")}");
            ScannerHardware.ScannerHardware.ReaderDevice.DataManSystem.SendCommand("GET DEVICE.TYPE", deviceTypeListener);

            _cancelationTokenSource = new CancellationTokenSource();
            StartBatteryReporter();

            // 1: QR size,    0: auto fit size
            ScannerHardware.ScannerHardware.ReaderDevice.DataManSystem.SendCommand($"SET IMAGE.SIZE 0");

            // 1: Color,     0: Grayscale
            ScannerHardware.ScannerHardware.ReaderDevice.DataManSystem.SendCommand($"SET IMAGE.FORMAT 0");
        }

        private void ReaderDisconnected()
        {
            // On models with a built-in scanner (these model matches or a "TC" prefix) losing the
            // external reader still leaves a scanner, so ScannerAttached stays true and nothing
            // else happens.
            if (ModelName.ToUpper().Contains("D75E") || ModelName.ToUpper().Contains("CT") || ModelName.StartsWith("TC", StringComparison.InvariantCultureIgnoreCase))
            {
                DesktopClient.ScannerAttached = true;
                return;
            }

            if (ModelName.ToLower().Contains("cipherlab rs"))
            {
                DesktopClient.ScannerAttached = true;
                return;
            }

            if (!mx1000Exists)
                return;

            DesktopClient.ScannerAttached = false;

            ScannerHardware.ScannerHardware.ScannerStateChanged(new ScannerHardware.BarcodeMessageEventArgs("disconnected"));

            // Setting ScannerType to None, with ScannerAttached false, puts the app back on
            // keyboard input.
            ScannerHardware.ScannerHardware.ScannerType = ScannerHardware.ScannerType.None;//This is the key to let softkeyboard show

            if (mx1000Exists)
                AddLog("Disconnected from the device.\nSqueeze the trigger to wake it up.");

            // Stops the battery loop started in ReaderConnected.
            if (_cancelationTokenSource != null)
            {
                _cancelationTokenSource.Cancel();
            }

            // Reports empty battery info twice, matching the false/true pair of battery listeners
            // used in StartBatteryReporter.
            MainApp.BatteryInfoHandler(this, new ScannerHardware.ScannerBatteryInfo(0, 0, false, string.Empty));
            MainApp.BatteryInfoHandler(this, new ScannerHardware.ScannerBatteryInfo(0, 0, false, string.Empty, true));
        }
        #endregion

        /// <summary>
        /// Common entry for every scanner. Scans are dropped while a message box is showing or when
        /// the current field is read-only. During validation they are queued with AddNextScan.
        /// Otherwise, if the active text box exists and the app is not busy, the text, and an image
        /// if given, go into the box and its DoAction runs; any non-empty scan is then also
        /// broadcast as a ScannerMessage, even if no box took it.
        /// </summary>
        internal async Task SetTextIntoActiveTextbox(string data, Bitmap image = null)
        {
            if (DesktopClient.IsShowingMessageBox)
            {
                return;
            }
            if (DesktopClient.CurrentApplication != null && DesktopClient.CurrentApplication.CurrentField != null && DesktopClient.CurrentApplication.CurrentField.ReadOnly)
            {
                return;
            }

            if ((DesktopClient.CurrentApplication != null && DesktopClient.CurrentApplication.bIsValidating) || (DesktopClient.CurrentApplication != null && DesktopClient.CurrentApplication.CurrentField != null && DesktopClient.CurrentApplication.CurrentField.ReadOnly))
            { //Note: ReadOnly steps:   Select Reference - Copy from list   and getting text from step to step
                DesktopClient.AddNextScan(data);
            }
            else
            {
                //Could be copy from list, then need to fire this, base64 image, and data
                if (DesktopClient.CurrentApplication != null
                    && DesktopClient.activeTextBox != null
                    && !DesktopClient.CurrentApplication.IsBusy)
                {
                    // The bitmap is compressed to JPEG at quality 75 and copied to a byte array
                    // after rewinding the stream, so the image source below can build a fresh
                    // stream every time it is asked.
                    byte[] imageRaw = null;
                    if (image != null)
                    {
                        using (MemoryStream fileStream = new MemoryStream())
                        {
                            await image.CompressAsync(Bitmap.CompressFormat.Jpeg, 75, fileStream);

                            fileStream.Position = 0;
                            //byte array to send
                            imageRaw = new byte[fileStream.Length];
                            fileStream.Read(imageRaw, 0, imageRaw.Length);
                        }
                    }

                    // Removes a single trailing newline only: "ABC\n" becomes "ABC", while
                    // "ABC\n\n" becomes "ABC\n".
                    if (data.EndsWith("\n"))
                    {
                        data = data.Remove(data.Length - 1);
                    }

                    DesktopClient.activeTextBox.Text = data;

                    // On the main thread the image is attached, the text is set again, focus is
                    // dropped and the box's DoAction command runs with a null parameter; an
                    // Unfocus failure is ignored so the action still runs.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (imageRaw != null)
                        {
                            DesktopClient.activeTextBox.ScanImage = new Xamarin.Forms.Image { Source = ImageSource.FromStream(() => new System.IO.MemoryStream(imageRaw)) };
                        }
                        DesktopClient.activeTextBox.Text = data;

                        try
                        {
                            DesktopClient.activeTextBox.Unfocus();
                        }
                        catch
                        {

                        }

                        if (DesktopClient.activeTextBox.DoAction != null)
                        {
                            DesktopClient.activeTextBox.DoAction.Execute(null);

                            System.Console.WriteLine("CurrentField: {0}", DesktopClient.CurrentApplication?.CurrentField?.Name);
                        }

                    });
                }

                if (!data.IsNullOrEmpty())
                {
                    MessagingCenter.Send(new ScannerMessage(data), "ScannerMessage");
                }
            }
        }

        void SetupIoc()
        {
            // The global resolver is set only when none is set yet; the registrations below always
            // go into this instance's container.
            if (!Resolver.IsSet)
            {
                Resolver.SetResolver(resolverContainer.GetResolver());
            }

            resolverContainer.Register<IUserDialogs>(UserDialogs.Instance);
            resolverContainer.Register<INotifications>(Notifications.Instance);

            // RegisterSingle entries resolve to one shared instance, while the two Register calls
            // above hand over instances that already exist.
            resolverContainer.RegisterSingle<ICurrentService, CurrentService>();
            resolverContainer.RegisterSingle<IFileServiceShared, FileServiceShared>();
            resolverContainer.RegisterSingle<IDeviceService, DeviceService>();

            resolverContainer.RegisterSingle<ISQLite, SQLite_Droid>();
            resolverContainer.RegisterSingle<ISQLiteAsync, SQLiteAsync_Droid>();

            resolverContainer.RegisterSingle<IDataService, WmsDatabase>();
            resolverContainer.RegisterSingle<IDataAsyncService, WmsAsyncDatabase>();

            resolverContainer.RegisterSingle<ISignalRService, SignalRService>(); //Connect to SignalR
            resolverContainer.RegisterSingle<IBackgroundSyncTask, BackgroundSyncTask>(); //Heartbeat 
            resolverContainer.RegisterSingle<IOffline100Mapper, Offline100Mapper>();

            // Sound service
            resolverContainer.Register<XLabs.Platform.Services.Media.ISoundService, XLabs.Platform.Services.Media.SoundService>();

            // Media Services
            resolverContainer.Register<XLabs.Platform.Services.Media.IMediaPicker, XLabs.Platform.Services.Media.MediaPicker>();

            resolverContainer.Register<IPhotoResizer, PhotoResizer>();
            resolverContainer.Register<IActionSheet, ActionSheet>();
        }

        #region Kick off background tasks for sync app with 100 software
        /// <summary>
        /// Subscribes to three requests that start background services; OnStop stops all three. The
        /// sync and reload handlers save SyncFileIsReload (false for sync, true for reload) before
        /// starting their service.
        /// </summary>
        void WireUpSyncTasks()
        {
            MessagingCenter.Subscribe<StartForgroundSyncMessage>(this, "StartForgroundSyncMessage", (message) =>
            {
                var dataService = Resolver.Resolve<IDataService>();
                dataService.DefaultSetting.SyncFileIsReload = false;
                dataService.SaveDefaultSetting();

                Intent intent = new Intent(this, typeof(DroidSyncTaskService));
                this.StartService(intent);

            });

            MessagingCenter.Subscribe<DownloadMessage>(this, "DownloadMessage", (message) =>
            {
                Intent intent = new Intent(this, typeof(DroidDownloadTaskService));
                // The message's Url goes to the download service under the "filename" key.
                intent.PutExtra("filename", message.Url);
                this.StartService(intent);

            });



            MessagingCenter.Subscribe<StartForgroundReloadMessage>(this, "StartForgroundReloadMessage", (message) =>
            {
                var dataService = Resolver.Resolve<IDataService>();
                dataService.DefaultSetting.SyncFileIsReload = true;
                dataService.SaveDefaultSetting();

                Intent intent = new Intent(this, typeof(DroidReloadTaskService));
                // The reload type goes to the service as an int under the "type" key.
                intent.PutExtra("type", (int)message.ReloadType);
                this.StartService(intent);

            });
        }
        #endregion

        public void AddLog(string text)
        {
            UserDialogs.Instance.Toast(text, TimeSpan.FromSeconds(3));
        }

        /// <summary>
        /// Runs on a thread-pool thread until the token is cancelled. Each pass reads the phone's
        /// battery from the sticky battery intent (RegisterReceiver with a null receiver only
        /// returns it), sends the percentage to the DataMan reader and asks for BATTERY.INFO 0 and
        /// 1 with a 100 ms timeout, each answered through its own listener. Any exception reports
        /// empty battery info for both.
        /// </summary>
        void StartBatteryReporter()
        {
            Task.Run(() =>
            {
                while (!_cancelationTokenSource.Token.IsCancellationRequested)
                {
                    try
                    {
                        DeviceBatteryListener deviceBatteryListener = new DeviceBatteryListener(this, false);
                        DeviceBatteryListener secondBatteryListener = new DeviceBatteryListener(this, true);
                        IntentFilter ifilter = new IntentFilter(Intent.ActionBatteryChanged);
                        Intent batteryStatus = this.RegisterReceiver(null, ifilter);
                        int level = batteryStatus.GetIntExtra("level", -1);
                        int scale = batteryStatus.GetIntExtra("scale", -1);
                        // Example: level 45 and scale 50 give 45 / 50.0 = 0.9, times 100, which is
                        // 90.
                        var batteryPct = (int)((level / (float)scale) * 100);
                        ScannerHardware.ScannerHardware.ReaderDevice.DataManSystem.SendCommand($"SET MOBILE-DEVICE.BATTERY-STATE {batteryPct}");
                        byte[] emptyData = new byte[0];
                        ScannerHardware.ScannerHardware.ReaderDevice.DataManSystem.SendCommand($"GET BATTERY.INFO 0", emptyData, 100, true, deviceBatteryListener);
                        ScannerHardware.ScannerHardware.ReaderDevice.DataManSystem.SendCommand($"GET BATTERY.INFO 1", emptyData, 100, true, secondBatteryListener);
                        // Waits up to 30 seconds but wakes as soon as the token is cancelled, so a
                        // disconnect ends the loop without waiting out the full interval.
                        _cancelationTokenSource.Token.WaitHandle.WaitOne(30000);
                    }
                    catch (System.Exception ex)
                    {
                        MainApp.BatteryInfoHandler(this, new ScannerHardware.ScannerBatteryInfo(0, 0, false, string.Empty));
                        MainApp.BatteryInfoHandler(this, new ScannerHardware.ScannerBatteryInfo(0, 0, false, string.Empty, true));
                    }
                }
            });
        }

        #region Honeywell Handler
        public void OnFailureEvent(BarcodeFailureEvent e)
        {
            // Honeywell callbacks are not on the UI thread, so the toast is posted there.
            RunOnUiThread(() =>
            {
                Toast.MakeText(this, "Error capturing barcode data", ToastLength.Short).Show();
            });
        }

        public void OnReadEvent(BarcodeReadEvent e)
        {
            // Logs the data only; scan input is handled in OnBarcodeEvent.
            System.Console.WriteLine("Honeywell barcode: {0}", e.BarcodeData);
        }

        public void OnTriggerEvent(TriggerStateChangeEvent e)
        {
        }

        /// <summary>
        /// Empty data is ignored. On the UI thread it captures an image from the reader and passes
        /// the text, with each 0x1D character replaced by '~', to SetTextIntoActiveTextbox without
        /// awaiting it.
        /// </summary>
        public void OnBarcodeEvent(BarcodeReadEvent e)
        {
            if (e.BarcodeData.IsNullOrEmpty())
            {
                return;
            }

            System.Console.WriteLine("Honeywell barcodeevent: {0}", e.BarcodeData);

            RunOnUiThread(() =>
            {
                var image = _honeywellBarcodeReader.CaptureImage();
                SetTextIntoActiveTextbox(e.BarcodeData.Replace((char)(0x1D), '~'), image);
            });
        }
        #endregion
        #region "Motorola"
        /// <summary>
        /// Any reply with the enumerated-scanner-list action marks a scanner as attached; the list
        /// inside the intent is not read.
        /// </summary>
        private class MotorolaAvailableReceiver : BroadcastReceiver
        {
            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.Action.Equals("com.motorolasolutions.emdk.datawedge.api.ACTION_ENUMERATEDSCANNERLIST"))
                {
                    DesktopClient.ScannerAttached = true;
                }
            }
        }

        #endregion

        #region "Honeywell"
        /// <summary>
        /// Receives the AIDC manager once AidcManager.Create finishes. It stores the manager,
        /// creates the reader, adds the activity as barcode listener, sets automatic trigger
        /// control and the decode properties, then claims the reader. If setting properties fails a
        /// toast is shown, but the reader is still claimed.
        /// </summary>
        public class AidcCallback : JavaObject, AidcManager.ICreatedCallback
        {
            private MainActivity _activity;

            public AidcCallback(MainActivity main)
            {
                _activity = main;
            }

            public void OnCreated(AidcManager manager)
            {
                _activity._honeywellAidcManager = manager;

                _activity._honeywellBarcodeReader = _activity._honeywellAidcManager.CreateBarcodeReader();

                if (_activity._honeywellBarcodeReader != null)
                {
                    _activity._honeywellBarcodeReader.AddBarcodeListener(_activity);
                    try
                    {
                        _activity._honeywellBarcodeReader.SetProperty("TRIG_CONTROL_MODE", "autoControl");//pressAndRelease
                        IDictionary<string, JavaObject> properties = new Dictionary<string, JavaObject>();
                        properties.Add("DEC_WINDOW_MODE", true);
                        properties.Add("NTF_BAD_READ_ENABLED", true);
                        properties.Add("DEC_UPCA_CHECK_DIGIT_TRANSMIT", true);
                        properties.Add("DEC_UPCE_CHECK_DIGIT_TRANSMIT", true);
                        _activity._honeywellBarcodeReader.SetProperties(properties);
                    }
                    catch (System.Exception e)
                    {
                        Toast.MakeText(_activity, "Failed to apply properties", ToastLength.Short).Show();
                    }
                    _activity._honeywellBarcodeReader.Claim();
                }
            }
        }

        #endregion

        /// <summary>
        /// When the CipherLab service reports it is connected, the current output settings are
        /// read, keyboard emulation and the automatic Enter are turned off, and they are written
        /// back. Reading first keeps the other settings as they were. The notification settings are
        /// updated the same way with the default beep. Scan data then arrives through the CipherLab
        /// data actions registered on myReceiver in OnResume.
        /// </summary>
        private class CipherLabDataReceiver : BroadcastReceiver
        {
            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.Action == "com.cipherlab.barcodebaseapi.SERVICE_CONNECTED")
                {
                    Com.Cipherlab.Barcode.Decoderparams.ReaderOutputConfiguration Get_ReaderOutputInfo = new Com.Cipherlab.Barcode.Decoderparams.ReaderOutputConfiguration();
                    cipherReaderModule.Get_ReaderOutputConfiguration(Get_ReaderOutputInfo);
                    Get_ReaderOutputInfo.EnableKeyboardEmulation = Com.Cipherlab.Barcode.Decoder.KeyboardEmulationType.None;
                    Get_ReaderOutputInfo.AutoEnterWay = Com.Cipherlab.Barcode.Decoder.OutputEnterWay.Disable;
                    cipherReaderModule.Set_ReaderOutputConfiguration(Get_ReaderOutputInfo);

                    Com.Cipherlab.Barcode.Decoderparams.NotificationParams notificationParams = new Com.Cipherlab.Barcode.Decoderparams.NotificationParams();
                    cipherReaderModule.Get_NotificationParams(notificationParams);
                    notificationParams.ReaderBeep = Com.Cipherlab.Barcode.Decoder.BeepType.Default;
                    cipherReaderModule.Set_NotificationParams(notificationParams);

                    DesktopClient.ScannerAttached = true;
                }
            }
        }

    }
}
