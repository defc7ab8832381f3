/*
 * Lets an operator update or roll back the ConnectIt server from the device. Init builds a single
 * Password field. Its Enter action runs UpdateConnectIt, which fetches a manifest from the server
 * and shows Current, Update and Restore rows in a lookup. A chosen row calls KickOffUpdate or
 * KickOffRestore. The code then waits, with the screen locked, until
 * CheckForServer_eventServerStatus or a periodic CheckForUpdateTriggered call ends the wait, and
 * closes the application. Closing resets server checking and unhooks the status handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Properties;
using XLabs.Ioc;
using Evtetro.WMS.Desktop.Services;
using ExtensionMethod = Evtetro.WMS.Desktop.ExtensionMethod;

namespace Evtetro.WMS.Desktop
{
    public class ServiceUpdate : EvtetroApplication
    {
        /// <summary>
        /// Set once a status event reports the server offline during an update wait, so a later
        /// online event counts as the server having come back rather than never having gone down.
        /// </summary>
        private bool _sawOffline;

        /// <summary>
        /// Version captured when this object is constructed; the status handler treats any
        /// difference from a fresh ConnectItVersion() as the operation having finished.
        /// </summary>
        double _currentVersion = DesktopClient.ConnectItVersion();

        /// <summary>
        /// Loop flag for the wait in UpdateConnectIt; cleared just before waiting begins and set by
        /// the status handler or by the periodic trigger check.
        /// </summary>
        private bool _isConnected;
        /// <summary>
        /// Scan-each display is off and there are no application-level actions; the only action
        /// lives on the Password field.
        /// </summary>
        public ServiceUpdate() : base("ConnectIt Updater", "Updater", ApplicationMode.OneByOne)
        {
            this.ShowsScanEach = false;
            this.Actions = new List<FieldAction>();
        }       

        public override async Task Init(string firstField = null, string firstFieldValue = null)
        {
            await base.Init(firstField, firstFieldValue);
            CreateInputFields();

            CurrentField = GetField("Password");

            await Task.Delay(100);

            DesktopClient.ActivateInputFor(CurrentField);
        }

        public void CreateInputFields()
        {
            Fields.Clear();

            Fields = new List<Field>
            {
                #region fields
                new Field
                {
                    Name = "Password",
                    ReadOnly = false,
                    Visible = true,
                    Label = "Password",
                    MaxLength= 16,
                    Actions = new List<FieldAction>
                    {
                        new FieldAction("Enter", Resources.Tool_Enter, PasswordProceed, string.Empty),
                    }
                }
                #endregion
            };
        }

        private void PasswordProceed()
        {
            // The returned task is not awaited, so the action handler returns at once while the
            // update flow carries on.
            PasswordProceedAsync();
        }

    
        private async Task PasswordProceedAsync()
        {
            CurrentField.Value = DesktopClient.activeTextBox.Text;
                //Show Messages for Update and Restore
                await UpdateConnectIt();
        }

        private async Task UpdateConnectIt()
        {
            string operation = "Update";
            string action = "Get";
            string product = "ConnectIt";

            // The query carries the device id, the installed ConnectIt version read from settings,
            // and the product name.
            var urlSuffix = $"?deviceId={DeviceSettings.DeviceId}&version={DesktopClient.GetStringSetting(product)}&product={product}";

            var response = await DesktopClient.GetJsonAsync<ResultsSet<Manifest>>($"{operation}/{action}{urlSuffix}", DeviceSettings.DeviceId, true).ConfigureAwait(true);
            
            // With no response the method returns without closing the application, leaving the
            // Password field in place for another attempt.
            if (response == null)
            {
                return;
            }

            List<Versions> versions = new List<Versions>();
            

            // The Current row is added first with no font colour; choosing it sets no webURL, so
            // the flow falls through to closing the application.
            versions.Add(new Versions {Version = "Current", Details = DesktopClient.GetStringSetting(product)});

            //Returned from server
            if (response.RecordList is null == false && response.RecordList.Any())
            {
                var manifest = response.RecordList[0].CloneJson();

                // Both version strings go through DeNormalizeVersion so they can be compared; the
                // Update row offers the manifest version only when the installed one is lower,
                // otherwise its Details read 'Already Current'.
                var currentVersion = DesktopClient.GetStringSetting(product).DeNormalizeVersion();

                var updateVersion = manifest.version.DeNormalizeVersion();

                if (currentVersion < updateVersion)
                {
                    versions.Add(new Versions { Version = "Update", Details = manifest.version, FONT_COLOR = "Green" });
                }
                else
                {
                    versions.Add(new Versions {Version = "Update", Details = "Already Current", FONT_COLOR = "Green" });
                }

                // Restore shows the manifest's LastVersion, or 'Not Available' when that is null
                // or empty.
                versions.Add(new Versions {Version = "Restore", Details = manifest.LastVersion.EmptyStringToNull() ?? "Not Available", FONT_COLOR = "Red" });

                var voLookupChoice = await DesktopClient.ShowLookupAsync("ConnectIt Maintenance", null, versions.ToSortedBindingList()).ConfigureAwait(true);             

                // A cancelled lookup gives null, and the else branch returns without closing the
                // application.
                if (voLookupChoice is null == false)
                {
                    // The 'Current' check below excludes the 'Already Current' row, so picking it
                    // leaves webURL empty and nothing is started.
                    string webURL = string.Empty;

                    //Update Service
                    if (voLookupChoice.Version == "Update"  && !voLookupChoice.Details.NullToEmptyString().Contains("Current"))
                    {
                        webURL = "KickOffUpdate";

                        DesktopClient.SpeakTextAsync($"Starting update of Connect It server to version {voLookupChoice.Details}");
                    }

                    //Update Restore
                    if (voLookupChoice.Version == "Restore")
                    {
                        webURL = "KickOffRestore";

                        DesktopClient.SpeakTextAsync($"Starting restore of Connect It server back to version {voLookupChoice.Details}");
                    }

                    if (!webURL.IsNullOrEmpty())
                    {
                        // The request is made with lockScreen: true; the only UnlockScreen call in
                        // this method follows the wait loop.
                        var coResult = await DesktopClient.GetJsonResponseAsync($"Update/{webURL}", "Launching update process", lockScreen: true);                        

                        if (coResult is null)
                        {
                            await DesktopClient.ShowMessageBoxAsync("Server Error", "Could not contact the server.  Please try again.");
                            return;
                        }

                        //Service Errored out
                        if (!coResult.BooleanValue)
                        {
                            await DesktopClient.ShowMessageBoxAsync("Server Error", coResult.ErrorDescription.EmptyStringToNull() ?? "Could not perform the requested action.");
                            return;
                        }


                        // Cleared before waiting so the loop below runs until the server is seen
                        // again.
                        _isConnected = false;

                        await DesktopClient.ShowMessageBoxAsync("Process Started", "Please wait for the requested operation to complete and the server show back online before continuing.");

                        GetField("Password").ReadOnly = true;

                        var msg = "Waiting for server update.....Please wait";

                        await DesktopClient.SpeakTextAsync(msg.NullToEmptyString());

                        Resolver.Resolve<Acr.UserDialogs.IUserDialogs>().ShowLoading(msg.NullToEmptyString());

                        // _sawOffline is reset and the handler attached before SetForUpdateCheck,
                        // so every status event of this wait is observed.
                        _sawOffline = false;
                        DesktopClient.CheckForServer.eventServerStatus += CheckForServer_eventServerStatus;
                        DesktopClient.CheckForServer.SetForUpdateCheck();

                        // Fixed 20-second pause before polling starts.
                        await Task.Delay(20000);

                        var test = 0;

                        // Polls every 5 seconds. After 11 polls (about 55 seconds) test exceeds 10
                        // and is reset to 0, and CheckForUpdateTriggered is asked; a false
                        // BooleanValue ends the wait even if no status event arrived.
                        while (!_isConnected)
                        {
                            await Task.Delay(5000);
                            test++;

                            if (test > 10)
                            {
                                test = 0;

                                if ((await DesktopClient.CheckForUpdateTriggered()).BooleanValue == false)
                                {
                                    _isConnected = true;
                                }
                            }
                        }
                        //Enable buttons
                        DesktopClient.UnlockScreen();
                        GetField("Password").ReadOnly = false;
                    }
                }
                else
                {
                    return;
                }
            }
               
            // Reached after an operation finishes, after picking a row that starts nothing, or
            // when the server returned no manifest records.
            DesktopClient.CloseCurrentApplication();
 
        }

        /// <summary>
        /// Ends the wait when the server reports connected after an offline report, or as soon as
        /// ConnectItVersion() differs from the constructed value; in that case the handler detaches
        /// itself. An online event before any offline one changes nothing.
        /// </summary>
        private void CheckForServer_eventServerStatus(object o, CheckForServerEventArgs e)
        {
            if ((e.IsConnected && _sawOffline) || _currentVersion != DesktopClient.ConnectItVersion())
            {
                DesktopClient.CheckForServer.eventServerStatus -= CheckForServer_eventServerStatus;
                _isConnected = true;
            }
            else if (!e.IsConnected)
            {
                _sawOffline = true;
            }
        }
        /// <summary>
        /// Restores normal server checking and detaches the status handler, which is still attached
        /// if the application closes before the wait ended.
        /// </summary>
        public override void EvtetroApplicationClosing(object sender, CancelEventArgs e)
        {
            DesktopClient.CheckForServer.ResetUpdateCheck();

            DesktopClient.CheckForServer.EnableCheckForServer();

           

            DesktopClient.CheckForServer.eventServerStatus -= CheckForServer_eventServerStatus;

            base.EvtetroApplicationClosing(sender, e);
        }

        /// <summary>
        /// Row type for the maintenance lookup: Version holds Current, Update or Restore, Details
        /// the version or status text, and FONT_COLOR a colour name.
        /// </summary>
        private class Versions
        {
            public string Version { get; set; }
            public string Details { get; set; }

            public string FONT_COLOR { get; set; }

        }
    }
}
