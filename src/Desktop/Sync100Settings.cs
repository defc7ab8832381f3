/*
 * Page with Sync Now and Reload Now buttons above a list bound to the background sync task's log,
 * with a toolbar Clear item that empties that log. Both actions show a cancellable progress
 * dialog, subscribe to sync messages, ask what to do with lines already collected on the device,
 * reset the task's token source and start a background sync. Reload Now also flushes sync data
 * before starting. Progress, build and finished messages update or close the dialog. Closing the
 * dialog or cancelling removes all five subscriptions, so each run subscribes again.
 */
using Humanizer;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using System.Net.Http;
using System.Net.Http.Headers;
using ImageCircle.Forms.Plugin.Abstractions;
using Evtetro.WMS.Desktop.Views;
using Evtetro.WMS.Desktop.Controls;
using Newtonsoft.Json;
using Evtetro.WMS.Sync.Services;
using Evtetro.WMS.Sync.Messages;
using RestSharp;
using XLabs.Ioc;
using static Evtetro.WMS.Desktop.DesktopClient;
using Acr.UserDialogs;

namespace Evtetro.WMS.Desktop {
    public class Sync100Settings : ContentPage {
        public Sync100Settings() {

            ToolbarItems.Add(new ToolbarItem() {
                Text = "Clear", Icon = Properties.Resources.DelItem_btn.Source as FileImageSource,
                Command = new Command(() => {_sync.Log.Clear(); })
            });

            // This is resolved before _list.ItemsSource is set further down, which reads
            // _sync.Log.
            _sync = Resolver.Resolve<Evtetro.WMS.Sync.Services.IBackgroundSyncTask>();

            _btnSyncNow = new Button {
                Text = "Sync Now",
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 300,
                Command = new Command(() => {
                    SyncNow();
                }),                                
                BackgroundColor = Color.Silver,
                TextColor = Color.Black
            };

            _btnReloadNow = new Button {
                Text = "Reload Now",
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 300,
                Command = new Command(() => {
                    ReloadNow();
                }),
                BackgroundColor = Color.Silver,
                TextColor = Color.Black
            };

            _list = new ListView {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true
            };

            // Each log entry is shown as a LookupCell bound to the entry's Header and Detail
            // properties.
            DataTemplate dataTemplate = new DataTemplate(typeof(LookupCell));
            dataTemplate.SetBinding(LookupCell.HeaderProperty, "Header");
            dataTemplate.SetBinding(LookupCell.DetailProperty, "Detail");

            _list.ItemTemplate = dataTemplate;
            _list.ItemsSource = _sync.Log;

            // Device.OnPlatform gives a top padding of 20 on iOS and Android and 0 on Windows
            // Phone.
            var layout = new StackLayout {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10, Device.OnPlatform(20, 20, 0), 10, 10),
                Children = { _btnSyncNow, _btnReloadNow, _list }
            };
            this.Content = layout;                        
        }

        /// <summary>
        /// Builds the dialog's cancel handler. It cancels whatever token source _sync holds when
        /// Cancel is pressed, which is the one set by ResetTokenSource in the running action, and
        /// then drops the message subscriptions.
        /// </summary>
        private Action OnCancel() {
            return new Action(() => {
                _sync.TokenSource.Cancel();
                UnWireMessages();
            });
        }

        private async Task SyncNow() {
            var dialogs = Resolver.Resolve<IUserDialogs>();
            var config = new ProgressDialogConfig {
                Title = "Loading...",
                AutoShow = true,
                IsDeterministic = true,               
                OnCancel = OnCancel(),
                CancelText = "Cancel"                
            };

            // The dialog is kept in the field so the message handlers and KillDialog can update
            // and close it.
            _progressDialog = dialogs.Progress(config);

            // Subscribing before the sync starts means no early progress or finished message is
            // missed.
            WireUpMessages();
            bool inprocess = false;

            // Counts the lines already collected on the device. With 0, no question is asked and
            // inprocess stays false.
            int lines = await _sync.InProcessItems(0);
            // inprocess becomes true if the user answers No to the first question, or Yes to the
            // first and No to the second; only Yes to both leaves it false. For 3 lines the text
            // reads "3 collected lines", and for 1 it reads "1 collected line".
            if (lines > 0) {                
                if (!await dialogs.ConfirmAsync($"Would you like to send the {lines} collected line{(lines==1?"":"s")} to the server so you can finish them while online?\nWARNING!  Once the lines are on server, they must be posted while online.", "Collected Data", "Yes", "No")) {
                    inprocess = true;
                } else {
                    if (!await dialogs.ConfirmAsync($"Are sure you wish to leave the {lines} collected line{(lines==1?"":"s")} on the device in Offline mode?  You will not be able to submit them to the server until you go back to Offline mode.", "Collected Data", "Yes", "No")) {
                        inprocess = true;
                    }
                }                 
            }

            // A fresh token source is made for each run. Its reference is taken after the reset,
            // so the background sync and OnCancel share the same one.
            _sync.ResetTokenSource();
            var cts = _sync.TokenSource;

            // The last argument is true here and false in ReloadNow, which is the only difference
            // in how the two call StartBackgroundSync.
            await _sync.StartBackgroundSync(cts, inprocess, true);
        }

