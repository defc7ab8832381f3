/*
 * Home page for the device client. Construction stores the shared DesktopClient and then runs a
 * launch sequence on the UI thread. That sequence subscribes to mode and sync-server events,
 * rebuilds the toolbar and runs the setup check. When setup completes, the page maps the result
 * onto the header model's connection state and live flag, initializes the client, and hands off to
 * the login handler. The login handler fills the header and shows the home screen, and logout
 * swaps the home grid back to the background image. Sub-applications are kept in the string-keyed
 * DesktopClient.Applications dictionary, which this page fills and prunes.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Evtetro.Common;
using Evtetro.WMS.Desktop.Controls;
using Evtetro.WMS.Desktop.Services;
using Evtetro.WMS.Native;
using Evtetro.WMS.Sync;
using Evtetro.WMS.Sync.Data;
using Evtetro.WMS.Sync.Messages;
using Xamarin.Forms;
using Xamarin.Essentials;
using static Evtetro.WMS.Desktop.ExtensionMethod;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using XLabs.Ioc;
using AndroidBarcodeAPI_V1;
using Xamarin.Forms.Internals;

namespace Evtetro.WMS.Desktop
{
    public partial class MainForm : ContentPage, ISynchronizeInvoke
    {
        #region Members

        private int _lastButton;
        protected Grid _grid;
        private Grid _homeGrid;
        private StackLayout _toolbar;
        public ToolbarItem _connected;
        /// <summary>
        /// Starts as "offline" and is overwritten with each message delivered to
        /// ServerStatusChanged.
        /// </summary>
        private string _serverStatus = "offline";
        public BasicList panelApplication = new BasicList();
        private Image _backgroundImage;
        /// <summary>
        /// Tapping the live/offline indicator in the toolbar runs this field's doAction.
        /// </summary>
        private FieldAction _batch;
        private string _readString = "";
        /// <summary>
        /// Small on phones and Medium on tablets and other idioms, measured as for a Label.
        /// </summary>
        protected double GridButtonFontSize = Device.GetNamedSize(Device.Idiom == TargetIdiom.Phone ? NamedSize.Small : NamedSize.Medium, typeof(Label));
        private EvtetroImageButton ButtonMessaging;
        private EvtetroImageButton ButtonPicking;
        private EvtetroImageButton ButtonAdvanced;
        private EvtetroImageButton ButtonShipping;
        private EvtetroImageButton ButtonReceiving;
        private EvtetroImageButton ButtonPhysicalCount;
        private XLabs.Forms.Controls.ImageButton _enterbutton;
        private Xamarin.Forms.Button _HideButton;
        private Image _loginButton;
        /// <summary>
        /// UpdateToolbar replaces this with a running, visible indicator when the device has no
        /// setup users.
        /// </summary>
        private ActivityIndicator _loginActivity = new ActivityIndicator() { Color = Xamarin.Forms.Color.Accent, IsRunning = false, IsVisible = false };
        /// <summary>
        /// Passed to SetServerStatus when the page switches into batch mode.
        /// </summary>
        private string lastStatus = string.Empty;
        private IProgressDialog _progressDialog = null;
        private readonly object _sync;

        private bool _isLandscape;
        private DesktopClient _client;
        private bool isMessageShowing;
        private bool bStatusInCheck = false;
        #endregion Members

        #region Constructors

        /// <summary>
        /// Chains to the protected constructor first, so _client is already set when Setup posts
        /// the launch work that uses it.
        /// </summary>
        public MainForm()
            : this(TITLE)
        {
            Setup();
            this.Padding = DesktopClient.ScreenPadding;
            // The subscription is keyed to this page; only messages carrying a non-empty MessageId
            // open a conversation.
            Xamarin.Forms.MessagingCenter.Subscribe<OpenConversationMessage>(this, "OpenConversationMessage", async (message) =>
            {
                if (!message.MessageId.IsNullOrEmpty())
                {
                    // Resolved through the XLabs container at the time of each message; if nothing
                    // is registered, the message is dropped.
                    var dataService = Resolver.Resolve<Evtetro.WMS.Sync.Services.IDataService>();
                    if (dataService == null)
                        return;

                    // Looks up the chat message by its id; an unknown id also ends the handler
                    // quietly.
                    var chatMessage = dataService.GetItemString<Evtetro.WMS.Sync.Model.ChatMessage>(message.MessageId);
                    if (chatMessage == null)
                        return;

                    // Opens the conversation for the message's group of users and pushes it
                    // without animation.
                    ConversationPage page = new ConversationPage(chatMessage.GroupOfUsers);
                    await Navigation.PushAsync(page, false);
                }
            }, null);
        }

        private string _title;

        protected MainForm(string title)
        {
            _client = DesktopClient.Instance;
            this.Title = title;
            Padding = DesktopClient.ScreenPadding;
            // An empty back-button title means pages pushed on top of this one show no text beside
            // their back arrow.
            NavigationPage.SetBackButtonTitle(this, "");
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Removes every registered application except Launcher, Settings and Login, one per pass.
        /// Each pass rescans the dictionary because removing entries while enumerating it would
        /// throw. For example, keys Launcher, TimeCard, Login and PartsUsage take two passes and
        /// leave Launcher and Login. The method always returns true.
        /// </summary>
        public bool ResetRegisteredApps()
        {
            while(DesktopClient.Applications.Any(a => a.Key != "Launcher" && a.Key != "Settings" && a.Key != "Login"))
            {
                var app = DesktopClient.Applications.FirstOrDefault(a => a.Key != "Launcher" && a.Key != "Settings" && a.Key != "Login");
                // The loop condition already guarantees a match, but a default KeyValuePair would
                // carry a null key, so the removal is guarded.
                if(app.Key != null)
                    DesktopClient.Applications.Remove(app.Key);
            }
            return true;
        }

        /// <summary>
        /// Adding an existing key is a no-op, so this may be called repeatedly. For example, the
        /// three keys that ResetRegisteredApps keeps are not added again. Keys not listed in the
        /// switch register nothing.
        /// </summary>
        public void RegisterApps(string key)
        {
            if (DesktopClient.Applications.ContainsKey(key))
                return;

            switch (key)
            {
                case "Launcher":
                    DesktopClient.Applications.Add(key, new LauncherApplication());
                    break;
                case "Login":
                    DesktopClient.Applications.Add(key, new LoginApplication());
                    break;
                case "Settings":
                    DesktopClient.Applications.Add(key, new SettingsApplication());
                    break;
                case "LaborEntry":
                    DesktopClient.Applications.Add(key, new LaborEntryApplication());
                    break;
                case "InProcess":
                    DesktopClient.Applications.Add(key, new TranInProcessReview());
                    break;
                case "LaborEntryReview":
                    DesktopClient.Applications.Add(key, new LaborEntryReviewApplication());
                    break;
                case "PartsUsage":
                    DesktopClient.Applications.Add(key, new PartsUsageApplication());
                    break;
                case "PartsUsageReview":
                    DesktopClient.Applications.Add(key, new PartsUsageReviewApplication());
                    break;
                case "TimeCard":
                    DesktopClient.Applications.Add(key, new TimeCardApplication());
                    break;
                case "MakeToStock":
                    DesktopClient.Applications.Add(key, new MakeToStockApplication());
                    break;
                case "MakeToStockReview":
                    DesktopClient.Applications.Add(key, new MakeToStockReviewApplication());
                    break;
                case "StatusUpdate":
                    DesktopClient.Applications.Add(key, new StatusUpdateApplication());
                    break;
                case "AutoIssue":
                    DesktopClient.Applications.Add(key, new AutoIssueApplication());
                    break;
                case "StatusUpdateReview":
                    DesktopClient.Applications.Add(key, new StatusUpdateReviewApplication());
                    break;
                case "MaterialIssues":
                    DesktopClient.Applications.Add(key, new MaterialIssuesApplication());
                    break;
                case "MaterialCompletion":
                    DesktopClient.Applications.Add(key, new MaterialCompletionApplication());
                    break;
                case "LaborTrackingReview":
                    DesktopClient.Applications.Add(key, new LaborTrackingReviewApplication());
                    break;
                case "MaterialIssuesReview":
                    DesktopClient.Applications.Add(key, new MaterialIssuesReviewApplication());
                    break;
                case "MaterialCompletionReview":
                    DesktopClient.Applications.Add(key, new MaterialCompletionReviewApplication());
                    break;
                case "LaborTracking":
                    DesktopClient.Applications.Add(key, new LaborTrackingApplication());
                    break;
                case "TimeEntry":
                    DesktopClient.Applications.Add(key, new TimeEntryApplication());
                    break;
                case "TimeEntryReview":
                    DesktopClient.Applications.Add(key, new TimeEntryReviewApplication());
                    break;
                case "StatusChange":
                    DesktopClient.Applications.Add(key, new StatusChangeApplication());
                    break;
                case "StatusChangeReview":
                    DesktopClient.Applications.Add(key, new StatusChangeReviewApplication());
                    break;
                case "MaterialAutoIssue":
                    DesktopClient.Applications.Add(key, new MaterialAutoIssueApplication());
                    break;
                case "ServiceUpdate":
                    DesktopClient.Applications.Add(key, new ServiceUpdate());
                    break;
                // The Messaging key is backed by the plain EvtetroApplication type rather than a
                // dedicated subclass.
                case "Messaging":
                    DesktopClient.Applications.Add(key, new EvtetroApplication());
                    break;
                case "TimeCardReview":
                    DesktopClient.Applications.Add(key, new TimeCardReviewApplication());
                    break;

            }
        }

        /// <summary>
        /// Returns null for InventoryReceipts and, through the default branch, for any other
        /// transaction code.
        /// </summary>
        private EvtetroApplication GetApplication(TransactionCode tranCode, string appParam ="")
        {
            EvtetroApplication result = null;
            switch (tranCode)
            {
                case TransactionCode.InventoryReceipts:
                    {
                        return null;
                    }

                default:
                    // Unsupported Batch
                    break;
            }

            return result;
        }

        /// <summary>
        /// Like GetApplication, yields null for InventoryReceipts and for every other code.
        /// </summary>
        private EvtetroApplication GetReviewApplication(TransactionCode tranCode)
        {
            EvtetroApplication result = null;
            switch (tranCode)
            {
                case TransactionCode.InventoryReceipts: return null;
                default:
                    // Unsupported Batch
                    break;
            }
            return result;
        }

        /// <summary>
        /// BeginLaunch is not awaited; it only posts its work to the main thread and returns.
        /// </summary>
        public void Setup()
        {
            BeginLaunch();
        }

        public async Task BeginLaunch()
        {
            
            Device.BeginInvokeOnMainThread(async () =>
            {

                // Each handler is removed before it is added, so repeated launches leave exactly
                // one subscription; removing a handler that is not attached does nothing.
                _client.ApplicationModeChanged -= this.ApplicationModeChanged;
                _client.ApplicationModeChanged += this.ApplicationModeChanged;
                _client.SyncServerStatusChanged -= this.SyncServerChanged;
                _client.SyncServerStatusChanged += this.SyncServerChanged;
                // Initialize the controls
                UpdateToolbar();

                // The setup check runs only after the toolbar update has been queued.
                var result = await SetupCheck();
            });
        }

        public void UpdateToolbar()
        {
            // to use this method, since settings loaded on a background thread and this thread's scope may be done.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                // With no toolbar container there is nothing to rebuild, so the queued update ends
                // here.
                if (_toolbar == null)
                    return;
                // Rebuild the toolbar
                if (_toolbar != null)
                {
                    // Clears every existing child from the front until the toolbar is empty, so
                    // each call starts from scratch.
                    while (_toolbar.Children.Count > 0)
                        _toolbar.Children.RemoveAt(0);
                }

                // offline stuff

                var indicator = new Image { Source = DesktopClient.AppHeaderModel.IsLiveMode ? "link.png" : "unlink.png", Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.FillAndExpand };
                // The link/unlink image reflects IsLiveMode at the moment of the rebuild, so
                // callers must rebuild after changing the mode.
                indicator.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() => { _batch.doAction(); }),
                    NumberOfTapsRequired = 1
                });



                var availableOfflineFiles = false;

                // Offline files count as available when wmssetup.xml exists in the SQLite
                // documents folder.
                availableOfflineFiles = File.Exists(Path.Combine(Resolver.Resolve<ISQLite>().GetDocumentsPath(), "wmssetup.xml"));



                if (_toolbar != null)
                {
                    // The indicator appears only while the Launcher is current, and only when
                    // offline mode is on or Sync100 is enabled with the setup file present.
                    if (DeviceSettings.Setup.UseOfflineMode || (DeviceSettings.Setup.EnableSync100 & availableOfflineFiles)) // this is kind hackish because no access to the DesktopClient.App!
                        if (DesktopClient.CurrentApplication.Key == "Launcher")
                            _toolbar.Children.Add(indicator);
                }


                // Each action of the current application is turned into a tappable image. The
                // Login and Submit actions get special handling.
                foreach (var action in DesktopClient.CurrentApplication.Actions.FastReverse())
                {

                    var image = new Image { Source = action.Background.Source, Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.FillAndExpand };
                    if (action.Name == "Login")
                    {
                        // This grid has a star column and a 20-unit column; only its first cell is
                        // used, to hold the busy spinner.
                        Grid grid = new Grid();
                        var columnDefinitions = new ColumnDefinitionCollection();
                        columnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                        columnDefinitions.Add(new ColumnDefinition { Width = 20 });
                        grid.ColumnDefinitions = columnDefinitions;
                        grid.ColumnSpacing = 0;
                        var rowDefinitions = new RowDefinitionCollection();
                        rowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                        grid.RowDefinitions = rowDefinitions;

                        _loginButton = new Image { Source = action.Background.Source, Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.FillAndExpand };

                        System.Console.WriteLine("Login button Users: {0} ", DeviceSettings.Setup.Users == null ? -1 : DeviceSettings.Setup.Users.Count);
                        // With no setup users, login is shown as disabled and gets no tap handler.
                        // While setup is still busy, the spinner is shown instead of the button.
                        if (DeviceSettings.Setup.Users == null || DeviceSettings.Setup.Users.Count == 0)
                        {
                            System.Console.WriteLine("Disabling the Login button");
                            _loginButton.Source = "Login_disabled.png";

                            // The spinner is drawn at 1.5x on Android and 2x on other platforms.
                            var scale = 2.0;
                            if (Device.RuntimePlatform == "Android")
                                scale = 1.5;

                            _loginActivity = new ActivityIndicator() { Color = Xamarin.Forms.Color.Accent, IsRunning = true, IsVisible = true, Scale = scale };
                            if (DeviceSettings.SetupIsBusy)
                            {
                                grid.Children.Add(_loginActivity, 0, 0);
                                _toolbar.Children.Add(grid);
                            } else
                            {
                                _toolbar.Children.Add(_loginButton);
                            }
                        } else
                        {
                            _loginButton.Source = "Login.png";
                            // The foreach variable is captured per iteration, so each tap runs its
                            // own action.
                            _loginButton.GestureRecognizers.Add(new TapGestureRecognizer()
                            {
                                Command = new Command(() => { action.doAction(); }),
                                NumberOfTapsRequired = 1
                            });
                            _toolbar.Children.Add(_loginButton);
                        }
                    }
                    else
                    {
                        if (action.Name == "Submit")
                        {
                            // Submit is left off the toolbar when there are no users, no current
                            // user code, or the page is not in live mode.
                            if ((DeviceSettings.Setup.Users == null)
                                || (DeviceSettings.Setup.Users.Count == 0)
                                || string.IsNullOrEmpty(DeviceSettings.CurrentUser.UserCode)
                                || DesktopClient.AppHeaderModel.IsLiveMode == false)
                            {
                                //disable submit button if there are no users, ie swim lanes
                                image.Source = null;
                                continue;
                            }
                        }

                        image.GestureRecognizers.Add(new TapGestureRecognizer()
                        {
                            Command = new Command(() => { action.doAction(); }),
                            NumberOfTapsRequired = 1
                        });

                        // Only images that still have a source are added.
                        if ((image.Source != null) && (_toolbar != null))
                            _toolbar.Children.Add(image);
                    }

                }

            });
        }
        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// CloseApplication runs first. Returning false leaves the platform's default back handling
        /// in place.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            CloseApplication();
            return false;

        }

        /// <summary>
        /// Only a switch to Offline triggers work: a server reconnect attempt, then the live-only
        /// buttons are disabled. Exceptions are discarded.
        /// </summary>
        private async Task ApplicationModeChangedAsync(object sender, ApplicationModeEventArgs e)
        {
            try
            {
                if (e.Mode == ApplicationMode.Offline)
                {
                    DesktopClient.RetryServerConnection();
                    SetButtonsForOffline();
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Starts the async toggle without awaiting it, so callers continue before the toolbar is
        /// rebuilt.
        /// </summary>
        private void ToggleBatchMode()
        {
            ToggleBatchModeAsync();
        }

        private async Task ToggleBatchModeAsync()
        {
            // Flips between live and batch mode. The rest of the method reacts to the new value.
            DesktopClient.AppHeaderModel.IsLiveMode = !DesktopClient.AppHeaderModel.IsLiveMode;

            if (!DesktopClient.AppHeaderModel.IsLiveMode)
            {
                var currentMode = DesktopClient.AppHeaderModel.Connected;

                // Entering batch mode marks the header connection as BatchMode regardless of its
                // previous state.
                DesktopClient.AppHeaderModel.Connected = Evtetro.Common.ApplicationHeaderModel.ConnectionStatus.BatchMode;

                //if Login not worked, retry to connect to MF again!
                if (DeviceSettings.Setup.IsEmpty)
                {
                    // Requests the setup again without waiting, but only when no setup has been
                    // loaded.
                    DeviceSettings.GetMFSetup(false);
                }

                SetServerStatus(this.lastStatus);
            }

            // Rebuilds in both directions, so the link icon and Submit visibility follow the new
            // mode.
            UpdateToolbar();
        }

        /// <summary>
        /// An empty message clears the lock banner. Otherwise the banner shows "Sync: " plus the
        /// message, and a continuation clears it about 4 seconds later. For example, "Uploading"
        /// shows "Sync: Uploading" for roughly 4 seconds.
        /// </summary>
        private void SyncServerChanged(object sender, Evtetro.WMS.Sync.Services.SyncEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Message))
            {
                DesktopClient.UpdateLockMessage(string.Empty);
            }
            else
            {
                DesktopClient.UpdateLockMessage(string.Format("Sync: {0}", e.Message));
                Task.Delay(4000).ContinueWith(a => {
                    DesktopClient.UpdateLockMessage(string.Empty);
                });
            }
            System.Console.WriteLine($"SyncServerChanged status {e.Message}");
        }

        /// <summary>
        /// Enabled state mirrors IsLiveMode, so these buttons are disabled whenever the page is not
        /// live. Nothing changes until a profile is loaded.
        /// </summary>
        private void SetButtonsForOffline()
        {
            try
            {
                if (DeviceSettings.CurrentProfile != null)
                {
                    ButtonPicking.Enabled = DesktopClient.AppHeaderModel.IsLiveMode;
                    ButtonAdvanced.Enabled = DesktopClient.AppHeaderModel.IsLiveMode;
                    // Messaging and physical count are null-checked because they may not have been
                    // created for the current profile.
                    if (ButtonMessaging != null)
                        ButtonMessaging.Enabled = DesktopClient.AppHeaderModel.IsLiveMode;

                    if (ButtonPhysicalCount != null)
                        ButtonPhysicalCount.Enabled = DesktopClient.AppHeaderModel.IsLiveMode;
                }
            }
            catch (Exception ex)
            {
                // the controls may not exist, so just ignore possible error
            }
        }
        /// <summary>
        /// Remembers the latest status text and displays it immediately.
        /// </summary>
        private void ServerStatusChanged(object sender, CheckForServerEventArgs e)
        {
            _serverStatus = e.Message;
            SetServerStatus(e.Message);
        }

        /// <summary>
        /// Critical and Offline results turn live mode off, while Connected, and any unlisted
        /// result, turns it on. The login and user-code handlers are re-subscribed there as well.
        /// </summary>
        protected async Task OnSetupCompletedAsync(object sender, SetupCompletedEventArgs e)
        {

            Device.BeginInvokeOnMainThread(() =>
            {
                switch (e.SetupResult)
                {
                    case SetupCheckResult.Critical:
                        DesktopClient.AppHeaderModel.Connected = ApplicationHeaderModel.ConnectionStatus.Critical;
                        DesktopClient.AppHeaderModel.IsLiveMode = false;
                        break;
                    case SetupCheckResult.Offline:
                        DesktopClient.AppHeaderModel.Connected = ApplicationHeaderModel.ConnectionStatus.Offline;
                        DesktopClient.AppHeaderModel.IsLiveMode = false;
                        break;
                    case SetupCheckResult.Connected:
                    default:
                        DesktopClient.AppHeaderModel.Connected = ApplicationHeaderModel.ConnectionStatus.Connected;
                        DesktopClient.AppHeaderModel.IsLiveMode = true;
                        break;
                }
                DesktopClient.OnLoginPerformed -= new EventHandler(OnLoginPerformed);
                DesktopClient.OnLoginPerformed += new EventHandler(OnLoginPerformed);
                DesktopClient.OnUserCodeVerified -= new EventHandler(OnUserCodeVerified);
                DesktopClient.OnUserCodeVerified += new EventHandler(OnUserCodeVerified);


            });

            // Client initialization is awaited before the connection status is set again below.
            await _client.InitializeAsync();
            // This second mapping runs after initialization. Here any result other than Connected
            // or Offline becomes Critical, whereas the switch above treats unlisted results as
            // Connected.
            DesktopClient.AppHeaderModel.Connected = e.SetupResult == SetupCheckResult.Connected ? ApplicationHeaderModel.ConnectionStatus.Connected
                            : e.SetupResult == SetupCheckResult.Offline ? ApplicationHeaderModel.ConnectionStatus.Offline
                            : ApplicationHeaderModel.ConnectionStatus.Critical;

            // Reports the grid's current size, so _grid must already exist by this point.
            await DesktopClient.BoundsChanged(_grid.Width, _grid.Height);

            Device.BeginInvokeOnMainThread(() =>
            {
                // The login flow always runs after setup; IsLoggedIn is passed as the sender,
                // which OnLoginPerformed does not read.
                OnLoginPerformed(_client.IsLoggedIn, null);
            });
        }

        /// <summary>
        /// Blanks the header's user and company, then replaces the application grid with the
        /// background image at column 0, row 2. Layout errors, such as the image already being
        /// present, are ignored.
        /// </summary>
        protected virtual void OnLogoutPerformed(object sender, EventArgs e)
        {
            DesktopClient.AppHeaderModel.UserId = string.Empty;
            DesktopClient.AppHeaderModel.CompanyCode = string.Empty;
            try
            {
                _homeGrid.Children.Remove(_grid);
                _homeGrid.Children.Add(_backgroundImage, 0, 2);
            }
            catch (Exception ex)
            {

            }
        }

        protected virtual void OnLoginPerformed(object sender, EventArgs e)
        {
            // Re-subscribes the logout handler so that repeated logins leave exactly one
            // subscription.
            DesktopClient.OnLogoutPerformed -= new EventHandler(OnLogoutPerformed);
            DesktopClient.OnLogoutPerformed += new EventHandler(OnLogoutPerformed);
            if (DeviceSettings.CurrentUser != null)
            {
                DesktopClient.AppHeaderModel.UserId = DeviceSettings.CurrentUser.UserCode;
            }
            // A blank company code leaves the header's existing value untouched.
            if (!string.IsNullOrEmpty(DeviceSettings.CurrentCompanyCode))
            {
                DesktopClient.AppHeaderModel.CompanyCode = DeviceSettings.CurrentCompanyCode;
            }

            // Requests this user's queued records from the hub before the home screen is shown.
            DesktopClient.Hub.GetMyQueuedRecords();

            ShowHomeAppScreen();
            // Neither the update check nor the import-status check is awaited, so the home screen
            // appears without waiting for them.
            CheckForNewCode();

            ////check for new data import
            GetUserImportStatus(true, false);
        }

        /// <summary>
        /// The outcome is delivered through the eventSoftwareCheck event to SoftwareUpdateChecked.
        /// No await happens here, so the method completes once the check has been started.
        /// </summary>
        public async Task CheckForNewCode()
        {
            CheckForUpdates updates = new CheckForUpdates();
            // The handler is attached before the check starts so that a result reported straight
            // away is not missed.
            updates.eventSoftwareCheck += SoftwareUpdateChecked;

            updates.CheckForNewerVersion(Xamarin.Forms.Forms.Context);
        }

        #endregion Protected Methods
    }
}
