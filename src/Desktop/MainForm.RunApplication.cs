/*
 * Drives what the main page shows: an update notice built from a version-check result, the launch
 * of application pages onto the navigation stack, the offline list that gates launches, and the
 * home grid of launcher buttons. Both RunApplication overloads share DesktopClient state: the
 * Applications cache keyed by app key, CurrentApplication, and the AppDeck stack that receives the
 * outgoing app unless resume is set. A launch follows a fixed order: register if missing, save the
 * outgoing app, switch current, Init unless resuming, push the page, then refresh through
 * UpdateApplicationViewAsync. The home screen methods swap the _grid child of _homeGrid and fill
 * it through AddButton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;

using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Views;
using Evtetro.WMS.Desktop.Services;

using ImageCircle.Forms.Plugin.Abstractions;
using Android.Content;
using Android.App;
using Android.Graphics;
using Android.Widget;


namespace Evtetro.WMS.Desktop
{
    public partial class MainForm : ContentPage
    {
        /// <summary>
        /// Does nothing when e.IsAvailable is false. Otherwise it shows a short toast and posts a
        /// system notification whose tap opens e.Version.FileUrl with a view intent. The same
        /// WhatsNew text feeds both, split twice with the same separator.
        /// </summary>
        public void SoftwareUpdateChecked(object IntentSender, CheckForNewVersionAsyncCompletedArgs e)
        {
            if (e.IsAvailable)
            {
                // One Android context from Forms.Context serves the intent, the toast and the
                // notification manager; the large icon reads Forms.Context again for its
                // resources.
                var context = Xamarin.Forms.Forms.Context;

                Android.Net.Uri uri = Android.Net.Uri.Parse(e.Version.FileUrl);
                Intent intent = new Intent(Intent.ActionView, uri);
                // The separator is the two characters backslash and n, not a real newline.
                // Example: WhatsNew holding Fix A, a literal backslash-n, then Fix B yields the
                // lines " - Fix A" and " - Fix B", each ending in a real newline. Real newlines
                // already in the text are not split on.
                string[] splitter = { "\\n" };
                string replacement = string.Empty;

                // With null or empty WhatsNew the replacement stays empty, so the toast still
                // shows the What's New heading with nothing under it. RemoveEmptyEntries drops the
                // empty pieces left by leading, trailing or doubled separators.
                if (!string.IsNullOrEmpty(e.Version.WhatsNew))
                {
                    foreach (string line in e.Version.WhatsNew.NullToEmptyString().Split(splitter, StringSplitOptions.RemoveEmptyEntries))
                    {
                        replacement += string.Format(" - {0}\n", line);
                    }
                }

                // Request code 0 with OneShot means this pending intent can be sent only once, so
                // the notification's tap opens the file URL a single time.
                PendingIntent pendingIntent = PendingIntent.GetActivity(context, 0, intent, PendingIntentFlags.OneShot);

                // The toast formats the release date with its default ToString, while the inbox
                // line below uses ToShortDateString, so the two can show the date differently.
                Android.Widget.Toast.MakeText(context,string.Format("Update available: {0}" +
                                                "\n  Released: {1}" +
                                                "\n  What's New:\n {2}",
                                                e.Version.Version,
                                                e.Version.ReleaseDate,
                                                replacement), Android.Widget.ToastLength.Short).Show();

                // SetAutoCancel removes the notification when the user taps it; the content intent
                // is the one-shot view intent built above.
                Android.App.Notification.Builder builder = new Android.App.Notification.Builder(context)
                            .SetAutoCancel(true)
                            .SetContentTitle("Evtetro Warehouse 100 Update")
                            .SetContentText(string.Format("Update available: {0}", e.Version.Version))
                            .SetSmallIcon(Resource.Mipmap.appicon)
                            .SetContentIntent(pendingIntent);

                // The expanded inbox view lists the release date, then a heading and one bullet
                // line per WhatsNew piece, built the same way as the toast text.
                Android.App.Notification.InboxStyle style = new Android.App.Notification.InboxStyle();
                style.AddLine(string.Format("Released: {0}", e.Version.ReleaseDate.ToShortDateString()));

                if (!string.IsNullOrEmpty(e.Version.WhatsNew))
                {
                    style.AddLine(string.Format("What's New: "));

                    foreach (string line in e.Version.WhatsNew.NullToEmptyString().Split(splitter, StringSplitOptions.RemoveEmptyEntries))
                    {
                        style.AddLine(string.Format(" - {0}", line));
                    }
                }


                builder.SetStyle(style);
                builder.SetLargeIcon(BitmapFactory.DecodeResource(Xamarin.Forms.Forms.Context.Resources, Resource.Mipmap.appicon));

                // Build the notification:
                Android.App.Notification notification = builder.Build();

                // Get the notification manager:
                var notificationManager = context.GetSystemService(Android.Content.Context.NotificationService) as NotificationManager;

                // Publish the notification:
                const int notificationId = 47202;
                // Notify with a fixed id replaces any notification already posted under that id,
                // so repeated checks update one entry instead of stacking new ones.
                notificationManager.Notify(notificationId, notification);
            }
        }

        //Overloaded version of the RunApp, Used to re-load apps that are already registered (i.e. for resuming from suspend)
        public async Task RunApplication(EvtetroApplication application, bool resume = false, string firstValue = "")
        {
            //announce app title
            await DesktopClient.SpeakTextAsync(application.Title);
            
            //register app if not already registered (needed for new instance)
            if (!DesktopClient.Applications.ContainsKey(application.Key))
            {
                // Registration by key runs only when Applications lacks the key; the passed
                // object, not any registered instance, becomes current afterwards.
                RegisterApps(application.Key);
            }

            // add passed in app object either to stack or as current app
            if (DesktopClient.CurrentApplication != null)
            {
                // With resume set the outgoing app is not pushed on AppDeck; with no current app
                // there is nothing to save either way.
                if (!resume)
                {
                    DesktopClient.AppDeck.Push(DesktopClient.CurrentApplication);
                }

            }


            DesktopClient.CurrentApplication = application;

            if (!resume)
            {
                // Init runs only for a fresh launch, with an empty first field name and
                // firstValue; a resumed app is pushed with its state as it was.
                DesktopClient.CurrentApplication.Init(string.Empty, firstValue);
            }           

            EvtetroApplication app = DesktopClient.CurrentApplication;
            //launch app page
            try
            {

                // An empty back-button title is set on this page before the app page is pushed. A
                // push failure is only written to the console.
                NavigationPage.SetBackButtonTitle(this, "");
                await Navigation.PushAsync(app);

            }
            catch (Exception e)
            {
                Console.WriteLine("Error pushing app {0}: {1}", DesktopClient.CurrentApplication.Key, e.Message);

            }

            // Runs after the push attempt whether it succeeded or not, with the new
            // CurrentApplication already in place.
            await UpdateApplicationViewAsync(string.Empty,false);

        }





        /// <summary>
        /// Starts an application after a launcher button it has been pressed.
        /// </summary>
        /// <param name="appKey">The application key.</param>   
        public async Task RunApplication(string appKey, string firstFieldName = "", string firstFieldValue = "", bool resume = false, bool useNewInstance = true)
        {
            // only allow a user to login once per session
            if (appKey == "Login" && !string.IsNullOrEmpty(DeviceSettings.CurrentUser.UserCode) && DeviceSettings.CurrentUser.LoggedIn == true)
            {
                // Asking for Login while a user with a non-empty code is logged in acts as a
                // logout instead of a second login. The display name falls back to the user code
                // when Name is empty, and is read before CurrentUser is replaced by a blank MFUser
                // below.
                string name = DeviceSettings.CurrentUser.Name.EmptyStringToNull() ?? DeviceSettings.CurrentUser.UserCode;

                bool logoffSuccess = await DesktopClient.LogoffSageUser();

                // Offline, the logoff result is overridden to success so the local session ends
                // regardless. Live, a failed logoff skips the reset and falls through to the
                // normal launch path for Login.
                if (DesktopClient.AppHeaderModel.IsLiveMode == false)
                {
                    logoffSuccess = true;
                }

                if (logoffSuccess == true)
                {
                    DeviceSettings.CurrentUser.LoggedIn = false;
                    DesktopClient.LoginPerformed = false;
                    DeviceSettings.CurrentUser = new MFUser();

                    if (DesktopClient.activeTextBox != null)
                    {
                        DesktopClient.activeTextBox.Handled = true; // to clear textbox.
                    }

                    //clear cached apps on login page
                    foreach (KeyValuePair<string, EvtetroApplication> kvp in DesktopClient.Applications.Where(a => a.Key != "Launcher").ToArray())
                    {
                        // The cached apps are copied with ToArray before removal because removing
                        // from a dictionary while enumerating it throws. Only the Launcher entry
                        // survives, so every other key must be registered again on its next
                        // launch.
                        DesktopClient.Applications.Remove(kvp.Key);
                    }

                    await DesktopClient.SpeakTextAsync(string.Format("{0} has been logged out!", name));
                    // The logout path ends here without pushing a page; CloseApplication runs only
                    // after the spoken message has been awaited.
                    CloseApplication();
                    return;
                }

            }


            // Offline, any key outside the IsOfflineModeAllowed list is refused with a warning
            // before any cache, stack or current-app change.
            if (!DesktopClient.AppHeaderModel.IsLiveMode && !IsOfflineModeAllowed(appKey))
            {
                await DesktopClient.ShowMessageBoxAsync("Warning", "Application is not configured to work in OFFLINE mode");
                return;
            }


            //check for new instance of current app, removes old instance if so (needed for main menu buttons)
            if (DesktopClient.Applications.ContainsKey(appKey))
            {
                // Asking for the app that is already current, compared case-insensitively, returns
                // at once, so repeated taps on one launcher button do not stack duplicates.
                if (DesktopClient.CurrentApplication != null && appKey.Equals(DesktopClient.CurrentApplication.Key, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                // With useNewInstance true, the default, the cached instance is dropped so the key
                // is registered again below; with false the cached instance is reused and still
                // gets Init unless resume is set.
                if (useNewInstance)
                {
                    DesktopClient.Applications.Remove(appKey);
                }
            }

            //register app if not already registered (needed for new instance)
            if (!DesktopClient.Applications.ContainsKey(appKey))
            {
                // Runs both for keys never seen and for keys just removed above.
                RegisterApps(appKey);
            }

            //if we have current application set and were not loading back button instance
            if (DesktopClient.CurrentApplication != null)
            {
                // The outgoing app is saved on AppDeck before CurrentApplication changes, unless
                // resume is set.
                if (!resume)
                {
                    DesktopClient.AppDeck.Push(DesktopClient.CurrentApplication);
                }

            }

            // When the key is in Applications after registration, its instance becomes current and
            // gets Init with the passed field name and value unless resuming.
            if (DesktopClient.Applications.ContainsKey(appKey))
            {

                DesktopClient.CurrentApplication = DesktopClient.Applications[appKey];

                if (!resume)
                {
                    DesktopClient.CurrentApplication.Init(firstFieldName, firstFieldValue);
                }

            }
            else if (DesktopClient.CurrentApplication.Key == "PrintPrepare")
            {
                // When the key is still not registered, CurrentApplication stays the previous app;
                // only a previous app keyed PrintPrepare is re-initialised here, and whatever is
                // current is then announced and pushed.
                DesktopClient.CurrentApplication.Init(firstFieldName, firstFieldValue);

            }

            // Unlike the object overload, the title is spoken after the current app is chosen, so
            // it names the page actually pushed.
            EvtetroApplication app = DesktopClient.CurrentApplication;

            //announce app title
            await DesktopClient.SpeakTextAsync(app.Title);
            
                try
                {
                    NavigationPage.SetBackButtonTitle(this, "");
                    // Push failures are logged with the current key and the exception message
                    // only, then ignored.
                    await Navigation.PushAsync(app);

                }
                catch (Exception e)
                {
                    Console.WriteLine("Error pushing app {0}: {1}", DesktopClient.CurrentApplication.Key, e.Message);

                }



            // The view refresh follows the push regardless of its outcome.
            await UpdateApplicationViewAsync(string.Empty, false);
        }

        /// <summary>
        /// Check for allowed offline apps, evaluate and see if key is there.
        /// </summary>
        private bool IsOfflineModeAllowed(string key)
        {
            // Every listed key falls through to the one case that sets allow. Matching is exact
            // and case-sensitive: "Receiving" returns true, while "receiving" or "LaborTracking"
            // returns false. Login, Settings and Launcher are listed, so those can still be opened
            // offline; none of the keys the home grid buttons pass appear here.
            bool allow = false;

            switch (key)
            {
                case "Login":
                case "Settings":
                case "Launcher":
                case "Inquiry":
                case "InventoryAdjustments":
                case "InventoryAdjustmentsReview":
                case "Transfers":
                case "TransfersReview":
                case "ValleyInventoryIssues":
                case "InventoryIssues":
                case "InventoryIssuesReview":
                case "QuickPicking":
                case "ItemAlias":
                case "PhysicalCount":
                case "PhysicalCountReview":
                case "PhysicalCountByBin":
                case "PhysicalCountByBinReview":
                case "Receiving":
                case "ReceivingByItem":
                case "InventoryReceipt":
                case "InventoryReceiptReview":
                case "PurchaseOrderReview":
                case "Shipping":
                case "ShippingReview":
                case "Invoicing":
                case "InvoicingReview":
                case "SalesOrderEntry":
                case "JobIssues":

                    allow = true;

                    break;
            }

            return allow;

        }


        /// <summary>
        /// Replaces the home grid with an empty 6 by 6 grid of equal star rows and columns,
        /// attached at column 0, row 2 of _homeGrid. Removal failures are swallowed; unlike the
        /// standard screen it adds no buttons and leaves _lastButton as it was.
        /// </summary>
        private void ShowServiceHomeAppScreen()
        {

            try
            {
                if (_grid != null)
                {
                    _homeGrid.Children.Remove(_grid);
                }

            }
            catch (Exception e)
            {
                //do nothing;
            }

            _grid = new Xamarin.Forms.Grid
            {
                VerticalOptions = Xamarin.Forms.LayoutOptions.Fill,

                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                },

                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },

                },

                RowSpacing = 5

            };


            try
            {
                // The background image removal has its own try block, so if it throws the
                // exception is ignored and the grid is still added.
                _homeGrid.Children.Remove(_backgroundImage);
            }
            catch (Exception e)
            {

            }

            _homeGrid.Children.Add(_grid, 0, 2);
          
        }

        /// <summary>
        /// Removes the current grid, ignoring any exception, before building the standard screen;
        /// ShowStdHomeAppScreen does not remove an earlier _grid itself, so this step keeps only
        /// one grid attached.
        /// </summary>
        private void ShowHomeAppScreen()
        {
            try
            {
                if (_grid != null)
                {
                    _homeGrid.Children.Remove(_grid);
                }
                
            }
            catch (Exception e)
            {
                //do nothing;
            }

            ShowStdHomeAppScreen();

        }

        /// <summary>
        /// This screen shows if the Manufacturing layout is active.
        /// </summary>
        private void ShowStdHomeAppScreen()
        {
            // _lastButton is reset to 0 before any AddButton call below.
            _lastButton = 0;

            _grid = new Xamarin.Forms.Grid
            {
                VerticalOptions = Xamarin.Forms.LayoutOptions.Fill,

                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                },

                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                },
                
                RowSpacing = 5,
                ColumnSpacing = 0
            };

            // The version picks which key set the six buttons launch: 6.1 or higher gives
            // MaterialIssues, LaborTracking, MaterialCompletion, StatusChange, TimeEntry and
            // MaterialAutoIssue; lower gives PartsUsage, LaborEntry, MakeToStock, StatusUpdate,
            // TimeCard and AutoIssue. As doubles 6.10 and 6.1 are equal, so a version converting
            // to 6.1 passes. Both sets share images and profile flags.
            if (DeviceSettings.Setup.SageVersion.VersionToDouble() >= 6.10)
            {
                // Each command ignores its parameter and passes an empty first field name and
                // value; Enabled follows the matching profile permission.
                EvtetroImageButton button = new EvtetroImageButton()
                {
                    Text = "Material Issues",
                    Source = "Parts_Usage.png",
                    FontSize = GridButtonFontSize,
                    Command = new Command(task => DesktopClient.RunApplication("MaterialIssues", "", "")),
                    Enabled = DeviceSettings.CurrentProfile.AllowPartsUsageActivities
                };
                AddButton(button);

                EvtetroImageButton button2 = new EvtetroImageButton()
                {
                    Text = "Labor Tracking",
                    Source = "Labor_Entry.png",
                    FontSize = GridButtonFontSize,
                    Command = new Command(task => DesktopClient.RunApplication("LaborTracking", "", "")),
                    Enabled = DeviceSettings.CurrentProfile.AllowLaborEntryActivities
                };
                AddButton(button2);

                // Three buttons size their text from the Label named size, Small on phones and
                // Medium elsewhere; the rest use GridButtonFontSize.
                EvtetroImageButton button3 = new EvtetroImageButton()
                {
                    Text = "Material Completion",
                    FontSize = Device.GetNamedSize(Device.Idiom == TargetIdiom.Phone ? NamedSize.Small : NamedSize.Medium, typeof(Label)),
                    Source = "MakeToStock.png",
                    Command = new Command(task => DesktopClient.RunApplication("MaterialCompletion", "", "")),
                    Enabled = DeviceSettings.CurrentProfile.AllowMakeToStockActivities
                };
                AddButton(button3);

                EvtetroImageButton button4 = new EvtetroImageButton()
                {
                    Text = "Status Change",
                    FontSize = Device.GetNamedSize(Device.Idiom == TargetIdiom.Phone ? NamedSize.Small : NamedSize.Medium, typeof(Label)),
                    Source = "status_update.png",
                    Command = new Command(task => DesktopClient.RunApplication("StatusChange", "", "")),
                    Enabled = DeviceSettings.CurrentProfile.AllowStatusUpdateActivities
                };
                AddButton(button4);

                EvtetroImageButton button5 = new EvtetroImageButton()
                {
                    Text = "Time Entry",
                    FontSize = Device.GetNamedSize(Device.Idiom == TargetIdiom.Phone ? NamedSize.Small : NamedSize.Medium, typeof(Label)),
                    Source = "Time_Card.png",
                    Command = new Command(task => DesktopClient.RunApplication("TimeEntry", "", "")),
                    Enabled = DeviceSettings.CurrentProfile.AllowTimeCardActivities
                };
                AddButton(button5);

                EvtetroImageButton button6 = new EvtetroImageButton()
                {
                    Text = "Material Auto Issue",
                    Source = "AutoIssue.png",
                    FontSize = GridButtonFontSize,
                    Command = new Command(task => DesktopClient.RunApplication("MaterialAutoIssue", "", "")),
                    Enabled = DeviceSettings.CurrentProfile.AllowMaterialAutoIssueActivities
                };
                AddButton(button6);
            }
            else

            {
                EvtetroImageButton button = new EvtetroImageButton()
                {
                    Text = "Parts Usage",
                    Source = "Parts_Usage.png",
                    FontSize = GridButtonFontSize,
                    Command = new Command(task => DesktopClient.RunApplication("PartsUsage", "", "")),
                    Enabled = DeviceSettings.CurrentProfile.AllowPartsUsageActivities
                };
                AddButton(button);

                EvtetroImageButton button2 = new EvtetroImageButton()
                {
                    Text = "Labor Entry",
                    Source = "Labor_Entry.png",
                    FontSize = GridButtonFontSize,
                    Command = new Command(task => DesktopClient.RunApplication("LaborEntry", "", "")),
                    Enabled = DeviceSettings.CurrentProfile.AllowLaborEntryActivities
                };
                AddButton(button2);

                EvtetroImageButton button3 = new EvtetroImageButton()
                {
                    Text = "Make To Stock",
                    FontSize = Device.GetNamedSize(Device.Idiom == TargetIdiom.Phone ? NamedSize.Small : NamedSize.Medium, typeof(Label)),
                    Source = "MakeToStock.png",
                    Command = new Command(task => DesktopClient.RunApplication("MakeToStock", "", "")),
                    Enabled = DeviceSettings.CurrentProfile.AllowMakeToStockActivities
                };
                AddButton(button3);

                EvtetroImageButton button4 = new EvtetroImageButton()
                {
                    Text = "Status Update",
                    FontSize = Device.GetNamedSize(Device.Idiom == TargetIdiom.Phone ? NamedSize.Small : NamedSize.Medium, typeof(Label)),
                    Source = "status_update.png",
                    Command = new Command(task => DesktopClient.RunApplication("StatusUpdate", "", "")),
                    Enabled = DeviceSettings.CurrentProfile.AllowStatusUpdateActivities
                };
                AddButton(button4);

                EvtetroImageButton button5 = new EvtetroImageButton()
                {
                    Text = "Time Card",
                    FontSize = Device.GetNamedSize(Device.Idiom == TargetIdiom.Phone ? NamedSize.Small : NamedSize.Medium, typeof(Label)),
                    Source = "Time_Card.png",
                    Command = new Command(task => DesktopClient.RunApplication("TimeCard", "", "")),
                    Enabled = DeviceSettings.CurrentProfile.AllowTimeCardActivities
                };
                AddButton(button5);

                EvtetroImageButton button6 = new EvtetroImageButton()
                {
                    Text = "Auto Issue",
                    Source = "AutoIssue.png",
                    FontSize = GridButtonFontSize,
                    Command = new Command(task => DesktopClient.RunApplication("AutoIssue", "", "")),
                    Enabled = DeviceSettings.CurrentProfile.AllowMaterialAutoIssueActivities
                };
                AddButton(button6);
            }

            // Messaging is kept in the ButtonMessaging field rather than a local, and its command
            // awaits ShowConversationsPage instead of launching an app by key.
            ButtonMessaging = new EvtetroImageButton()
            {
                Text = "Messaging",
                Source = "new_message.png",
                FontSize = GridButtonFontSize,
                Command = new Command(async task => await ShowConversationsPage()),
                Enabled = DeviceSettings.CurrentProfile.AllowEnterpriseMessagingActivities
            };
            AddButton(ButtonMessaging);

            // SetButtonsForOffline runs only after all seven buttons have been added through
            // AddButton.
            SetButtonsForOffline();

            try
            {
                // Removal and add share one try block: if removing the background throws, the add
                // is skipped and the new grid stays detached.
                _homeGrid.Children.Remove(_backgroundImage);
                _homeGrid.Children.Add(_grid, 0, 2);
            }
            catch (Exception e)
            {

            }
        }


        /// <summary>
        /// Each call builds a new InventoryForm and pushes it with the back-button title Back,
        /// unlike the empty title used for app launches. Push failures are written with the full
        /// exception text and ignored.
        /// </summary>
        private async Task ShowInventoryAppScreen()
        {
            var inventoryForm = new Forms.InventoryForm();
            

            try
            {
                NavigationPage.SetBackButtonTitle(this, "Back");
                await Navigation.PushAsync(inventoryForm);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Same pattern as the inventory screen, with a new PhysicalCountsForm per call.
        /// </summary>
        private async Task ShowPhysicalCountAppScreen()
        {
            var physicalCountsForm = new Forms.PhysicalCountsForm();

            try
            {
                NavigationPage.SetBackButtonTitle(this, "Back");
                await Navigation.PushAsync(physicalCountsForm);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

        }

        /// <summary>
        /// Same pattern as the inventory screen, with a new TransfersForm per call.
        /// </summary>
        private async Task ShowTransferAppScreen()
        {
            var transfersForm = new TransfersForm();

            try
            {
                NavigationPage.SetBackButtonTitle(this, "Back");
                await Navigation.PushAsync(transfersForm);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

        }

        /// <summary>
        /// Same pattern as the inventory screen, with a new POForm per call.
        /// </summary>
        private async Task ShowPOAppScreen()
        {
            var poForm = new Forms.POForm();

            try
            {
                NavigationPage.SetBackButtonTitle(this, "Back");
                await Navigation.PushAsync(poForm);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
    }
}
