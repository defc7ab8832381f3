/*
 * Drives the login screen as three steps: user ID, then password, then company. Init first checks
 * for a user still signed in; if one is found it logs them off, removes every application except
 * the launcher and closes. Otherwise it rebuilds the fields and focuses UserID. Each field's Enter
 * action calls the next step handler. The pressedUserId, pressedPassword and pressedCompany flags
 * stop a step from running twice at once. The steps pass data through DeviceSettings.CurrentUser,
 * DeviceSettings.CurrentCompany and the active text box. WaitForUpdate and
 * CheckForServer_eventServerStatus work together through _isConnected and _sawOffline to pause
 * login while a server update runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Repositories;
using Evtetro.WMS.Desktop.Services;
using Evtetro.Common;
using Xamarin.Forms;
using Evtetro.WMS.Desktop;
using System.ComponentModel;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// Runs in OneByOne mode. UserID is the only field created visible; Password and Company start
    /// hidden.
    /// </summary>
    public class LoginApplication : EvtetroApplication
    {
        /// <summary>
        /// Read once, when the object is constructed. CheckForServer_eventServerStatus compares it
        /// with the current ConnectItVersion, so any change in the running version ends
        /// WaitForUpdate.
        /// </summary>
        private double _currentVersion = DesktopClient.ConnectItVersion();
        /// <summary>
        /// Loop flag for WaitForUpdate. It is set false at the start of each wait. It becomes true
        /// when the event handler ends the wait, or when polling finds that CheckForUpdateTriggered
        /// reports false.
        /// </summary>
        private bool _isConnected;
        /// <summary>
        /// Set by the first server-status event that does not end the wait and reports not
        /// connected. A later connected event then ends the wait.
        /// </summary>
        private bool _sawOffline;

        public LoginApplication()
            : base("Log In", "Login", ApplicationMode.OneByOne)
        {
            CreateInputFields();
        }

        /// <summary>
        /// Holds the parts of a scanned "code@password" value. Until the first split replaces it,
        /// it is an empty two-element array.
        /// </summary>
        private string[] _scanLogin;
        /// <summary>
        /// Builds all three fields from scratch on each call, so earlier values and visibility are
        /// lost. Init calls it again after base.Init to reset the screen.
        /// </summary>
        private void CreateInputFields()
        {
            // Applies only to UserID. UserIdProceed still cuts the typed ID to 3 characters.
            int maxLength = 45;
            _scanLogin = new string[2];
            // Empties the existing list object before a new list is assigned, so any other holder
            // of the old reference sees it empty.
            Fields.Clear();
            Fields = new List<Field>
            {
                new Field
                {
                    // UserID does not allow lowercase; Password does, because passwords are
                    // case-sensitive text.
                    Name = "UserID"
                    , Visible = true
                    , ReadOnly = false
                    , Label = "User ID"
                    , AllowsLowercase = false
                    , MaxLength = maxLength 
                    , Actions = new List<FieldAction>
                    {
                        new FieldAction("Enter", Evtetro.WMS.Desktop.Properties.Resources.Tool_Enter, new DoAction(UserIdProceed), ""),
                        new FieldAction("Keys", Evtetro.WMS.Desktop.Properties.Resources.Tool_Keyboard, new DoAction(Show_Keyboard), "")
                    }
                },
                new Field
                {
                    Name = "Password"
                    , Visible = false
                    , ReadOnly = false
                    , Label = "Password"
                    , AllowsLowercase = true
                    , Actions = new List<FieldAction>
                    {
                        new FieldAction("Enter", Evtetro.WMS.Desktop.Properties.Resources.Tool_Enter, new DoAction(PasswordProceed), ""),
                        new FieldAction("Keys", Evtetro.WMS.Desktop.Properties.Resources.Tool_Keyboard, new DoAction(Show_Keyboard), "")                        
                    }
                }
                ,
                new Field
                {
                    Name = "Company"
                    , Visible = false
                    , ReadOnly = false
                    , Label = "Company"
                    , Actions = new List<FieldAction>
                    {
                        new FieldAction("Enter", Evtetro.WMS.Desktop.Properties.Resources.Tool_Enter, new DoAction(CompanyProceed), ""),
                        new FieldAction("Lookup", Evtetro.WMS.Desktop.Properties.Resources.Tool_Lookup, new DoAction(CompanyLookup), ""),
                        new FieldAction("Keys", Evtetro.WMS.Desktop.Properties.Resources.Tool_Keyboard, new DoAction(Show_Keyboard), "")
                    }
                }
            };

            // No screen-level actions; every action belongs to a field.
            Actions = new List<FieldAction>();
            
            // Set Scanned Field and active field
            Fields[0].Visible = true;
            // The first Enter is routed to UserIdProceed through this field's action.
            CurrentField = Fields[0];                     
        }

        

        /// <summary>
        /// Takes one of two paths. If a user code is still set, it logs that user off, tears down
        /// and returns without showing fields. Otherwise it resets the fields and focuses UserID.
        /// </summary>
        public async override Task Init(string firstField, string firstFieldValue)
        {
            // Stop sync
            DesktopClient.Sync100Server.DisableSync();
            
            // A non-empty UserCode means an earlier session is still recorded, so this Init works
            // as a logoff.
            if (!String.IsNullOrEmpty(DeviceSettings.CurrentUser.UserCode))
            {
                // The teardown below runs only if the server logoff reports success.
                bool isUserLoggedOff = await DesktopClient.LogoffSageUser();

                // When not in live mode the logoff result is ignored, so teardown always goes
                // ahead.
                if (!DesktopClient.AppHeaderModel.IsLiveMode)
                {
                    isUserLoggedOff = true;
                }

                if (isUserLoggedOff)
                {
                    DeviceSettings.CurrentUser.LoggedIn = false;
                    DesktopClient.LoginPerformed = false;

                    // A blank user has an empty UserCode, so the next Init takes the field-reset
                    // path instead of the logoff path.
                    DeviceSettings.CurrentUser = new DataAccess.MFUser();

                    if (DesktopClient.activeTextBox != null)
                    {
                        DesktopClient.activeTextBox.Handled = true;
                    }

                    // remove all except launcher
                    foreach (var item in DesktopClient.Applications.Where(a => a.Key != "Launcher").ToArray())
                    {
                        // Iterates over the ToArray snapshot. Removing from the collection while
                        // enumerating it directly would throw an InvalidOperationException.
                        DesktopClient.Applications.Remove(item.Key);
                    }

                    // The close is queued on the thread pool and not awaited, so Init returns
                    // before the application actually closes.
                    Task.Run(() =>
                    {
                        DesktopClient.CloseCurrentApplication();
                    });

                    return;
                }
            }

            // Always passes "UserID" as the first field, whatever firstField says. A null value
            // becomes an empty string.
            await base.Init("UserID", ExtensionMethod.NullToEmptyString(firstFieldValue));
            // Rebuilt after base.Init, so the fresh field list replaces whatever the base set up.
            CreateInputFields();

            // Waits half a second before giving the UserID field input focus.
            await Task.Delay(500);

            DesktopClient.ActivateInputFor(CurrentField);
        }

        /// <summary>
        /// Re-entry guard. It is set on entry and cleared before each normal return.
        /// </summary>
        private bool pressedUserId = false;
        /// <summary>
        /// Reads the raw text of the active text box, not a field value. A scan in the form
        /// "code@password" fills both steps and goes straight on to the password check. Plain input
        /// is cut to 3 characters and moves on to Password.
        /// </summary>
        public void UserIdProceed()
        {
            if (pressedUserId)
            {
                return;
            }
            pressedUserId = true;
            DesktopClient.Announce();

            // Is it possible that they scanned UserCode@Password?
            if (DesktopClient.activeTextBox.Text.Contains("@"))
            {
                // For example, "AB1@secret" gives ["AB1","secret"], and "AB1@" gives ["AB1",""].
                _scanLogin = DesktopClient.activeTextBox.Text.Split('@');

                if (_scanLogin != null && _scanLogin.Length > 0 && !String.IsNullOrEmpty(_scanLogin[0]))
                {
                    // Chained assignment: the code goes into the field, the UserId setting and the
                    // current user in one statement.
                    DesktopClient.Settings["UserId"] = CurrentField.Value = _scanLogin[0];
                    DeviceSettings.CurrentUser.UserCode = _scanLogin[0];

                    // Are there two?
                    if (_scanLogin.Length > 1 && !String.IsNullOrEmpty(_scanLogin[1]))
                    {                        
                        // The password is also written into the active text box because
                        // PasswordProceedAsync reads its value from there.
                        GetField("Password").Value = DesktopClient.Settings["Password"] = DesktopClient.activeTextBox.Text = _scanLogin[1];
                        DeviceSettings.CurrentUser.PasswordText = _scanLogin[1];

                        // Password is activated before PasswordProceed runs, because that method
                        // works on the current field and the active text box.
                        DesktopClient.ActivateInputFor("Password", "");
                        // Not awaited. It runs until its first await and then control comes back
                        // here.
                        PasswordProceed();
                        // In the combined-scan route the ID is not truncated. With "AB1@" the
                        // second part is empty, so control falls through to the truncation below,
                        // which turns "AB1@" into "AB1".
                        pressedUserId = false;
                        return;
                    }
                }
            }

            // User IDs are at most 3 characters
            if (DesktopClient.activeTextBox.Text.Length > 3)
            {
                // For example, "ABCDE" becomes "ABC".
                DesktopClient.activeTextBox.Text = DesktopClient.activeTextBox.Text.Substring(0, 3);
            }
                        
            // The ID is saved to the settings as well as to the field and the current user.
            DesktopClient.Settings["UserId"] = CurrentField.Value = DesktopClient.activeTextBox.Text;
            DeviceSettings.CurrentUser.UserCode = CurrentField.Value;

            // Moves input to the second step.
            DesktopClient.ActivateInputFor("Password", "");
            pressedUserId = false;
        }

        /// <summary>
        /// Synchronous wrapper so the method fits DoAction. The returned task is not awaited, so
        /// errors are handled only by the try/catch inside PasswordProceedAsync.
        /// </summary>
        public void PasswordProceed()
        {
            PasswordProceedAsync();
        }

        /// <summary>
        /// Re-entry guard for the password step. It is cleared on the success path and again at the
        /// end of the method.
        /// </summary>
        private bool pressedPassword = false;
        /// <summary>
        /// Checks the credentials with LoginService, where a user with a non-empty ID means
        /// success. It then swaps in cached warehouses and sets up the session. A server update may
        /// be awaited here. Sync is restarted, company module settings are copied, and a company is
        /// chosen automatically if only one is possible. On rejection it shows the server's message
        /// and goes back to UserID.
        /// </summary>
        private async Task PasswordProceedAsync()
        {
            if (pressedPassword)
            {
                return;
            }
            pressedPassword = true;
            string exMessage = "";

            await DesktopClient.SpeakTextAsync("checking password");

            try
            {
                // The password is taken from the active text box and stored in the current field,
                // the settings and the current user before the server call.
                DesktopClient.Settings["Password"] = CurrentField.Value = DesktopClient.activeTextBox.Text;

                // Save User Password
                DeviceSettings.CurrentUser.PasswordText = CurrentField.Value;

                // The screen is unlocked on the success, rejection and exception paths.
                DesktopClient.LockScreen("Loading... Please wait");

                var svc = new LoginService();
                var user = await svc.GetMFUserAsync(DeviceSettings.CurrentUser.UserCode,
                    DeviceSettings.CurrentUser.PasswordText);
                //if output is not empty that means the user was found
                if (user != null && !string.IsNullOrEmpty(user.ID))
                {
                    //she's good
                    DesktopClient.PlaySuccess();
                    await DesktopClient.SpeakTextAsync("Password accepted");

                    user.LoggedIn = true;
                    // The user code is stored in upper case whatever case the server returned.
                    user.UserCode = user.UserCode.ToUpper();

                    if (!String.IsNullOrEmpty(DeviceSettings.Setup.MessageForUser))
                    {
                        await DesktopClient.ShowMessageBoxAsync("Server Message", DeviceSettings.Setup.MessageForUser);
                    }
                    // Call Permissions
                    try
                    {
                        // The value is discarded. The read exists for what the property getter
                        // does, and any exception it throws is ignored here.
                        var x = user.MFProfile;
                    }
                    catch
                    {
                    }
                    DeviceSettings.Setup.Modifications = user.CompanyModifications;

                    // Reset Registered Apps to ensure only the user with a profile has Desktop Client Applications
                    DesktopClient.ResetRegisteredApps();

                    // replace the warehouse list that we got from the API with the cached warehouses for warehouse descriptions
                    List<Warehouse> newWarehouses = new List<Warehouse>();
                    // Keeps the profile's order and count. Each entry is replaced by the cached
                    // warehouse with the same CompanyERPCode and ERPCode, if there is one. For
                    // example, a profile entry (C1, W2) becomes the cached (C1, W2) object, and an
                    // entry with no cached match is kept as returned.
                    foreach (Warehouse warehouse in user.MFProfile.Warehouses)
                    {
                        var whs = WarehouseRepository.Items.FirstOrDefault(w => w.CompanyERPCode == warehouse.CompanyERPCode && w.ERPCode == warehouse.ERPCode);
                        if (whs != null)
                        {
                            newWarehouses.Add(whs);
                        }
                        else
                        {
                            newWarehouses.Add(warehouse);
                        }
                    }
                    user.MFProfile.Warehouses = newWarehouses;
                    // The server's user replaces the current user only after its warehouses have
                    // been rewritten.
                    DeviceSettings.CurrentUser = user;

                    // Greets by Name, or by UserCode when Name is empty.
                    await DesktopClient.SpeakTextAsync(String.Format("Hello {0}", user.Name.EmptyStringToNull() ?? user.UserCode));

                    GetField("Password").Value = DeviceSettings.CurrentUser.PasswordText;

                    // Prefills Company with the user's default company code.
                    GetField("Company").Value = user.DefaultCompanyCode;

                    // Company becomes the current field, so the later company step writes its
                    // value into Company.
                    CurrentField = GetField("Company");


                    /// Run this in it's own thread so it can update capabilities as it finds it
                    Task.Run(async ()=> { await DeviceSettings.GetPrintConfig(); });

                    // Unlock Screen Here
                    DesktopClient.UnlockScreen();

                    // Cleared here because the auto-select branches below return early and never
                    // reach the reset at the end.
                    pressedPassword = false;
                    
                    // The update check runs only when the version is positive, at least 17.0414
                    // and below 20.0422. For example, 18.0 qualifies, while 0.0, 16.9 and 20.0422
                    // do not.
                    if (DesktopClient.ConnectItVersion() > 0.0 && DesktopClient.ConnectItVersion() < 20.0422 && DesktopClient.ConnectItVersion() >= 17.0414)
                    {
                        // If an update is already running on the server, the method waits for it
                        // and skips the manifest check.
                        var updateStatus = await DesktopClient.GetJsonResponseAsync("Update/CheckUpdateStatus", "", false);
                        if (updateStatus.BooleanValue)
                        {
                            await WaitForUpdate();
                            CurrentField = GetField("Company");
                            DesktopClient.ActivateInputFor(CurrentField);
                        }
                        else
                        {
                            // Check Server
                            const string controller = "Update";
                            const string action = "Get";
                            const string product = "ConnectIt";
                            // For example, it builds "?deviceId=<id>&version=<ConnectIt
                            // setting>&product=ConnectIt".
                            var v = "?deviceId=" + DeviceSettings.DeviceId
                                    + "&version=" + DesktopClient.Settings[product]
                                    + "&product=" + product;

                            var resultsJson = await DesktopClient.GetJsonAsync<ResultsSet<Manifest>>(controller + "/" + action + v, DeviceSettings.DeviceId);

                            // An update is started only when the first manifest record has a
                            // download URI.
                            if (resultsJson.RecordList.Any() && !resultsJson.RecordList[0].downloaduri.IsNullOrEmpty())
                            {
                                // The wait happens only if the server confirms that the update
                                // started.
                                var oRespSet = await DesktopClient.GetJsonResponseAsync($"Update/KickOffUpdate", "Launching update process", true);

                                if (oRespSet != null && oRespSet.BooleanValue)
                                {
                                    await WaitForUpdate();
                                }
                            }

                            CurrentField = GetField("Company");
                            DesktopClient.ActivateInputFor(CurrentField);
                        }
                    }

                    // Runs on every success path, whether or not the update branch was taken.
                    DesktopClient.ActivateInputFor("Company", "");

                    // Start Sync100 Server
                    if (DeviceSettings.Setup.EnableSync100)
                    {
                        // Init disabled sync. Here it is turned back on only if
                        // Setup.EnableSync100 is set.
                        DesktopClient.Sync100Server.EnableSync();
                    }

                    // Copy the module settings of the user's companies to the Setup Object
                    foreach (var company in DeviceSettings.Setup.Companies)
                    {
                        // Matched by exact, case-sensitive ERPCode. Setup companies missing from
                        // the profile keep their existing module settings.
                        var serverCompany = DeviceSettings.CurrentUser.MFProfile.Companies.FirstOrDefault(c => c.ERPCode.Equals(company.ERPCode));
                        if (serverCompany != null)
                        {
                            company.ApplicationModule = serverCompany.ApplicationModule;
                            company.IsAppModuleActivated = serverCompany.IsAppModuleActivated;
                            company.SetInOutTimeFromDirectTime = serverCompany.SetInOutTimeFromDirectTime;
                        }
                    }

                    // AUTO SELECT LOGIC

                    // 1) If there is only one COMPANIES record, we use it and don't prompt.
                    if (DeviceSettings.Setup.Companies.Count == 1)
                    {
                        // One company in Setup takes priority, even if the profile lists others.
                        // Returning here also skips the final guard reset, which is why
                        // pressedPassword was cleared earlier.
                        await AutoEnterCompany(DeviceSettings.Setup.Companies[0].ERPCode);
                        return;
                    }
                    // 2) If the user's profile has only one company, we use it and don't prompt.
                    else if (DeviceSettings.CurrentUser.MFProfile.Companies.Count == 1)
                    {
                        // Checked only when Setup holds zero or several companies. If neither
                        // count is 1, the user enters or looks up a company.
                        await AutoEnterCompany(DeviceSettings.CurrentUser.MFProfile.Companies[0].ERPCode);
                        return;
                    }
                }
                else
                {
                    // Rejection path. The screen is unlocked before the message box is shown.
                    DesktopClient.UnlockScreen();
                    // When a user object comes back with a non-empty Password, that text is shown
                    // as the error message.
                    if (user != null && user.Password.NullToEmptyString().Length > 0)
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", user.Password);
                    }
                    else
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", "Password or UserId is not valid.");
                    }
                    // The company is cleared and the flow restarts at UserID.
                    DeviceSettings.CurrentCompany = null;
                    SetInputToUserID();
                }
            }
            catch (Exception ex)
            {
                DesktopClient.UnlockScreen();
                // The message is kept and shown after the try/catch, followed by the guard reset.
                exMessage = ex.Message;
            }

            if (!string.IsNullOrEmpty(exMessage))
            {
                await DesktopClient.ShowMessageBoxAsync("Error", exMessage);
            }
            pressedPassword = false;
        }

        /// <summary>
        /// Returns to the first step. It clears UserID and Password, hides Password and Company,
        /// and focuses UserID. It does not reset DeviceSettings.CurrentUser.
        /// </summary>
        public void SetInputToUserID()
        {
            GetField("UserID").Value = "";
            
            // Both Value and Text of Password are cleared.
            GetField("Password").Value = GetField("Password").Text = "";
            GetField("Password").Visible = false;

            GetField("Company").Visible = false;

            // Marks the current field's text box input as handled before the input is moved.
            if (CurrentField != null && CurrentField.TextBox != null)
            {
                CurrentField.TextBox.Handled = true;
            }
            DesktopClient.activeTextBox.Text = string.Empty;
            DesktopClient.ActivateInputFor("UserID", "");
        }

        /// <summary>
        /// Writes the code into both the Company field and the active text box, because
        /// CompanyProceedAsync matches against the text box. Failures inside CompanyProceedAsync
        /// end up on its task and are logged by the continuation in CompanyProceed. This catch
        /// handles exceptions raised by the assignment and the call itself.
        /// </summary>
        public async Task AutoEnterCompany(string companyCode)
        {
            bool isError = false;
            string errorMesseage = string.Empty;
            try
            {
                GetField("Company").Value = DesktopClient.activeTextBox.Text = companyCode;
                CompanyProceed();
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("Login - AutoEnterCompany", $"Error raised: {ex.Message}", "None");
                isError = true;
                errorMesseage = ex.Message;
            }
            
            if (isError)
            {
                // The title is the application's own Title with " Error" added.
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", errorMesseage);
            }
        }

        /// <summary>
        /// The continuation runs only if the task faults. It clears pressedCompany so the user can
        /// try again, and logs the base exception's message.
        /// </summary>
        public void CompanyProceed()
        {
            CompanyProceedAsync().ContinueWith(t =>
            {
                pressedCompany = false;
                LogWriterClass.WriteLog("Login - CompanyProceed", $"Error raised: {t.Exception?.GetBaseException().Message}", "None");
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Checks the typed company against the user's profile and the device Setup. It logs on to
        /// the server, marks the login done and closes back to the launcher. Every failure path
        /// clears pressedCompany.
        /// </summary>
        public async Task CompanyProceedAsync()
        {
            if (pressedCompany)
            {
                return;
            }
            pressedCompany = true;
            DesktopClient.Announce();

            // Case-insensitive match against the profile. For example, typing "abc" finds ERPCode
            // "ABC".
            var found = DeviceSettings.CurrentUser.MFProfile.Companies.FirstOrDefault(c => c.ERPCode .ToUpper() == DesktopClient.activeTextBox.Text.ToUpper());

            // The company must also exist in Setup, compared exactly by ERPCode. If it fails
            // either check, an error sound plays and the lookup opens.
            var isCompanyFoundInSetup = found != null && DeviceSettings.Setup.Companies.Any(c => c.ERPCode == found.ERPCode );
            if (isCompanyFoundInSetup)
            {
                // There are three outcomes. Access denied leaves the user on Company. A module
                // that is set but not activated also leaves the user on Company. No module at all
                // sends the flow back to UserID.
                if (found.ExternalAccessDenied)
                {
                    // Handle Play Error
                    DesktopClient.PlayError();
                    await DesktopClient.ShowMessageBoxAsync("Invalid Company", "You must enable External Access in Sage for this Company before you can use it.");
                    pressedCompany = false;
                    return;
                }
                else if (found.ApplicationModule != AppModule.None)
                {
                    if (found.IsAppModuleActivated == false)
                    {
                        DesktopClient.PlayError();
                        await DesktopClient.ShowMessageBoxAsync("Error", found.GetAppModuleName() + " Time tracker is not Activated for company " + found.ERPCode + ".");
                        pressedCompany = false;
                        return;
                    }
                }
                else
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Manufacturing module is not found in Sage for company " + found.ERPCode + ".");
                    pressedCompany = false;
                    SetInputToUserID();
                    return;
                }
                // The current field is the Company field, set by the password step or by the
                // update-closing handler.
                CurrentField.Value = DesktopClient.activeTextBox.Text;

                // Move SageCompany info in to "System Settings"
                DeviceSettings.CurrentCompany = DeviceSettings.Setup.Companies.FirstOrDefault(c => c.ERPCode == found.ERPCode);
                // Also records the company as the default in DefaultSetup.
                DeviceSettings.DefaultSetup.CompanyCode = DeviceSettings.CurrentCompany.ERPCode;

                // If the server logon fails or is declined, the flow restarts at UserID.
                if (!await LogOnSageUserAsync())
                {
                    DesktopClient.PlayError();
                    SetInputToUserID();
                    pressedCompany = false;
                    return;
                }
                //Set the login Perfromed 
                DesktopClient.LoginPerformed = true;

                // tell server about user and their company
                DesktopClient.Hub.UpdateUserCompany(DeviceSettings.CurrentCompanyCode);
            }
            else
            {
                // Handle Play Error
                DesktopClient.PlayError();
                // Not awaited, and the guard is released right away. A choice made in the lookup
                // calls CompanyProceed again.
                CompanyLookup();
                pressedCompany = false;
                return;
            }

            // Handle Play Success
            DesktopClient.PlaySuccess();

            // Clears the current field and empties the item caches, so item lookups for the newly
            // chosen company start empty.
            CurrentField = null;
            ItemRepository.ItemLookupAll.Clear();
            ItemsAndAliasesRepository.Instance.Items.Clear();

            // Poll Multi-Bin Setup
            if (DeviceSettings.CurrentProfile.Warehouses != null && DeviceSettings.CurrentProfile.Warehouses.Count > 0)
            {
                // Multi-bin status is fetched and awaited before the launcher is shown, but only
                // when the profile has warehouses.
                await Task.Run(async () =>
                {
                    await GetUpdatedMultiBinStatusAsync();
                });
            }

            var app = DesktopClient.Applications["Launcher"];

            // ShowSubmit is called only if the entry is a LauncherApplication.
            if (app is LauncherApplication)
            {
                (app as LauncherApplication).ShowSubmit();
            }

            if (DesktopClient.activeTextBox != null)
            {
                DesktopClient.activeTextBox.Text = String.Empty;
            }

            // Closes this login application. The guard is reset afterwards.
            DesktopClient.CloseCurrentApplication();

            pressedCompany = false;
        }

        /// <summary>
        /// Synchronous wrapper so the method fits DoAction. The lookup task is not awaited.
        /// </summary>
        public void CompanyLookup()
        {
            CompanyLookupAsync();
        }

        /// <summary>
        /// Lists the profile's companies with upper-case codes and a description, sorted. A choice
        /// that is also in Setup becomes the current company and goes through CompanyProceed.
        /// </summary>
        public async Task CompanyLookupAsync()
        {
            // Open Company LookUp
            CompanyRow<string, string> selected = await DesktopClient.ShowLookupAsync<CompanyRow<string, string>>("Company Lookup", null, DeviceSettings.CurrentUser.MFProfile.Companies
                .Select(s => new CompanyRow<string, string>(s.ERPCode.ToUpper(), CompanyDescription(s))).ToList().ToSortedBindingList());
            
            // A null result means the lookup was closed without a choice, so nothing changes.
            if (selected != null )
            {
                var isCompanyFoundInSetup = DeviceSettings.Setup.Companies.Any(c => c.ERPCode == selected.Code);
                if (isCompanyFoundInSetup)
                {
                    DeviceSettings.CurrentCompany = DeviceSettings.Setup.Companies.FirstOrDefault(c => c.ERPCode == selected.Code);

                    CurrentField.Value = DeviceSettings.CurrentCompany.CompanyCode.NullToEmptyString();
                    // The input text is set before CompanyProceed because that method reads the
                    // active text box.
                    DesktopClient.SetInputText(DeviceSettings.CurrentCompany.CompanyCode.NullToEmptyString());

                    CompanyProceed();
                }
            }
        }

        /// <summary>
        /// Companies with external access denied stay in the list, but show a marker instead of
        /// their name.
        /// </summary>
        private string CompanyDescription(Company company)
        {
            if (company.ExternalAccessDenied)
            {
                return "**External Access Disabled in Sage**";
            }
            else
            {
                return company.Name;
            }
        }

        /// <summary>
        /// Shared by CompanyProceedAsync, its fault continuation and
        /// UpdaterOnEvtetroApplicationClosing.
        /// </summary>
        private bool pressedCompany = false;
        /// <summary>
        /// Sets CurrentCompanyUseMultiBin to false first, so a null response or an exception leaves
        /// it false. The server's BooleanValue replaces it only on a response. The method always
        /// returns true.
        /// </summary>
        public async Task<bool> GetMultiBinSetup4Company()
        {
            DeviceSettings.CurrentCompanyUseMultiBin = false;
            try
            {
                var oResultSet = await DesktopClient.GetJsonAsync<ResponseSet>(
                    String.Format("WavePick/UseMultiBin?companyCode2={0}", DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()),
                    "Please wait. Verifying Multi-Bin option...");

                if (oResultSet != null)
                {
                    DeviceSettings.CurrentCompanyUseMultiBin = oResultSet.BooleanValue;
                }
            }
            catch
            {
                // didn't work, but this isn't an issue.
            }
            return true;
        }

        /// <summary>
        /// Returns true when the server answers with BooleanValue true and an empty StringValue. It
        /// also returns true when it warns, the user answers Yes, and the reassignment succeeds.
        /// Every other outcome, including an exception, returns false.
        /// </summary>
        public async Task<bool> LogOnSageUserAsync()
        {
            bool bResult = false;
            try
            {
                var oResponse = await DesktopClient.GetJsonAsync<ResponseSet>(
                    String.Format("WMSLogin/LogonSageUser?deviceID={0}&userID={1}&companyCode={2}", DeviceSettings.DeviceId, DeviceSettings.CurrentUser.UserCode, DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()),
                    "Please wait. Login to SAGE...");

                if (oResponse != null)
                {
                    // BooleanValue false means the server refused. Its ErrorDescription is shown.
                    if (!oResponse.BooleanValue)
                    {
                        // Server Error
                        await DesktopClient.ShowMessageBoxAsync("Server Error", string.Format("The server returned this message while login to SAGE:\n{0}", oResponse.ErrorDescription));
                        return bResult;
                    }
                    else
                    {
                        // return a warning for existing devices connection, and let the user owns choice
                        if (oResponse.StringValue != string.Empty)
                        {
                            if (oResponse.StringValue.Contains("This Sage User is already logged on Device"))
                            {
                                // Device keys are compared with "-<CustomerCode>" removed. For
                                // example, DeviceKey "D1-C7" with CustomerCode "C7" becomes "D1".
                                // If the message contains "D1", that text is replaced with the
                                // device name passed through PadSingleQuotes.
                                var knownDevice = DeviceSettings.Setup.Devices.FirstOrDefault(d => oResponse.StringValue.Contains(d.DeviceKey.Replace(String.Format("-{0}", DeviceSettings.Setup.CustomerCode), "")));
                                if (knownDevice != null && !knownDevice.DeviceName.IsNullOrEmpty())
                                {
                                    oResponse.StringValue = oResponse.StringValue.Replace(knownDevice.DeviceKey.Replace(String.Format("-{0}", DeviceSettings.Setup.CustomerCode), ""), knownDevice.DeviceName.PadSingleQuotes());
                                }
                            }

                            //the user said THEY WANT TO PROCEED
                            if (await DesktopClient.ShowMessageBoxAsync("Warning", $"{oResponse.StringValue}", true) == DialogResult.Yes)
                            {
                                //the user has clicked yes on the dialog prompt
                                bResult = await ReassignUserDeviceAsync();
                            }
                        }
                        else
                        {
                            bResult = true;
                        }
                    }
                }
                else
                {
                    // Internal Error
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while login to SAGE.");
                    return bResult;
                }
            }
            catch (Exception)
            {
            }
            return (bResult);
        }

        /// <summary>
        /// Returns true only when a response comes back with BooleanValue true. A refusal or a null
        /// response shows a message and returns false, and an exception returns false.
        /// </summary>
        public async Task<bool> ReassignUserDeviceAsync()
        {
            bool bResult = false;
            try
            {
                var oResponse = await DesktopClient.GetJsonAsync<ResponseSet>(
                String.Format("WMSLogin/ReassignUserDevice?deviceID={0}&userID={1}&companyCode2={2}", DeviceSettings.DeviceId, DeviceSettings.CurrentUser.UserCode, DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()),
                "");

                if (oResponse != null)
                {
                    if (!oResponse.BooleanValue)
                    {
                        // Server Error
                        await DesktopClient.ShowMessageBoxAsync("Server Error", string.Format("The server returned this message while updating user login:\n{0}", oResponse.ErrorDescription));
                        return bResult;
                    }
                }
                else
                {
                    // Internal Error
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while updating user login.");
                    return bResult;
                }

                bResult = true;
            }
            catch (Exception)
            {
            }
            return (bResult);
        }

        /// <summary>
        /// Starts the server cleanup on the thread pool without waiting. The outer catch covers
        /// only starting the task, not exceptions thrown inside it. A false server reply is logged.
        /// </summary>
        private void CleanUpPickedData()
        {
            // Invoke method to clean up: cleanup will be asychronously processed by server without being bothered by user.
            try
            {
                Task.Run(async () => 
                {
                    var oRespSet = await DesktopClient.GetJsonResponseAsync($"Utilities/CleanUpPickedData?companyCode={DeviceSettings.CurrentCompanyCode}", "", false);

                    if (oRespSet != null)
                    {
                        if (!oRespSet.BooleanValue)
                        {
                            LogWriterClass.WriteLog("Login - CleanUpPickedData", $"Error has occured: {oRespSet.ErrorDescription}", "None");
                        }
                    }
                });             
            }
            catch (Exception ex)
            {            
                LogWriterClass.WriteLog("Login - CleanUpPickedData", $"Error raised: {ex.Message}", "None");
            }
        }

        public void ShowSyncLog()
        {
            // Pushes the sync log page. The push is not awaited.
            Navigation.PushAsync(new SyncForm());
        }

        public void WipeSync()
        {
            // Synchronous wrapper. The task is not awaited.
            WipeSyncAsync();
        }

        /// <summary>
        /// Runs only after the user confirms. Sync is stopped, the data is flushed and sync is
        /// restarted, with a 300 ms pause on the calling thread on each side of the flush. It is
        /// restarted here without checking Setup.EnableSync100.
        /// </summary>
        public async Task WipeSyncAsync()
        {        
            var result = await DesktopClient.ShowMessageBoxAsync("Confirm", "Are you sure you want to flush all synced records?", true);
            if (result == DialogResult.Yes)
            {
                DesktopClient.Sync100Server.DisableSync();
                System.Threading.Thread.Sleep(300);
                await DesktopClient.Sync100Server.FlushSyncData();                
                System.Threading.Thread.Sleep(300);
                DesktopClient.Sync100Server.EnableSync();
            }
        }

        /// <summary>
        /// Detaches the server-status handler, resets the update check and turns server checks back
        /// on. It then releases the company guard and returns input to Company.
        /// </summary>
        private void UpdaterOnEvtetroApplicationClosing(object sender, CancelEventArgs cancelEventArgs)
        {
            DesktopClient.CheckForServer.eventServerStatus -= CheckForServer_eventServerStatus;
            DesktopClient.CheckForServer.ResetUpdateCheck();
            DesktopClient.CheckForServer.EnableCheckForServer();

            pressedCompany = false;
            CurrentField = GetField("Company");
            DesktopClient.ActivateInputFor(CurrentField);
        }

        /// <summary>
        /// Shows a loading message and listens for server-status events. After 20 s it loops every
        /// 5 s until _isConnected is true. Every 11th loop it also asks CheckForUpdateTriggered,
        /// and a false answer ends the wait. For example, the first poll happens about 75 s in (20
        /// + 11×5), then every 55 s.
        /// </summary>
        private async Task WaitForUpdate()
        {
            _isConnected = false;
            string msg = "Waiting for server update.....Please wait";
            await DesktopClient.SpeakTextAsync(msg.NullToEmptyString());
            XLabs.Ioc.Resolver.Resolve<Acr.UserDialogs.IUserDialogs>().ShowLoading(msg.NullToEmptyString());
            // Reset before subscribing, so offline events from an earlier wait do not count.
            _sawOffline = false;
            DesktopClient.CheckForServer.eventServerStatus += CheckForServer_eventServerStatus;
            DesktopClient.CheckForServer.SetForUpdateCheck();

            //give it a bit of time to make sure that the server has kicked the update off.
            await Task.Delay(20000);
            int test = 0;
            while (!_isConnected)
            {
                await Task.Delay(5000);
                test += 1;
                if (test > 10)
                {
                    test = 0;
                    var status = await DesktopClient.CheckForUpdateTriggered();
                    if (!status.BooleanValue)
                    {
                        //the server status has said that the update is complete
                        _isConnected = true;
                    }
                }
            }
            // Unlocks the screen once the wait is over.
            DesktopClient.UnlockScreen();
        }

        /// <summary>
        /// For example, the sequence connected, offline, connected plays out like this. The first
        /// event is ignored, the second sets _sawOffline, and the third ends the wait and detaches
        /// the handler.
        /// </summary>
        private void CheckForServer_eventServerStatus(object o, CheckForServerEventArgs e)
        {
            // && binds tighter than ||. The wait ends on a connected event after an earlier offline event,
            // or at once when the running version differs from the one captured at construction.
            if (e.IsConnected && _sawOffline || _currentVersion != DesktopClient.ConnectItVersion())
            {
                // The handler detaches itself, so later status events do not touch _isConnected.
                DesktopClient.CheckForServer.eventServerStatus -= CheckForServer_eventServerStatus;
                _isConnected = true;

                return;
            }

            // Once offline has been seen, the flag stays true until WaitForUpdate clears it for
            // the next wait.
            _sawOffline |= !e.IsConnected;
        }
    }
}
