/*
 * Starts the main page and then reacts to connection and mode changes. InitAppTask loads or
 * creates the saved settings, copies them into the shared DesktopClient and DeviceSettings state,
 * makes Launcher the current app, builds the page grid and subscribes the handlers. Server ping
 * reports pass through SetServerStatus, which maps a status string onto the header's connection
 * status. Setup fetches report back through OnSetupCompleted. Switching between live and offline
 * mode goes through ApplicationModeChanged, which can push collected lines to the server or run a
 * final sync first. lastStatus keeps the latest status message so that a cancelled switch to
 * offline can restore it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Acr.UserDialogs;

using Evtetro.Common;
using Evtetro.WMS.Desktop.Services;
using Evtetro.WMS.Sync.Services;

using XLabs.Ioc;

using Xamarin.Forms;

namespace Evtetro.WMS.Desktop
{
    public partial class MainForm : ContentPage, ISynchronizeInvoke
    {
        /// <summary>
        /// Settings must be loaded before any value is copied out of them, and Launcher must be
        /// registered before it is made current. On first run there is no settings file, so the
        /// settings get an empty server and port "50000" and are saved; the next start then takes
        /// the else branch.
        /// </summary>
        private async Task InitAppTask()
        {
            if (!File.Exists(GlobalProgramSettings.Settings.FullFileName))
            {
                GlobalProgramSettings.Settings = ClsSettings.Load();
                // An empty server also makes the setup fetch at the end of this method be skipped.
                GlobalProgramSettings.Settings.Default.Server = "";
                GlobalProgramSettings.Settings.Default.Port = "50000";
                GlobalProgramSettings.Settings.Save();
            }
            else
            {
                GlobalProgramSettings.Settings = ClsSettings.Load();
            }
            _readString = "Main Menu";

            DesktopClient.SpeakTextAsync("Welcom to the Evtetro Manufacturing 100 application", true);
            _batch = new FieldAction("IsLiveMode",
                Properties.Resources.Batchmode_Off, null);
            _batch.doAction += ToggleBatchMode;

            DesktopClient.Settings["DeviceId"] = DeviceIdNoName; 
            Console.WriteLine("DeviceId: {0}", DeviceIdNoName);

            DesktopClient.Settings["Server"] = GlobalProgramSettings.Settings.Default.Server;
            DesktopClient.Settings["Port"] = GlobalProgramSettings.Settings.Default.Port;
            DesktopClient.AppHeaderModel.DemoMode = DesktopClient.DemoMode = GlobalProgramSettings.Settings.Default.DemoMode;

            DeviceSettings.DeviceId = DeviceIdNoName;
            DeviceSettings.DefaultSetup.WebAddress = GlobalProgramSettings.Settings.Default.Server;
            DeviceSettings.DefaultSetup.Port = GlobalProgramSettings.Settings.Default.Port;
            DesktopClient.UseWhiteTheme = GlobalProgramSettings.Settings.Default.UseWhiteTheme;

            DesktopClient.Settings["ShowKeyboard"] = GlobalProgramSettings.Settings.Default.ShowKeyboard.ToString();

            DesktopClient.Settings["ConnectIt"] = "Unknown";

            // Create "Applications" dictionary
            if (!DesktopClient.Applications.ContainsKey("Launcher"))
                RegisterApps("Launcher");

            // Set the current application as Launcher and call its initialization function
            DesktopClient.CurrentApplication = DesktopClient.Applications["Launcher"];
            // Init runs before Launcher is pushed as the bottom of AppDeck and before the view is
            // updated for it.
            DesktopClient.CurrentApplication.Init();

            // Push Launcher as the first app onto the stack
            DesktopClient.AppDeck.Push(DesktopClient.CurrentApplication);

            // Set the logo
            await UpdateApplicationViewAsync();
            // Children are placed in column 0, rows 0, 2, 3 and 4; this method puts nothing in row
            // 1.
            _homeGrid = this.CreateContentGrid();
            var header = this.CreateHeaderGrid();
            _backgroundImage = new Xamarin.Forms.Image {Source = LOGO};
            // Page bindings resolve against the header model, whose Connected and IsLiveMode
            // values the handlers below change.
            BindingContext = DesktopClient.AppHeaderModel;
            _toolbar = this.CreateToolBar();
            _homeGrid.Children.Add(header, 0, 0);
            _homeGrid.Children.Add(_backgroundImage, 0, 2);
            _homeGrid.Children.Add(this.CreateInfoBar(), 0, 3);
            _homeGrid.Children.Add(_toolbar, 0, 4);

            this.Content = _homeGrid;
            this.UpdateToolbar();
            this.Padding = DesktopClient.ScreenPadding;
            // Start the server ping check
            DesktopClient.CheckForServer.eventServerStatus += this.ServerStatusChanged;
            DesktopClient.CheckForServer.EnableCheckForServer();
            DeviceSettings.SetupCompleted += this.OnSetupCompleted;
            DesktopClient.Sync100Server.eventServerStatus += this.SyncServerChanged;
            // Removing the handler before adding it leaves exactly one subscription if this method
            // runs again.
            DesktopClient.AppHeaderModel.ApplicationModeListener -= ApplicationModeChanged;
            DesktopClient.AppHeaderModel.ApplicationModeListener += ApplicationModeChanged;

            if (!string.IsNullOrEmpty(GlobalProgramSettings.Settings.Default.Server))
            {
                // A server such as "localhost:50000" upper-cases to contain LOCALHOST, so no setup
                // fetch is started.
                if (ExtensionMethod.NullToEmptyString(GlobalProgramSettings.Settings.Default.Server).ToUpper().ContainsOrStartsWith("LOCALHOST"))
                {
                    // Dont load anything here if localhost is set.
                }
                else
                {
                    // The fetch runs on a background task and is not awaited, so startup finishes
                    // first; its result arrives through SetupCompleted.
                    Task.Factory.StartNew(() => { DeviceSettings.GetMFSetup(); });
                }
            }
        }

        /// <summary>
        /// e.IsLiveMode true means a switch to live mode. Otherwise the user confirms going
        /// offline, which may first verify setup and offer a final sync.
        /// </summary>
        private async void ApplicationModeChanged(object sender, ApplicationModeEventArgs e)
        {
            // This is read before any dialog or status change, so the offline branch sees the
            // status from the moment of the switch.
            var connected = DesktopClient.AppHeaderModel.Connected;

            if (e.IsLiveMode)
            {
                // This records "disconnected" as lastStatus. The header status it produces depends
                // on whether IsLiveMode is already true, because it is set only a few lines below.
                SetServerStatus("disconnected");
                DesktopClient.CheckForServer.StartChecking();
                DesktopClient.CheckForServer.EnableCheckForServer();
                DeviceSettings.SetupCompleted -= OnSetupCompleted;
                DeviceSettings.SetupCompleted += OnSetupCompleted;
                DesktopClient.AppHeaderModel.IsLiveMode = true;
                // Asyncronous call to rebuild the setup from the middleware
                DeviceSettings.GetMFSetup();

                if (DesktopClient.CheckForServer.IsConnected)
                {
                    var liveSync = Resolver.Resolve<IBackgroundSyncTask>();
                    var sendCollectedLines = false;
                    // lineCount is the number of collected lines on the device; the user is asked
                    // about them only when it is positive.
                    var lineCount = await liveSync.InProcessItems(0);
                    if (lineCount > 0)
                    {
                        // Lines are sent on Yes here, or on No to the second question; only No
                        // followed by Yes leaves them on the device. A count of 1 reads "1
                        // collected line" and a count of 3 reads "3 collected lines".
                        var sendResult = await ShowMessageBoxAsync("Collected Data",
                            $"Would you like to send the {lineCount} collected line{(lineCount == 1 ? "" : "s")} to the server so you can finish them while online?\nWARNING!  Once the lines are on server, they must be posted while online.", true, true);
                        if (sendResult == DialogResult.Yes)
                        {
                            sendCollectedLines = true;
                        }
                        else
                        {
                            var leaveResult = await ShowMessageBoxAsync("Collected Data",
                                $"Are sure you wish to leave the {lineCount} collected line{(lineCount == 1 ? "" : "s")} on the device in Offline mode?  You will not be able to submit them to the server until you go back to Offline mode.", true, true);
                            if (leaveResult == DialogResult.No)
                                sendCollectedLines = true;
                        }
                    }

                    // The sync starts even when lineCount is 0; sendCollectedLines is then false.
                    await liveSync.StartBackgroundSync(new CancellationTokenSource(), sendCollectedLines, true);
                    liveSync.EnableSync();
                }

                SetButtonsForOffline();
                return;
            }


            // Any answer other than Yes reverts to live mode.
            DialogResult result = await ShowMessageBoxAsync("Warning", "Are you sure you want to start 'OfflineMode'?", true, true);
            if (result != DialogResult.Yes)
            {
                DeviceSettings.SetupCompleted -= OnSetupCompleted;
                DeviceSettings.SetupCompleted += OnSetupCompleted;
                DesktopClient.AppHeaderModel.IsLiveMode = true;
                // lastStatus restores the connection status shown before the switch was attempted.
                SetServerStatus(lastStatus);
                UpdateToolbar();
                SetButtonsForOffline();
                return;
            }

            // Only a connected device verifies setup and offers a final sync; otherwise the method
            // just updates the buttons.
            if (connected == ApplicationHeaderModel.ConnectionStatus.Connected)
            {

                if (DeviceSettings.Setup.IsEmpty)
                {
                    // Connect to server to verify settings
                    DeviceSettings.SetupCompleted -= this.OnSetupCompleted;
                    DeviceSettings.SetupCompleted += this.OnSetupCompleted;

                    // This fetch is awaited, unlike the others, so the setup is in place before
                    // the sync prompt appears.
                    await DeviceSettings.GetMFSetup();
                }

                var service = Resolver.Resolve<IDataAsyncService>();
                var backgroundSync = Resolver.Resolve<IBackgroundSyncTask>();
                var lastSyncDateString = await service.LastDatabaseSync();
                var lastSyncDate = DateTime.Now;
                // The prompt appears when LastCheck is more than 15 minutes old. At 10:30 a
                // LastCheck of 10:10 is before 10:15, so the user is asked; a LastCheck of 10:20
                // is not. lastSyncDateString is used only in the message text.
                if (lastSyncDate.AddMinutes(-15) > backgroundSync.LastCheck)
                {
                    
                    var result2 = await ShowMessageBoxAsync("Final Sync",
                        $"{lastSyncDateString}\nWould like to initiate a final sync before going offline to make sure your data is current?", true, true).ConfigureAwait(true);
                    if (result2 == DialogResult.Yes)
                    {
                        // Cancelling the progress dialog cancels the background sync's TokenSource
                        // and unwires the progress messages.
                        _progressDialog = Resolver.Resolve<IUserDialogs>().Progress("Loading...", () => {
                            backgroundSync.TokenSource.Cancel();
                            UnWireMessages();
                        }, "Cancel");
                        WireUpMessages();
                        await backgroundSync.StartBackgroundSync(new CancellationTokenSource(), false, true);
                    }
                }
                // Once connected, background sync is turned off whether or not a final sync ran.
                backgroundSync.DisableSync();
            }

            SetButtonsForOffline();
        }

        /// <summary>
        /// Stores the message, then matches it case-insensitively by substring, in order.
        /// "Disconnected" contains "connected" and is therefore excluded explicitly, so it becomes
        /// NotConnected, while "Connected to server" becomes Connected. Outside live mode the
        /// message is still stored, but the header shows BatchMode.
        /// </summary>
        protected void SetServerStatus(string message)
        {
            lastStatus = message; 
            if (DesktopClient.AppHeaderModel.IsLiveMode == false)
            {
                DesktopClient.AppHeaderModel.Connected = ApplicationHeaderModel.ConnectionStatus.BatchMode; 
            }
            else
            {
                if (message.ToLower().Contains("connected") && !message.ToLower().Contains("disconnected"))
                {
                    // A setup fetch starts only when the status changes into Connected and no
                    // usable setup exists yet.
                    if (DesktopClient.AppHeaderModel.Connected != ApplicationHeaderModel.ConnectionStatus.Connected)
                    {
                        if (DeviceSettings.Setup == null || DeviceSettings.Setup.IsEmpty)
                        {
                            DeviceSettings.SetupCompleted -= this.OnSetupCompleted;
                            DeviceSettings.SetupCompleted += this.OnSetupCompleted;

                            // Asyncronous call to rebuild the setup from the middleware
                            DeviceSettings.GetMFSetup();
                            // Update menubar icon
                            this.UpdateToolbar();
                        }
                    }

                    DesktopClient.AppHeaderModel.Connected = ApplicationHeaderModel.ConnectionStatus.Connected;
                }
                else if (message.ToLower().Contains("unauthorized"))
                {
                    DesktopClient.AppHeaderModel.Connected = ApplicationHeaderModel.ConnectionStatus.NotAuthorized;
                }
                else if (message.ToLower().Contains("searching"))
                {
                    DesktopClient.AppHeaderModel.Connected = ApplicationHeaderModel.ConnectionStatus.Searching;
                }
                else
                {
                    DesktopClient.AppHeaderModel.Connected = ApplicationHeaderModel.ConnectionStatus.NotConnected;
                }
            }
        }

        /// <summary>
        /// The toolbar is refreshed for every result. On success the login handler is attached once
        /// and the user hears a spoken prompt; on failure a five-second toast is shown unless
        /// dontwarn is set.
        /// </summary>
        private void OnSetupCompleted(object sender, SetupCompletedEventArgs e)
        {
            this.UpdateToolbar();

            if (e.result)
            {
                DesktopClient.OnLoginPerformed -= this.OnLoginPerformed;
                DesktopClient.OnLoginPerformed += this.OnLoginPerformed;

                // The speech runs on the thread pool and is not awaited, so the handler returns at
                // once.
                Task.Run(async () => {
                    await DesktopClient.SpeakTextAsync("You may now log into the application.", true);
                });
            }
            else if (!e.dontwarn)
            {
                // The toast is built and shown on the main thread because it is UI work; this
                // handler can be raised by a fetch started from a background task, as in
                // InitAppTask.
                Device.BeginInvokeOnMainThread(() =>
               {
                   var toast = new Toast
                   {
                       Title = "Offline Warning!",
                       Duration = 5000,
                       Content = "The server says we are offline.  The MFSetup call failed."
                   };
                   ShowToast(toast);
               });
            }
        }
    }
}
