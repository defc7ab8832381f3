/*
 * Runs a review screen where the user picks a work ticket from a list loaded from the server, sees
 * its status code, completed quantity and comment, and can delete the record or read its comment.
 * Init loads the list through GetWorkTicketsForReview, which builds the fields and opens the
 * lookup at once; a typed entry or a lookup choice then flows into WorkTicketProceedAsync, which
 * fills the detail fields. The status and quantity handlers write the entered value into
 * _CurrentWorkTicket and post that object with UpdateWorkTicketInfoAsync. _CurrentWorkTicket is
 * the ticket that the display, update and delete actions work on, and _IsWTValidated lets the
 * lookup tell WorkTicketProceedAsync to skip matching typed text. A successful delete reloads the
 * list and rebuilds the screen, and the screen closes once the list comes back empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading.Tasks;

using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Services;
using Evtetro.Common;

using Newtonsoft.Json;

using Evtetro.WMS.Desktop.Properties;

namespace Evtetro.WMS.Desktop
{
    public class StatusUpdateReviewApplication : EvtetroApplication
    {
        /// <summary>
        /// Used only by DeleteRecordAsync to remove the selected record on the server.
        /// </summary>
        protected DeleteService _deleteService;
        /// <summary>
        /// Replaced with a new list on each load; every entry gets a fresh GUID ID so lookup
        /// selections can be mapped back to one exact object.
        /// </summary>
        protected List<DelWorkTicketLookup> _WorkTicketList;
        /// <summary>
        /// The ticket shown in the detail fields and the object sent to the update and delete
        /// calls; reset to null on each reload.
        /// </summary>
        protected DelWorkTicketLookup _CurrentWorkTicket;
        /// <summary>
        /// Set true by WorkTicketLookupAsync just before it calls WorkTicketProceedAsync, so the
        /// chosen ticket is used as is; WorkTicketProceedAsync clears it again.
        /// </summary>
        protected bool _IsWTValidated;

        /// <summary>
        /// Starts in OneByOne mode with scan-each hidden and no application-level actions; the
        /// fields themselves are built later in GetWorkTicketsForReview.
        /// </summary>
        public StatusUpdateReviewApplication()
            : base("Status Update Review", "StatusUpdateReview", ApplicationMode.OneByOne)
        {
            _deleteService = new DeleteService();
            ShowsScanEach = false;
            Actions = new List<FieldAction>(); 

        }

        /// <summary>
        /// Sets none of the fields the default constructor sets, so _deleteService stays null
        /// unless the derived class assigns it.
        /// </summary>
        public StatusUpdateReviewApplication(String title, string key, ApplicationMode mode)
            : base(title, key, mode)
        { }


        /// <summary>
        /// Both parameters are ignored. The event handlers are attached only after
        /// GetWorkTicketsForReview returns, which includes the first lookup and any proceed it
        /// triggers.
        /// </summary>
        public override async Task Init(string firstField = null, string firstFieldValue = null)
        {
            Fields.Clear();

            // Loads tickets, builds fields and opens the lookup; if the list is empty it closes
            // the application instead.
            await GetWorkTicketsForReview(); 
            OnInputFieldChanged += StatusUpdateReview_OnInputFieldChanged;
            OnEvtetroApplicationClosing += EvtetroApplicationClosing;
            // Lets the read-only detail fields take focus; EvtetroApplicationClosing switches this
            // client-wide flag back off.
            DesktopClient.AllowReadonlyFieldFocus = true;
        }
        
        /// <summary>
        /// Printing does nothing on this screen.
        /// </summary>
        public override void DoPrint()
        { }

        public async override Task WorkTicketProceedAsync()
        {
            bool bPopMsg = false;
            String strMsg = string.Empty;
            try
            {
                // Entry point when Enter is pressed in the WorkTicket field, and also when the
                // lookup has chosen a ticket.
                DesktopClient.Announce();

                // Typed input must be matched against the loaded list; when the lookup has already
                // chosen a ticket this block is skipped.
                if (!_IsWTValidated)
                {
                    string strInputValue = DesktopClient.activeTextBox.Text.Trim().ToUpper();
                    // The upper-cased text is parsed into its parts by WorkTicketLookup, and those
                    // parts are compared with the upper-cased number, step and sales order of each
                    // loaded ticket.
                    var enteredWT = new WorkTicketLookup(strInputValue, true, DeviceSettings.CurrentCompany.ApplicationModule);
                    var WT_List = _WorkTicketList.Where(wt => wt.WTNumber.ToUpper() == enteredWT.WTNumber && wt.WTStep.ToUpper() == enteredWT.WTStep &&
                                                         wt.SalesOrderNo.ToUpper() == enteredWT.SalesOrderNo).ToList();

                    // No match reports an error and clears the input, one match selects that
                    // ticket, and several matches (equal number, step and sales order) open the
                    // lookup so the user picks by row.
                    if (WT_List.Count == 0)
                    {
                       await DesktopClient.ShowMessageBoxAsync("Error", DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + " " + DesktopClient.activeTextBox.Text + " not found for review.\n" +
                            "  Enter another Work Ticket or use the lookup function.", false, false, false);
                        DesktopClient.ActivateInputFor("WorkTicket", "");
                        return;
                    }
                    else if (WT_List.Count == 1)
                    {
                        _CurrentWorkTicket = WT_List[0];
                    }
                    else
                    {
                        // The lookup calls back into this method with _IsWTValidated set, so
                        // returning here avoids filling the fields twice.
                        await WorkTicketLookupAsync();
                        return;
                    }
                }
                DesktopClient.PlaySuccess();
                // Cleared so the next Enter in the WorkTicket field is matched against the list
                // again.
                _IsWTValidated = false; 
                // CurrentField is still the WorkTicket field here, so it shows the chosen ticket's
                // text before focus moves.
                CurrentField.Value = _CurrentWorkTicket.ToString();
                GetField("Status").Value = ExtensionMethod.NullToEmptyString(_CurrentWorkTicket.StatusCode);
                GetField("Status").Visible = true;
                GetField("Status").ReadOnly = true; 
                // decimal.MinValue marks a quantity that was never entered and is shown as blank;
                // for example 5 is shown with DeviceSettings.DigitPattern, MinValue as "".
                GetField("QtyCompleted").Value = _CurrentWorkTicket.QtyCompleted.Equals(decimal.MinValue) ? "" : _CurrentWorkTicket.QtyCompleted.ToString(DeviceSettings.DigitPattern);
                GetField("QtyCompleted").Visible = true;
                GetField("QtyCompleted").ReadOnly = true;
                GetField("Comment").Value = ExtensionMethod.NullToEmptyString(_CurrentWorkTicket.Comment);
                GetField("Comment").Visible = true;
                GetField("Comment").ReadOnly = true;

                // Focus goes to Comment, the field whose context actions offer delete and view
                // comment.
                CurrentField = GetField("Comment");
                DesktopClient.ActivateInputFor(CurrentField);
                // Switches to showing all fields; StatusUpdateReview_OnInputFieldChanged sets
                // OneByOne again when the user goes back to the WorkTicket field.
                DesktopClient.CurrentApplication.Mode = ApplicationMode.All; 
            }
            catch (Exception exc)
            {
                // Errors are logged and shown after the try block, so the message box is not
                // awaited inside the catch.
                LogWriterClass.WriteLog("StatusUpdateReviewApplication.WorkTicketProceedAsync", String.Format("Error raised: {0}", exc.Message), "None");
                bPopMsg = true;
                strMsg = exc.Message;
            }

            if (bPopMsg == true)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        public async override Task WorkTicketLookupAsync()
        {
            bool bPopMsg = false;
            String strMsg = string.Empty;
            try
            {
                // An empty filter lists every loaded ticket; otherwise the upper-cased filter is
                // tested against the row text "SalesOrderNo-WTNumber-WTStep".
                var filter = DesktopClient.activeTextBox.FilterText.Trim();
                var filteredItems = _WorkTicketList;

                if (!string.IsNullOrEmpty(filter))
                    filteredItems = _WorkTicketList.Where(s => (s.SalesOrderNo + "-" + s.WTNumber + "-" + s.WTStep).ContainsOrStartsWith(filter.ToUpper())).ToList();


                // HIDEME_ID carries the GUID assigned at load time, so the chosen row maps back to
                // exactly one ticket even when two rows show the same text.
                var WTLookupList = filteredItems.Select(w => new { DisplayProperty = w.SalesOrderNo + "-" + w.WTNumber + "-" + w.WTStep, DetailProperty = ComposeRawDetails(w), HIDEME_ID = w.ID });

                // Null means the user closed the lookup without choosing.
                var selected = await DesktopClient.ShowLookupAsync("WorkTicket Lookup", null, WTLookupList.ToSortedBindingList());

                if (selected != null)
                {
                    // The selection is resolved against the full list, not the filtered one, using
                    // the GUID ID.
                    _CurrentWorkTicket = _WorkTicketList.FirstOrDefault(wt => wt.ID == selected.HIDEME_ID);
                    DesktopClient.SetInputText(_CurrentWorkTicket.ToString());
                    // Must be set before WorkTicketProceedAsync runs so it trusts
                    // _CurrentWorkTicket instead of parsing the input text.
                    _IsWTValidated = true;
                    await WorkTicketProceedAsync();
                }
                else
                {
                    // On cancel the current field is reactivated with empty text so the user can
                    // type or search again.
                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                }
            }
            catch (Exception exc)
            {
                bPopMsg = true;
                strMsg = exc.Message;
            }

            if (bPopMsg == true)
                await DesktopClient.ShowMessageBoxAsync("Error", strMsg, false, false,false);
        }

        /// <summary>
        /// Validates the typed status code, stores it on _CurrentWorkTicket, posts the ticket and
        /// moves focus to Comment.
        /// </summary>
        public async override Task StatusProceedAsync()
        {
            bool bPopMsg = false;
            String strMsg = string.Empty;
            try
            {
                DesktopClient.Announce();

                String strInputValue = DesktopClient.activeTextBox.Text.Trim();
                
                // No filter is passed; the lookup items are loaded on this same service object
                // before ValidateStatusCode is called on it.
                var _service = new StatusCodeBindingService(null);
                await _service.GetStatusCodeLookupItems(); 
                var response = await _service.ValidateStatusCode(strInputValue);
                                
                // A non-empty ErrorDescription is shown and the field is cleared; only after that
                // is the BooleanValue result checked.
                if (!response.ErrorDescription.Equals(string.Empty))
                {
                    await DesktopClient.ShowMessageBoxAsync(Title, response.ErrorDescription, false, false,false);

                    CurrentField.Value = string.Empty;

                    return;
                }

                if (!response.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Invalid status code.", false, false, false);

                    CurrentField.Value = string.Empty;

                    return;
                }

                DesktopClient.PlaySuccess();

                CurrentField.Value = strInputValue;
                // The code is written into the ticket object because UpdateWorkTicketInfoAsync
                // sends that object, so this must happen before the update call.
                _CurrentWorkTicket.StatusCode = strInputValue; 

                // Switched before the update so that the final ActivateInputFor lands on Comment.
                CurrentField = GetField("Comment");
                await UpdateWorkTicketInfoAsync();
                DesktopClient.ActivateInputFor(CurrentField.Name, "");
            }
            catch (Exception exc)
            {
                LogWriterClass.WriteLog("StatusUpdateReviewApplication.StatusProceedAsync", String.Format("Error raised: {0}", exc.Message), "None");
                bPopMsg = true;
                strMsg = exc.Message;
            }

            if (bPopMsg == true)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Loads status codes matching the filter text, lets the user pick one and runs it through
        /// StatusProceedAsync, which validates it again.
        /// </summary>
        public async override Task StatusLookupAsync()
        {
            bool bPopMsg = false;
            String strMsg = string.Empty;
            try
            {
                // Times only the loading of the items, which is written to the log below.
                Stopwatch timer = Stopwatch.StartNew();

                // The screen stays locked while items load; the catch unlocks it too, since an
                // exception there would leave it locked.
                DesktopClient.LockScreen("Loading... Please wait");

                var _service = new StatusCodeBindingService(DesktopClient.activeTextBox.FilterText.Trim()); 
                var lookupItems = await _service.GetStatusCodeLookupItems(); 

                DesktopClient.UnlockScreen();

                timer.Stop();

                LogWriterClass.WriteLog("StatusUpdateReviewApplication.StatusLookupAsync", String.Format("Time to load items: {0}ms", timer.ElapsedMilliseconds), "None");

                var item = await DesktopClient.ShowLookupAsync("Status code", null, lookupItems.RecordList);

                if (item != null)
                {
                    // The chosen code is placed in the input box because StatusProceedAsync reads
                    // its value from there.
                    DesktopClient.SetInputText(item.StatusCode);
                    await StatusProceedAsync();
                }
            }
            catch (Exception exc)
            {
                LogWriterClass.WriteLog("StatusUpdateReviewApplication.StatusLookupAsync", String.Format("Error raised: {0}", exc.Message), "None");
                DesktopClient.UnlockScreen();
                bPopMsg = true;
                strMsg = exc.Message;
            }

            if (bPopMsg == true)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Validates the completed quantity, stores it on _CurrentWorkTicket, posts the ticket and
        /// moves focus to Comment.
        /// </summary>
        public async override Task QuantityCompletedProceedAsync()
        {
            DesktopClient.Announce();

            bool bPopMsg = false;
            String strMsg = string.Empty;
            try
            {
                var strInputValue = DesktopClient.activeTextBox.Text.Trim();
                decimal numericValue = 0;
                // Empty input is written to the field as the decimal zero through ValueAsDecimal;
                // any other text is stored as typed and parsed below.
                if (strInputValue.IsNullOrEmpty()) 
                {
                    CurrentField.ValueAsDecimal = numericValue;
                }
                else
                {
                    CurrentField.Value = strInputValue;
                }
                // Text that does not parse or is negative is rejected and the field is cleared;
                // for example "12.5" is accepted, "-3" and "abc" are not.
                if (!decimal.TryParse(CurrentField.Value, out numericValue) || numericValue < 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", string.Format("{0} is not a valid quantity.", CurrentField.Value), false,false,false);

                    CurrentField.Value = "";
                    DesktopClient.ActivateInputFor(CurrentField);
                    return;
                }

                DesktopClient.PlaySuccess();
                
                // The accepted value is written back in DeviceSettings.DigitPattern form and also
                // set on the ticket that UpdateWorkTicketInfoAsync will post.
                CurrentField.Value = numericValue.ToString(DeviceSettings.DigitPattern);
                _CurrentWorkTicket.QtyCompleted = numericValue; 

                CurrentField = GetField("Comment");
                await UpdateWorkTicketInfoAsync();
                DesktopClient.ActivateInputFor(CurrentField.Name, "");
            }
            catch (Exception exc)
            {
                LogWriterClass.WriteLog("StatusUpdateReviewApplication.QuantityProceedAsync", string.Format("Error raised: {0}", exc.Message), "None");
                bPopMsg = true;
                strMsg = exc.Message;
            }

            if (bPopMsg == true)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false );
        }

        /// <summary>
        /// Builds the detail text for a lookup row, for example "Employee: Last, First", then
        /// "Status: ..." and "Qty Completed: ..." on the next lines.
        /// </summary>
        public string ComposeRawDetails(DelWorkTicketLookup details)
        {
            var result = string.Empty;

            try
            {
                // The employee line comes from CurrentEmployee, not from the ticket, so it is the
                // same on every row; when that employee IsEmpty its ToString is used.
                result += string.Format("Employee: {0}\n", !CurrentEmployee.IsEmpty ? CurrentEmployee.EmployeeLastName + ", " + CurrentEmployee.EmployeeFirstName : CurrentEmployee.ToString());
                // decimal.MinValue is shown as a blank quantity, as in the detail fields.
                result += string.Format("Status: {0}\nQty Completed: {1}", details.StatusCode, details.QtyCompleted.Equals(decimal.MinValue) ? "" : details.QtyCompleted.ToString(DeviceSettings.DigitPattern));
            }
            catch (Exception)
            { }

            return result;
        }

        /// <summary>
        /// Builds the five fields in the order EmployeeNo, WorkTicket, Status, QtyCompleted,
        /// Comment; StatusUpdateReview_OnInputFieldChanged compares their positions, so this order
        /// matters.
        /// </summary>
        protected void CreateInputFields()
        {
            // Clear empties the old list object before a new list replaces it.
            Fields.Clear();

            Fields = new List<Field>()
            {   new Field()
                {   
                    // Shown only when the profile asks for the employee; it is read-only, and its
                    // value is filled in GetWorkTicketsForReview.
                    Name = "EmployeeNo", 
                    ReadOnly = true,
                    Visible = false, 
                    Label = "Employee", 
                    Actions = new List<FieldAction>()
                },
                new Field() 
                {
                    Name = "WorkTicket", 
                    Visible = false, 
                    Label = DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel, 
                    ReadOnly = false, 
                    Actions = new List<FieldAction>() 
                    {
                        new FieldAction("Enter", Resources.Tool_Enter, new DoAction(WorkTicketProceed), ""),
                        DesktopClient.CreateLookupAction(true,new DoAction(WorkTicketLookup)),                        
                        new FieldAction("Keys", Resources.Tool_Keyboard, new DoAction(Show_Keyboard), "")                       
                    }
                },                        
                new Field()
                {
                    Name = "Status", 
                    Visible = false,
                    Label = "Status Code", 
                    ReadOnly = !DeviceSettings.CurrentProfile.HasLaborEntryAllowEditStatusCode,
                    Actions = new List<FieldAction>() 
                    { 
                        new FieldAction("Enter", Resources.Tool_Enter, new DoAction(StatusProceed),""),                      
                        DesktopClient.CreateLookupAction(true,new DoAction(StatusLookup)),                      
                        new FieldAction("Keys", Resources.Tool_Keyboard, new DoAction(Show_Keyboard),"")
                    }
                },
                new Field()
                {
                    Name = "QtyCompleted", 
                    ReadOnly = false,
                    Visible = false,
                    Label = "Qty Compl",                        
                    MaxLength = 8,
                    Actions = new List<FieldAction>() 
                    { 
                        new FieldAction("Enter", Resources.Tool_Enter, new DoAction(QuantityCompletedProceed),""),                                                                    
                        new FieldAction("Keys", Resources.Tool_Keyboard, new DoAction(Show_Keyboard),"")
                    }
                },
                new Field()
                {
                    Name = "Comment", 
                    ReadOnly = true,
                    Visible = false,
                    Label = "Comment",
                    Actions = new List<FieldAction>(),
                    ContextActions = new List<FieldAction>() 
                    {
                        new FieldAction("DeleteItem", Resources.DelItem_btn, new DoAction(DeleteRecord), "Delete Record"),
                        new FieldAction("Comment", new DoAction(DisplayComment), "See Comment")
                    }
                }
            };

            // Every field starts hidden; only this profile flag makes the employee field visible
            // at build time.
            if (DeviceSettings.CurrentProfile.HasStatusUpdatePromptEmployee)
                GetField("EmployeeNo").Visible = true; 
             // GetWorkTicketsForReview moves the current field to WorkTicket right after this
             // call.
             CurrentField = Fields[0]; 
                
        }

        /// <summary>
        /// Field actions are parameterless void delegates, so the task is started without being
        /// awaited; DeleteRecordAsync catches and reports its own errors.
        /// </summary>
        private void DeleteRecord()
        {
            DeleteRecordAsync();
        }

        protected async virtual Task DeleteRecordAsync()
        {
            bool bPopMsg = false;
            String strMsg = string.Empty;
            try
            {
                DesktopClient.LockScreen("Loading... Please wait");
                // Deletes the record for _CurrentWorkTicket, the ticket last shown in the detail
                // fields.
                var response = await _deleteService.DeleteSUWorkTicketRecord(_CurrentWorkTicket);
                DesktopClient.UnlockScreen();
                // On failure the server's ErrorDescription is shown and the screen is left as it
                // is.
                if (response.BooleanValue == false)
                {
                    await DesktopClient.ShowMessageBoxAsync("Server Error", string.Format("{0} {1} has not been removed.  The server returned:\n{2}", DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel, _CurrentWorkTicket.ToString(), response.ErrorDescription), false, false, false);
                    return;
                }

               await DesktopClient.ShowMessageBoxAsync("Delete Complete", string.Format("{0} {1} has been removed.", DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel, _CurrentWorkTicket.ToString()), false, false, false);

                // After a successful delete the list and the fields are rebuilt from scratch and
                // the lookup opens again, or the screen closes when no tickets remain.
                await GetWorkTicketsForReview(); 
            }
            catch (Exception exc)
            {
                LogWriterClass.WriteLog("StatusUpdateReviewApplication.DeleteRecordAsync", String.Format("Error raised: {0}", exc.Message), "None");
                // Unlocks here because an exception in the delete call would skip the unlock
                // above.
                DesktopClient.UnlockScreen();
                bPopMsg = true;
                strMsg = exc.Message;
            }

            if (bPopMsg == true)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Returns true on both paths. Fetching tickets comes first; only a non-empty list leads to
        /// the base initialisation, the field build and the first lookup.
        /// </summary>
        protected async virtual Task<bool> GetWorkTicketsForReview()
        {
            await GetWorkTicketForReviewAsync();
            // GetWorkTicketForReviewAsync leaves an empty list when loading fails, so a failed
            // load also ends in this message and closes the screen.
            if (_WorkTicketList == null || !_WorkTicketList.Any())
            {
                await DesktopClient.ShowMessageBoxAsync("Review Empty", "There are no " + DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + "(s) for review.", false, false, false);
                DesktopClient.CloseCurrentApplication();
                return true; 
            }
             
            // The fields built next replace any field list left from the base initialisation.
            await base.Init("EmployeeNo");
            CreateInputFields();
            if (DeviceSettings.CurrentProfile.HasStatusUpdatePromptEmployee)
                GetField("EmployeeNo").Value = CurrentEmployee.EmployeeLastName + ", " + CurrentEmployee.EmployeeFirstName; 
            CurrentField = GetField("WorkTicket");
            // Cleared so the lookup opened below lists every ticket instead of an old search.
            DesktopClient.activeTextBox.FilterText = string.Empty;
            _CurrentWorkTicket = null;
            AdjustVisibleFields(CurrentField);
            DesktopClient.ActivateInputFor(CurrentField); 

            // Opens the lookup right away, so the user starts by picking a ticket.
            await WorkTicketLookupAsync();

            return true; 
        }   
                
        /// <summary>
        /// Posts _CurrentWorkTicket to the labor entry update endpoint with the company code and
        /// application module, and reports any failure in a message box.
        /// </summary>
        protected async virtual Task UpdateWorkTicketInfoAsync()
        {
            bool bPopMsg = false;
            String strMsg = string.Empty;
            try
            {
                DesktopClient.LockScreen("Loading... Please wait");

                var response = await DesktopClient.PostJsonResponseSetAsync(string.Format("LaborEntry/UpdateWorkTicketInfo?companyCode={0}&appModule={1}", DeviceSettings.CurrentCompanyCode, DeviceSettings.CurrentCompany.ApplicationModule),
                                                                                        _CurrentWorkTicket, "Updating " + DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + " info...", true, 45, CompressionRequestMode.None);

                // A null response, a non-empty ErrorDescription and a false BooleanValue each show
                // a message and return; the finally block still unlocks.
                if (response == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while updating " + DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + "'s information.", false, false, false);

                    return;
                }
                    
                if (!response.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", response.ErrorDescription, false, false, false);

                    return;
                }

                if (response.BooleanValue == false)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", response.ErrorDescription, false, false, false);

                    return;
                }
                // The screen is unlocked here after a successful response; the finally block
                // covers the other paths.
                DesktopClient.UnlockScreen();

            }
            catch (Exception exc)
            {
                LogWriterClass.WriteLog("LaborEntryReviewApplication.UpdateWorkTicketInfoAsync", String.Format("Error raised: {0}", exc.Message), "None");
                bPopMsg = true;
                strMsg = exc.Message;
            }
            finally
            {
                DesktopClient.UnlockScreen();
            }

            if (bPopMsg == true)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Fills _WorkTicketList from the server for the current employee, company ERP code, user
        /// and module.
        /// </summary>
        protected async Task GetWorkTicketForReviewAsync()
        {
            // Starts from a new empty list so any failure below leaves an empty list, never null.
            _WorkTicketList = new List<DelWorkTicketLookup>();

            try
            {
                // A null CurrentEmployee gives an empty employeeNo, since string.Format writes
                // null arguments as empty text.
                var lookupSet = await DesktopClient.GetJsonAsync<Lookup<DelWorkTicketLookup>>(string.Format("Delete/DeleteStatusUpdateWorkTicketLookup?employeeNo={0}&companyCode={1}&userID={2}&appModule={3}",
                                                                                                            CurrentEmployee?.EmployeeNumber, DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(),
                                                                                                            DeviceSettings.CurrentUser.UserCode, DeviceSettings.CurrentCompany.ApplicationModule),
                                                                                                            "Please wait. Retrieving "+ DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel +"(s) for deletion...", true, 50, CompressionRequestMode.WiFi);

                // On a server error the message is shown and the list stays empty.
                if (!lookupSet.ErrorDescription.IsNullOrEmpty())
                {
                    await  DesktopClient.ShowMessageBoxAsync("Error", lookupSet.ErrorDescription, false, false, false);
                    DesktopClient.UnlockScreen();
                }
                else
                {
                    _WorkTicketList.AddRange(lookupSet.RecordList);
                }

                // A new GUID is set on each record so lookup rows can be told apart even when
                // their display text matches.
                _WorkTicketList.ForEach(wt => { wt.ID = Guid.NewGuid().ToString(); });
            }
            catch (Exception exc)
            {
                // Failures are only logged; no message is shown here, and the empty list is
                // reported by GetWorkTicketsForReview.
                LogWriterClass.WriteLog("StatusUpdateReviewApplication.ValidateEmployeeNumberAsync", String.Format("Error raised: {0}", exc.Message), "None");

            }
        }

        /// <summary>
        /// Started without being awaited, as field action delegates return void.
        /// </summary>
        private void DisplayComment()
        {
            DisplayCommentAsync();
        }

        private async Task DisplayCommentAsync()
        {
            try
            {
                // Any exception, for example when no ticket is selected, is swallowed and nothing
                // is shown.
                await DesktopClient.ShowMessageBoxAsync("Comment", _CurrentWorkTicket.Comment.NullToEmptyString(), false, false, false);
            }
            catch (Exception)
            {
            }
        }

        private void StatusUpdateReview_OnInputFieldChanged(object sender, FieldChangedEventArgs e)
        {
            // Acts only when moving back or staying put, not forward: for example from Comment
            // (index 4) to WorkTicket (index 1) the test 4 < 1 fails and the block runs, while
            // WorkTicket to Status (1 < 2) is ignored.
            if (!(Fields.IndexOf(e.CurrentField) < Fields.IndexOf(e.RequestedField)))
            {
                switch (e.RequestedField.Name)
                {
                    // Going back to WorkTicket restores OneByOne mode, hides the later fields and
                    // clears the entry so a new ticket can be chosen.
                    case "WorkTicket":
                        CurrentField = GetField("WorkTicket");
                        DesktopClient.CurrentApplication.Mode = ApplicationMode.OneByOne;
                        AdjustVisibleFields("WorkTicket");
                        CurrentField.Value = "";
                        DesktopClient.ActivateInputFor(CurrentField.Name, "");
                        break;                           
                }
            }
        }


        /// <summary>
        /// Detaches both handlers attached in Init and switches off AllowReadonlyFieldFocus again;
        /// e is not changed, so closing goes ahead.
        /// </summary>
        public override void EvtetroApplicationClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            OnEvtetroApplicationClosing -= EvtetroApplicationClosing;
            OnInputFieldChanged -= StatusUpdateReview_OnInputFieldChanged;
            DesktopClient.AllowReadonlyFieldFocus = false;
        }        
    }
}