        private async Task ReloadNow() {
            var dialogs = Resolver.Resolve<IUserDialogs>();

            var config = new ProgressDialogConfig {
                Title = "Resetting database...",
                AutoShow = true,
                IsDeterministic = true,                
                OnCancel = OnCancel(),
                CancelText = "Cancel"
            };

            _progressDialog = dialogs.Progress(config);
            
            WireUpMessages();

            bool inprocess = false;
            int lines = await _sync.InProcessItems(0);
            if (lines > 0) {
                if (!await dialogs.ConfirmAsync($"Would you like to send the {lines} collected line{(lines == 1 ? "" : "s")} to the server so you can finish them while online?\nWARNING!  Once the lines are on server, they must be posted while online.", "Collected Data", "Yes", "No")) {
                    inprocess = true;
                } else {
                    inprocess = !await dialogs.ConfirmAsync($"Are sure you wish to leave the {lines} collected line{(lines == 1 ? "" : "s")} on the device in Offline mode?  You will not be able to submit them to the server until you go back to Offline mode.", "Collected Data", "Yes", "No");
                }
            }

            // Runs after the collected-lines questions are answered and before the token source is
            // reset and the sync is started.
            await _sync.FlushSyncData();

            // The title is set directly here; later DownloadBuildMessage and
            // DownloadProgressMessage handlers overwrite it.
            _progressDialog.Title = "Building download...";
                        
            _sync.ResetTokenSource();
            var cts = _sync.TokenSource;

            await _sync.StartBackgroundSync(cts, inprocess, false);
        }

        private void WireUpMessages() {
            // Handlers may run off the UI thread, so dialog changes are marshalled to the main
            // thread. They are skipped once the dialog is gone or hidden.
            MessagingCenter.Subscribe<DownloadProgressMessage>(this, "DownloadProgressMessage", (message) => {
                Device.BeginInvokeOnMainThread(() => {
                    if (_progressDialog != null) {
                        if (_progressDialog.IsShowing) {
                            _progressDialog.PercentComplete = message.Percentage;
                            // SizeSuffix formats the bytes written so far and the total bytes
                            // expected.
                            _progressDialog.Title = $"Received: {message.BytesWritten.SizeSuffix()} of {message.TotalBytesExpectedToWrite.SizeSuffix()}";
                        }
                    }
                });
            });

            MessagingCenter.Subscribe<DownloadFinishedMessage>(this, "DownloadFinishedMessage", (message) => {
                KillDialog();
            });

            MessagingCenter.Subscribe<CancelledMessage>(this, "CancelledMessage", (message) => {
                KillDialog();
            });

            // Any basic message whose text contains "failed", in any letter case, closes the run's
            // dialog; other basic messages are ignored.
            MessagingCenter.Subscribe<BasicMessage>(this, "BasicMessage", (message) => {
                if (message.Message.ToLower().Contains("failed")) {
                    KillDialog();
                }
            });

            MessagingCenter.Subscribe<DownloadBuildMessage>(this, "DownloadBuildMessage", (message) => {
                Device.BeginInvokeOnMainThread(() => {
                    if (_progressDialog != null) {
                        if (_progressDialog.IsShowing) {
                            _progressDialog.Title = message.Message;
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Removes all five subscriptions made in WireUpMessages, using the same message types and
        /// names.
        /// </summary>
        private void UnWireMessages() {
            MessagingCenter.Unsubscribe<DownloadProgressMessage>(this, "DownloadProgressMessage");
            MessagingCenter.Unsubscribe<DownloadFinishedMessage>(this, "DownloadFinishedMessage");                        
            MessagingCenter.Unsubscribe<CancelledMessage>(this, "CancelledMessage");
            MessagingCenter.Unsubscribe<BasicMessage>(this, "BasicMessage");
            MessagingCenter.Unsubscribe<DownloadBuildMessage>(this, "DownloadBuildMessage");
        }

        /// <summary>
        /// Closes the dialog on the main thread and clears the field so later handlers skip it. The
        /// unsubscribe runs right away, before the queued close.
        /// </summary>
        private void KillDialog() {
            Device.BeginInvokeOnMainThread(() => {
                if (_progressDialog != null) {
                    if (_progressDialog.IsShowing) {
                        _progressDialog.Hide();
                        _progressDialog.Dispose();
                        _progressDialog = null;
                    }
                }
            });
            UnWireMessages();
        }

        private ListView _list;
        private Button _btnSyncNow;
        private Button _btnReloadNow;
        private IBackgroundSyncTask _sync;
        private IProgressDialog _progressDialog;
    }
}
