/*
 * Keeps the main page's input panels and action-button icons in step with the current field of
 * DesktopClient.CurrentApplication, and refreshes the view through UpdateApplicationView after
 * icon changes. It also polls the server for the user's import status, shows it in the app header
 * and can offer to open the in-process list. Device identity is built from the Wi-Fi hardware
 * address: MacAddress reads it, DeviceIdNoName strips the colons and stores it in secure storage
 * and shared preferences, and DeviceId appends the build user and model. Most members read the
 * shared static state on DesktopClient and DeviceSettings, so they assume an application and a
 * current field are already loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

using Android.Content;
using Android.Media;
using Android.Net.Wifi;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using ImageCircle.Forms.Plugin.Abstractions;
using Java.Net;

using Newtonsoft.Json;

using Plugin.CurrentActivity;

using Xamarin.Forms;

using Command = Xamarin.Forms.Command;

namespace Evtetro.WMS.Desktop
{
    using DataAccess;
    using Properties;
    using ScannerHardware;
    using Services;
    using Views;
    using Xamarin.Essentials;

    using RefreshType = Services.DeviceSettings.RefreshType;

    public partial class MainForm : ContentPage, ISynchronizeInvoke
    {
        internal static readonly string TITLE = "Sage Shop Floor";
        internal static readonly string LOGO = "white_onblack_logo_ssf.png";

        /// <summary>
        /// Minimal IAsyncResult whose state, wait handle and completion flag are set by whoever
        /// creates it; CompletedSynchronously is always false.
        /// </summary>
        private class AsyncResult : IAsyncResult
        {
            #region Implementation of IAsyncResult

            public object AsyncState { get; set; }

            public WaitHandle AsyncWaitHandle { get; set; }

            public bool CompletedSynchronoubacksly => IsCompleted;

            public bool IsCompleted { get; set; }

            public bool CompletedSynchronously => false;

            #endregion Implementation of IAsyncResult
        }

        /// <summary>
        /// Describes a tool button by name, sort priority and whether it belongs to the context
        /// actions.
        /// </summary>
        private class toolButton
        {
            public string Name { get; set; }
            public int Priority { get; set; }
            public bool IsContextAction { get; set; }
        }

        /// <summary>
        /// Copies the named field's state onto its InputPanel, whose StyleId is "panel" plus the
        /// field name. It does nothing if there is no such field, no such panel, or the field is
        /// hidden. Every child of TableListView must be an InputPanel, because the lookup casts
        /// each child it tests.
        /// </summary>
        public void UpdatePanelTextBox(string name)
        {
            var field = DesktopClient.CurrentApplication.Fields.FirstOrDefault(f => f.Name == name);
            if (field != null)
            {
                var panel = DesktopClient.CurrentApplication.TableListView.Children.FirstOrDefault(p => ((InputPanel)p).StyleId == "panel" + field.Name);
                if (panel == null)
                {
                    return;
                }

                // Finds the first non-null action named "Enter"; its doAction becomes the default
                // proceed command for an editable panel.
                var tbProceed = field.Actions.Where(a => a != null).FirstOrDefault(x => x.Name == "Enter") != null ? field.Actions.Where(a => a != null).First(x => x.Name == "Enter").doAction : null;

                if (field.Visible)
                {
                    if (!field.ReadOnly)
                    {
                        var tb = panel as InputPanel;
                        tb.IsEnabled = !field.ReadOnly;
                        tb.IsWidePrompt = field.IsWidePrompt;
                        // Handled is forced true while Text is assigned and then restored. Code
                        // that checks this flag therefore treats the programmatic update as
                        // already handled.
                        var bHandled = tb.TextField.Handled;
                        tb.TextField.Handled = true;
                        tb.Text = field.Text;
                        tb.TextField.Handled = bHandled;
                        tb.ReadAsChars = field.ReadAsChars;
                        tb.ReadString = field.ReadString;
                        tb.Label = field.LabelValue;
                        tb.Name = field.Name;
                        // Unsubscribing before subscribing keeps a single handler per event, so
                        // calling this method again for the same field does not stack duplicate
                        // focus handlers.
                        tb.GotFocus -= field.TextGotFocus;
                        tb.LostFocus -= field.TextLostFocus;
                        tb.GotFocus += field.TextGotFocus;
                        tb.LostFocus += field.TextLostFocus;
                        tb.TouchAction = field.TouchAction;
                        tb.IsFullWidthTextbox = field.IsFullWidthTextbox;

                        // The Enter command is installed only when the panel has no DoAction yet,
                        // so an existing command survives later refreshes.
                        if (tbProceed != null && tb.DoAction == null)
                        {
                        
                            tb.DoAction = new Command(() =>
                            {
                                DesktopClient.ProceedInput(tbProceed);
                            });

                        }

                        // A field TouchAction always replaces DoAction, including the Enter
                        // command set just above.
                        if (field.TouchAction != null)
                        {
                            tb.DoAction = new Command(() => { field.TouchAction(); });

                        }

                        tb.NumericOnly = field.NumericOnly;

                        // Any field whose name contains "Quantity", such as "PickQuantity", is
                        // forced numeric-only even if the field says otherwise.
                        if (field.Name.Contains("Quantity"))
                        {
                            tb.NumericOnly = true;
                        }

                        // The lookup command is the first non-null action whose lowercased name
                        // contains "lookup", so "ItemLookup" matches. Like the Enter command, it
                        // is only assigned when the panel has none yet.
                        var lookup = field.Actions.FirstOrDefault(a => a != null && a.Name.ToLower().Contains("lookup"));
                        if (lookup != null && tb.LookupAction == null)
                        {
                            tb.LookupAction = new Command(() => { lookup.doAction(); });
                        }

                        field.InputPanelCell = tb;
                    }
                    else
                    {
                        // A read-only field is enabled only if it is focusable. Its lookup and
                        // proceed commands are cleared, so a panel reused from an editable state
                        // loses them.
                        var tb = panel as InputPanel;
                        tb.IsEnabled = !field.ReadOnly && field.Focusable;
                        tb.IsWidePrompt = field.IsWidePrompt;
                        tb.Text = field.Text;
                        // The switch state is copied only for fields that have a switch; other
                        // panels keep their current IsSwitched value.
                        if (field.HasSwitch)
                        {
                            tb.IsSwitched = field.ValueAsBoolean;
                        }

                        tb.Label = field.LabelValue;
                        tb.LookupAction = null;
                        tb.NumericOnly = field.NumericOnly;
                        tb.DoAction = null;
                        tb.ReadAsChars = field.ReadAsChars;
                        tb.ReadString = field.ReadString;
                        tb.TouchAction = field.TouchAction;
                        tb.IsFullWidthTextbox = field.IsFullWidthTextbox;
                        field.InputPanelCell = tb;
                    }
                }

            }


        }

        /// <summary>
        /// Opens the soft keyboard for the text box DesktopClient tracks as active; it does nothing
        /// when none is active.
        /// </summary>
        public void ShowKeyboard()
        {
            if (DesktopClient.activeTextBox != null)
            {
                DesktopClient.activeTextBox.ShowKeyboard();
            }
        }

        /// <summary>
        /// The flag is not read; the call only redraws the application view.
        /// </summary>
        public void SetForScanEach(bool isScanEach)
        {
            UpdateApplicationView("", false);
            return;
        }

        /// <summary>
        /// Like SetForScanEach, this ignores its flag and just redraws the application view.
        /// </summary>
        public void SetForScrap(bool isScrapSelected)
        {
            UpdateApplicationView("", false);
            return;
        }

        /// <summary>
        /// Lights or dims the first context action on the current field whose name contains "QOH",
        /// then redraws. It does nothing on the Login application, when there is no current field,
        /// or when no such action exists.
        /// </summary>
        public void SetForExceedQOH(bool isExceedAllowed)
        {
            if ((DesktopClient.CurrentApplication != null) && (DesktopClient.CurrentApplication.Key != "Login"))
            {
                if ((DesktopClient.CurrentApplication.CurrentField != null))
                {
                    if ((DesktopClient.CurrentApplication.CurrentField.ContextActions.Count > 0))
                    {
                        if (
                            DesktopClient.CurrentApplication.CurrentField.ContextActions.Any(
                                a => ((a != null) && a.Name.Contains("QOH"))))
                        {
                            var qohButton =
                                DesktopClient.CurrentApplication.CurrentField.ContextActions.FirstOrDefault(
                                    a => ((a != null) && a.Name.Contains("QOH")));
                            qohButton.Background = isExceedAllowed
                                                       ? Properties.Resources.Action_Button_On
                                                       : Properties.Resources.Action_Button_Off;
                            UpdateApplicationView("", false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies only in the Shipping application. On the Item field, the first action containing
        /// "Pallet" gets the pallet image. On the Pallet field, the first action containing "Item"
        /// gets the box image. The view is redrawn whenever the current field has any actions, even
        /// if no button matched.
        /// </summary>
        public void SwitchItemPalletIcon(bool usePallet)
        {
            if ((DesktopClient.CurrentApplication != null) && (DesktopClient.CurrentApplication.Key == "Shipping"))
            {
                if ((DesktopClient.CurrentApplication.CurrentField != null))
                {
                    if ((DesktopClient.CurrentApplication.CurrentField.Actions.Count > 0))
                    {
                        if (DesktopClient.CurrentApplication.CurrentField.Name.Equals("Item"))
                        {
                            var button =
                                DesktopClient.CurrentApplication.CurrentField.Actions.FirstOrDefault(
                                    a => ((a != null) && a.Name.Contains("Pallet")));
                            if (button != null)
                            {
                                button.Background = Properties.Resources.Tool_Pallet;
                            }
                        }

                        if (DesktopClient.CurrentApplication.CurrentField.Name.Equals("Pallet"))
                        {
                            var button =
                                DesktopClient.CurrentApplication.CurrentField.Actions.FirstOrDefault(
                                    a => ((a != null) && a.Name.Contains("Item")));
                            if (button != null)
                            {
                                button.Background = Properties.Resources.Tool_Box;
                            }
                        }

                        UpdateApplicationView("", false);
                    }
                }
            }
        }

        /// <summary>
        /// The check requires an action named exactly "UOM", then takes the first action whose name
        /// contains "UOM". True shows the TRAY image and text, false shows EACH. No redraw is
        /// triggered here.
        /// </summary>
        public void SwitchUOMBtnIcon(bool stdUOM)
        {
            if (DesktopClient.CurrentApplication != null)
            {
                if ((DesktopClient.CurrentApplication.CurrentField != null))
                {
                    if (DesktopClient.CurrentApplication.CurrentField.Actions.Any(a => a.Name.Equals("UOM")))
                    {
                        var btn =
                            DesktopClient.CurrentApplication.CurrentField.Actions.First(
                                a => a.Name.Contains("UOM"));
                        if (btn != null)
                        {
                            btn.Background = stdUOM ? Properties.Resources.TRAY : Properties.Resources.EACH;
                            btn.ButtonText = stdUOM ? "TRAY" : "EACH";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks for an action named exactly "Input" and updates the first one containing "Input".
        /// True gives it the PO image and text, false gives it ASN.
        /// </summary>
        public void SetASN2POIcon(bool useASN)
        {
            if (DesktopClient.CurrentApplication != null)
            {
                if ((DesktopClient.CurrentApplication.CurrentField != null))
                {
                    if (DesktopClient.CurrentApplication.CurrentField.Actions.Any(a => a.Name.Equals("Input")))
                    {
                        var btn =
                            DesktopClient.CurrentApplication.CurrentField.Actions.First(
                                a => a.Name.Contains("Input"));
                        if (btn != null)
                        {
                            btn.Background = useASN ? Properties.Resources.Tool_PO : Properties.Resources.Tool_ASN;
                            btn.ButtonText = useASN ? "PO" : "ASN";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same TRAY/EACH toggle as SwitchUOMBtnIcon, but the caller may supply the image for the
        /// TRAY state. A null icon falls back to the TRAY resource; the EACH state always uses the
        /// EACH resource.
        /// </summary>
        public void SwitchUOMBtnIconRevers(bool stdUOM, Xamarin.Forms.Image icon = null)
        {
            if (DesktopClient.CurrentApplication != null)
            {
                if ((DesktopClient.CurrentApplication.CurrentField != null))
                {
                    if (DesktopClient.CurrentApplication.CurrentField.Actions.Any(a => a.Name.Equals("UOM")))
                    {
                        var btn =
                            DesktopClient.CurrentApplication.CurrentField.Actions.First(
                                a => a.Name.Contains("UOM"));
                        if (btn != null)
                        {
                            if (icon == null)
                            {
                                icon = Properties.Resources.TRAY;
                            }

                            btn.ButtonText = stdUOM ? "TRAY" : "EACH";
                            btn.Background = stdUOM ? icon : Properties.Resources.EACH;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the status query on the thread pool and returns immediately. bStatusInCheck
        /// suppresses overlapping background checks, but a call with informUser set runs
        /// regardless.
        /// </summary>
        public void GetUserImportStatus(bool skipSecondCheck = false, bool informUser = false)
        {
            try
            {
                Task.Run(
                    async () =>
                        {
                            if (bStatusInCheck && !informUser)
                            {
                                return;
                            }

                            bStatusInCheck = true;
                            // Both query parameters come from DeviceSettings, so a user must be
                            // logged in. Int32Value carries the unsent header count and Int64Value
                            // the rejected record count, but only when BooleanValue is true.
                            var response =
                                await
                                DesktopClient.GetJsonResponseAsync(
                                    $"Utilities/GetUserImportStatus?companyCode={DeviceSettings.CurrentCompanyCode}&userId={DeviceSettings.CurrentUser.UserCode}");
                            if (response != null && response.BooleanValue)
                            {
                                // For example, 3 unsent and 1 rejected give the header text
                                // "Unsent: 3" and "Rejected: 1" on two lines.
                                var stat = $"Unsent: {response.Int32Value} \nRejected: { response.Int64Value}";
                                DesktopClient.AppHeaderModel.ImportStatus = stat;
                                if (informUser)
                                {
                                    // The dialog must be shown from the UI thread, so it is
                                    // marshalled there from the background task.
                                    Device.BeginInvokeOnMainThread(async () => await ShowUserStatus(response));
                                }
                            }

                            // Unless skipped, the status is queried once more after 30 seconds and
                            // the header is updated again, without any dialog.
                            if (!skipSecondCheck)
                            {
                                await Task.Delay(30000).ContinueWith(
                                    async t =>
                                        {
                                            response =
                                                await
                                                DesktopClient.GetJsonResponseAsync(
                                                    $"Utilities/GetUserImportStatus?companyCode={DeviceSettings.CurrentCompanyCode}&userId={DeviceSettings.CurrentUser.UserCode}");
                                            if (response != null && response.BooleanValue)
                                            {
                                                var stat =
                                                    $"Unsent: {response.Int32Value} \nRejected: { response.Int64Value}";
                                                DesktopClient.AppHeaderModel.ImportStatus = stat;
                                            }
                                        });
                            }

                            bStatusInCheck = false;
                            return;
                        });
            }
            catch (Exception)
            {
                bStatusInCheck = false;
            }
        }

        /// <summary>
        /// Shows the unsent and rejected counts with pluralised nouns; for example, 1 and 2 read "1
        /// header" and "2 records". Any result other than DialogResult.Yes opens the "InProcess"
        /// application.
        /// </summary>
        public async Task ShowUserStatus(ResponseSet response)
        {
            var pos = new string[] { "Ok", "Show In Process" };
            var mbr = await ShowMessageBoxAsync("Import Status",
                $"You have {response.Int32Value} header{(response.Int32Value == 1 ? "" : "s")} waiting for import, and {response.Int64Value} record{(response.Int64Value == 1 ? "" : "s")} that failed to pass the import process.",
                true, false, false, pos[0], pos[1]);
            if ((mbr != DialogResult.Yes))
            {
                DesktopClient.RunApplication("InProcess");
            }
        }

        /// <summary>
        /// Only the DataMan scanner type has a settings page. The screen is locked before the
        /// Cognex settings page is pushed onto this page's navigation stack.
        /// </summary>
        public async void ScannerSettings()
        {
            if (global::ScannerHardware.ScannerHardware.ScannerType == ScannerType.DataMan)
            {
                DesktopClient.LockScreen();
                var licensePage = new CognexSettings(this.Navigation);
                await Navigation.PushAsync(licensePage, true);
            }
        }

        /// <summary>
        /// Blocks the caller until the secure-storage lookup completes. Running it through Task.Run
        /// means its awaits resume on the thread pool rather than on the caller's context.
        /// </summary>
        public static string GetKeyChainDeviceId(string defaultValue)
        {
            return Task.Run(() => GetKeyChainDeviceIdAsync(defaultValue)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Returns the DeviceId of the first "Evtetro" account that has one, so the first value
        /// ever stored wins and later defaults never replace it. When none exists, defaultValue is
        /// saved and returned. Any storage exception is swallowed and defaultValue is returned
        /// unsaved.
        /// </summary>
        private static async Task<string> GetKeyChainDeviceIdAsync(string defaultValue)
        {
            try
            {
                // Accounts are looked up by a fixed service name. Only the first account that has
                // a DeviceId property is read, and its value is returned unchanged.
                IEnumerable<Account> accs = await SecureStorageAccountStore.FindAccountsForServiceAsync("Evtetro");
                if (accs.Any())
                {
                    var acc = accs.FirstOrDefault(t => t.Properties.ContainsKey("DeviceId"));
                    if (acc != null)
                    {
                        var items = acc.Properties.Where(p => p.Key == "DeviceId");
                        if (items.Any())
                        {
                            return items.First().Value;
                        }
                    }
                }

                // A new account is saved under the same service name, so the next lookup finds
                // this value.
                var newAcc = new Account("Evtetro", new Dictionary<string, string> { { "DeviceId", defaultValue } });
                await SecureStorageAccountStore.SaveAsync(newAcc, "Evtetro");

            }
            catch (Exception)
            {
            }

            return defaultValue;
        }

        /// <summary>
        /// Combines the MAC-based id with the Android build user and model. For example,
        /// "0A1B2C3D4E5F", "builder" and "Pixel" give "0A1B2C3D4E5F:builder Pixel".
        /// </summary>
        public static string DeviceId
        {
            get
            {
                var curu = Build.User;
                var curd = Build.Model;
                var mac = $"{DeviceIdNoName}:{curu} {curd}";
                Console.WriteLine("DeviceSettings.DeviceId {0}", mac);
                return mac;
            }
        }

        /// <summary>
        /// Shared-preferences key under which the computed device id is written.
        /// </summary>
        private static string KEY_DEVICEID = ("anyNameDeviceId");

        /// <summary>
        /// Demo mode returns a fixed id without touching storage. Otherwise the returned value is
        /// the current MAC address with colons removed, computed on every read. Any exception is
        /// logged and the id built so far is returned, possibly empty.
        /// </summary>
        public static string DeviceIdNoName
        {
            get
            {
                if (DesktopClient.DemoMode)
                {
                    return "0011AABB22CC";
                }

                Console.WriteLine("begin DevieIdNoName...");
                string id = string.Empty;
                try
                {
                    // Reads any id previously written to the default shared preferences under
                    // KEY_DEVICEID.
                    ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
                    id = prefs.GetString(KEY_DEVICEID, "");
                    var retrievedmacAddr = GetKeyChainDeviceId(MacAddress.Replace(":", ""));
                    Console.WriteLine("MacAddress: {0}", retrievedmacAddr);
                    if (Build.Fingerprint.Contains("generic"))
                    {
                        id = "EVTETRO-DEVELOPMENT-SIMULATOR";
                    }

                    Console.WriteLine("DeviceId so far... {0}", id);

                    if (id.Contains("Wifi"))
                    {
                        id = string.Empty;
                    }

                    if (id.Contains("SIMULATOR"))
                    {
                        id = string.Empty;
                    }

                    id = string.Empty;

                    // The MAC address is passed to GetKeyChainDeviceId, which saves it if secure
                    // storage has no DeviceId. It is also written to shared preferences, and then
                    // returned. For example, "0A:1B:2C:3D:4E:5F" becomes "0A1B2C3D4E5F". Apply
                    // writes the preference asynchronously, so the call does not wait on disk.
                    if (string.IsNullOrEmpty(id))
                    {
                        id = MacAddress;
                        Console.WriteLine("DeviceId still empty, so using Macaddress...{0}", id);
                        id = id.Replace(":", "");
                        GetKeyChainDeviceId(id);
                        ISharedPreferencesEditor editor = prefs.Edit();
                        editor.PutString(KEY_DEVICEID, id);
                        editor.Apply();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("DeviceIdNoName error: {0}", ex.Message);
                }

                Console.WriteLine("Returning DeviceIdNoName: {0}", id);
                return id;
            }
        }

        /// <summary>
        /// Emulator or test-key builds get a fixed simulator string instead of a hardware address.
        /// Otherwise the address comes from the Wi-Fi connection info, in upper case.
        /// </summary>
        public static string MacAddress
        {
            get
            {
                if ((!string.IsNullOrEmpty(Build.Model) && Build.Model.ToLower().Contains("sdk"))
                    || Build.Tags.Contains("test-keys"))
                {
                    return "EVTETRO-DEVELOPMENT-SIMULATOR";
                }

                var manager =
                    (WifiManager)CrossCurrentActivity.Current.Activity.GetSystemService(Context.WifiService);
                var mac = manager.ConnectionInfo.MacAddress.ToUpper();
                // Newer Android versions return this fixed address when apps cannot read the real
                // one. In that case every network interface is scanned, and the hardware address
                // of interfaces named like "wlan" is used. If several match, the last one with an
                // address wins.
                if (mac == "02:00:00:00:00:00")
                {
                    var w = NetworkInterface.NetworkInterfaces;
                    while (w.HasMoreElements)
                    {
                        var n = w.NextElement().JavaCast<NetworkInterface>();
                        if (n.Name.ToLower().Contains("wlan"))
                        {
                            // BitConverter.ToString yields dash-separated hex such as
                            // "0A-1B-2C-3D-4E-5F", which is converted to the colon form
                            // "0A:1B:2C:3D:4E:5F".
                            var m = n.GetHardwareAddress() == null ? null : BitConverter.ToString(n.GetHardwareAddress());
                            if (!string.IsNullOrWhiteSpace(m))
                            {
                                mac = m.Trim().ToUpper().Replace("-", ":");
                            }
                        }
                    }
                }

                return mac;
            }
        }

        /// <summary>
        /// Asks whether to retry after a setup load failure; answering Yes calls
        /// LoadCompanyData(true). Being async void, any failure inside cannot be awaited by the
        /// caller.
        /// </summary>
        private async void PromptRetryLoadSetup()
        {
            var ans = await DisplayAlert(Title, "Failed to load setup. Try again?", "Yes", "No");
            if (ans)
            {
                LoadCompanyData(true);
            }
        }
    }
}
