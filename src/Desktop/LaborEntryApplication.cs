/*
 * Runs a field-by-field labor entry screen. The user enters an employee, then a batch if batches
 * are in use, a work ticket, an activity code, a department, a status, a comment, a completed
 * quantity and the hours worked. Each field's Enter action calls a Proceed method. It validates
 * the text in the active textbox through a server service, stores the result in the shared state
 * (CurrentEmployee, BatchNo, _workTicket, _workTicketInfo, _IsTrackIn, the times and the
 * quantity), then points CurrentField at the next field and activates it. Each Lookup method loads
 * a list, puts the chosen value in the textbox and runs the matching Proceed method. Profile flags
 * decide which fields appear and when SaveTransaction builds a PopulateLaborEntryItem from that
 * state and posts it. The employee must be validated before the batch and work ticket steps, and
 * the work ticket before the activity, department and status steps, because the later steps read
 * what the earlier ones stored.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Globalization;

using Evtetro.Common;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Services;
using Evtetro.WMS.Desktop.Properties;
using ExtensionMethod = Evtetro.WMS.Desktop.ExtensionMethod;
using System.Threading.Tasks;

#endregion

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// Labor entry application built on the shared EvtetroApplication base. The fields below carry
    /// state from one Proceed handler to the next. Nothing in this class clears them after a save;
    /// the next validation simply overwrites them.
    /// </summary>
    public sealed class LaborEntryApplication : EvtetroApplication
    {
        #region --Variables--

        /// <summary>
        /// Work ticket parsed from the validated input. SaveTransaction and PerformAutoTrackOut
        /// read SalesOrderNo, WTNumber and WTStep from it, so WorkTicketProceedAsync must have
        /// succeeded before either of them runs.
        /// </summary>
        WorkTicketLookup _workTicket;
        /// <summary>
        /// First record returned by work ticket validation. Its DepartmentNo can be replaced by the
        /// employee's department when empty, or by DepartmentProceedAsync, and that final value is
        /// what gets posted.
        /// </summary>
        WorkTicketInfo _workTicketInfo;
        /// <summary>
        /// Quantity sent with the transaction. QuantityCompletedProceedAsync sets it through
        /// decimal.TryParse, and it stays 0 when quantity tracking is off in the profile.
        /// </summary>
        decimal _qtyCompleted;
        /// <summary>
        /// Raw text of the hours-worked field, captured only in track-time mode.
        /// </summary>
        string _totalTime;
        /// <summary>
        /// Start of the labor period. PrepareTrackInTrackOutEntry sets it to now or to the
        /// employee's StartDate. HoursWorkedProceedAsync derives it as the end time minus the
        /// entered duration.
        /// </summary>
        DateTime _startTime;
        /// <summary>
        /// End of the labor period. It is only posted when _IsTrackIn is false; a track-in sends an
        /// empty EndDate.
        /// </summary>
        DateTime _endTime;
        /// <summary>
        /// Copied from the validated work ticket. True means the entry opens a track-in: no end
        /// date or comment is posted, the quantity field is read-only, and the status is taken from
        /// the ticket.
        /// </summary>
        bool _IsTrackIn;

        /// <summary>
        /// Direct references to each field so handlers can jump to a specific one.
        /// CreateInputFields adds them to Fields in this order, leaving out the batch field when
        /// labor time dilution is None.
        /// </summary>
        Field _employeeNumberField, _batchNumberField, _workTicketField, _activityCodeField, _departmentField,
              _statusField, _qtyCompletedField, _startTimeField, _endTimeField, _hoursWorkedField, _commentField;

        #endregion

        #region --EvtetroApplication Methods--

        /// <summary>
        /// Default title, key and one-by-one mode used when the application is created without
        /// arguments.
        /// </summary>
        public LaborEntryApplication() : this("Labor Entry", "LaborEntry", ApplicationMode.OneByOne) { }

        /// <summary>
        /// The base constructor receives title, key and mode. Actions is started as an empty list,
        /// and field-level actions are attached later in CreateInputFields.
        /// </summary>
        public LaborEntryApplication(string title, string key, ApplicationMode mode)
            : base(title, key, mode)
        {
            Actions = new List<FieldAction>();
        }

        /// <summary>
        /// Initializes the LaborEntryApplication with the given initial field and field value.
        /// </summary>
        /// <param name="firstField"></param>
        /// <param name="firstFieldValue"></param>
        /// <returns>Awaitable Task</returns>
        public async override Task Init(string firstField = null, string firstFieldValue = null)
        {
            // The base Init is awaited first. The fields built next replace Fields and make the
            // employee field current. PostUrl is fixed to transaction code 73 and the current
            // company's ERP code, and PostAsync uses it as its second request.
            await base.Init(firstField, firstFieldValue);

            CreateInputFields();   // create the data entry fields and associate all the actions to handle their events
            /* the URL to post the collected data to */
            this.PostUrl = String.Format("Populate/ProceedManufacturingTransactions?tranCode={0}&companyCode={1}", 73, 
                                                                                                                    DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString());

            /* subscribe to close event & pass on to the app base */
            this.OnEvtetroApplicationClosing += EvtetroApplicationClosing;

            DesktopClient.AllowReadonlyFieldFocus = true;   // Allow focus to readonly textboxes
        }

        /// <summary>
        /// Proceeds to validate the entered Batch and activates the Work Ticket field.
        /// </summary>
        /// <returns></returns>
        public override async Task BatchProceedAsync()
        {
            // Every handler uses the same error pattern: exceptions are caught and logged, the
            // flag and message are kept, and the message box is awaited after the catch block
            // instead of inside it.
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                DesktopClient.Announce(true);

                // The value is read from the active textbox, not CurrentField.Value, so lookups
                // and BatchNextAsync must call SetInputText before running this method.
                string strInputValue = DesktopClient.activeTextBox.Text.Trim();

                // A non-empty batch is validated on the server. An empty one is accepted only when
                // the profile allows skipping it, and then BatchNo is stored as empty.
                if (!strInputValue.IsNullOrEmpty())
                {
                    // Non-numeric text is rejected before any server call. The field is cleared
                    // and focus stays on the batch field.
                    if (!strInputValue.IsNumeric())
                    {
                        await DesktopClient.ShowMessageBoxAsync("Warning", "This input allows only Numeric values.", false);

                        CurrentField.Value = string.Empty;
                        DesktopClient.ActivateInputFor(CurrentField);

                        return;
                    }
                    else
                    {
                        // Numeric input is padded to five digits, for example "42" becomes
                        // "00042". Input already five or more characters long is left as is; the
                        // field's MaxLength is 5.
                        strInputValue = strInputValue.PadLeft(5, '0');

                        // The padded number is checked against the current employee, because
                        // ValidateBatchNumberAsync passes CurrentEmployee.ToString() to the
                        // service.
                        ResponseSet oResult = await ValidateBatchNumberAsync(strInputValue);

                        // Server error text takes precedence over BooleanValue. On either failure
                        // the screen is unlocked, the batch field is re-activated and the base
                        // bIsValidating flag is cleared before returning.
                        if (!oResult.ErrorDescription.IsNullOrEmpty())
                        {
                            await DesktopClient.ShowMessageBoxAsync("Error", oResult.ErrorDescription, false);

                            DesktopClient.UnlockScreen();
                            DesktopClient.ActivateInputFor(CurrentField);
                            bIsValidating = false; 

                            return;
                        }

                        // A response with no error text but BooleanValue false means the server
                        // rejected this batch for the employee.
                        if (!oResult.BooleanValue)
                        {
                            await DesktopClient.ShowMessageBoxAsync("Error", "Invalid Batch number.", false);

                            DesktopClient.UnlockScreen();
                            DesktopClient.ActivateInputFor(CurrentField);
                            bIsValidating = false; 

                            return;
                        }
                        else
                        {
                            DesktopClient.PlaySuccess();

                            // The padded value goes to both the base BatchNo property and the
                            // field. SaveTransaction validates BatchNo again before posting.
                            BatchNo = CurrentField.Value = strInputValue;
                        }
                    }
                }
                else
                {
                    // Skipping needs both AllowSkipBatchPrompt and a dilution mode other than
                    // None. For example, AllowSkipBatchPrompt true with dilution None still shows
                    // "Batch can not be skipped." and leaves focus where it was.
                    if (!(DeviceSettings.CurrentProfile.AllowSkipBatchPrompt && DeviceSettings.CurrentProfile.LaborTimeDilution != EvtetroApplication.LaborTimeDilutions.None))
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", "Batch can not be skipped.", false);

                        return;
                    }

                    // With the skip allowed, an empty BatchNo is carried on; SaveTransaction still
                    // sends it through ValidateBatchNumberAsync when dilution is on.
                    BatchNo = string.Empty;
                }

                // Both successful paths, validated and skipped, continue to the work ticket field.
                CurrentField = _workTicketField;
                DesktopClient.ActivateInputFor(_workTicketField);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntry.BatchProceedAsync", String.Format("Error raised: {0}", ex.Message), AppVariables.gEnumAppMode.None.ToString());
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false);
            }
        }

        /// <summary>
        /// Calls the Lookup screen showing the list of Batch Numbers
        /// </summary>
        /// <returns></returns>
        public override async Task BatchLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                // The stopwatch covers only the server load of the batch list, and its time is
                // written to the log.
                Stopwatch oStopWatch = Stopwatch.StartNew();
                DesktopClient.LockScreen("Loading... Please wait", true);

                // The filter text is captured before the lookup screen opens and is applied
                // locally to the returned list below.
                var strFilter = DesktopClient.activeTextBox.FilterText.Trim(); // store filtertext.

                // GetBatchNumberLookupAsync catches its own exceptions, shows them, and returns an
                // empty Lookup instead of throwing.
                var oResult = await GetBatchNumberLookupAsync();

                DesktopClient.UnlockScreen();

                oStopWatch.Stop();

                LogWriterClass.WriteLog("LaborEntry.BatchLookupAsync", $"Time to load items: {oStopWatch.ElapsedMilliseconds}ms", "None");

                // Each record is reduced to BatchNo and Comment, kept when BatchNo matches the
                // filter through ContainsOrStartsWith, and sorted by BatchNo. An empty filter is
                // passed straight to ContainsOrStartsWith.
                var batchNumberList = oResult.RecordList.Select(s => new { s.BatchNo, s.Comment}).Where(b => b.BatchNo.ContainsOrStartsWith(strFilter)).OrderBy(b => b.BatchNo);

                var selectedResult =  await DesktopClient.ShowLookupAsync("Batch Lookup", null, batchNumberList);

                // A null result means the lookup was closed without a choice, and nothing changes.
                if (selectedResult != null)
                {
                    // The chosen batch is written to the textbox so BatchProceedAsync validates it
                    // exactly like typed input.
                    DesktopClient.SetInputText(selectedResult.BatchNo);

                    await BatchProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntry.BatchLookupAsync", String.Format("Error raised: {0}", ex.Message), AppVariables.gEnumAppMode.None.ToString());
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false);
            }
        }

        /// <summary>
        /// Calls the API to get the next Batch Number in line and assigns to the Batch Number field
        /// </summary>
        /// <returns>Awaitable Task</returns>
        public async override Task BatchNextAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            // Asks the server for the next batch number for the current company; no employee is
            // sent in this request.
            ResponseSet oResult = null;

            try
            {
                oResult = await DesktopClient.GetJsonAsync<ResponseSet>($"LaborEntry/GetNextBatchNo?&companyCode={DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()}");

                // A null response is treated as a communication failure. The current field is
                // re-activated with empty text.
                if (oResult == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "There was a communication error to the server.  Please try again.", false);

                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                }
                else if (!oResult.StringValue.IsNullOrEmpty())
                {
                    // The number is stored in BatchNo and the field, then copied to the textbox,
                    // because BatchProceedAsync reads and pads the textbox text.
                    BatchNo = CurrentField.Value = oResult.StringValue;

                    DesktopClient.SetInputText(BatchNo);

                    await BatchProceedAsync();
                }
                else if (!oResult.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResult.ErrorDescription, false);

                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                }                
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntry - BatchNextAsync", "Error raised: " + ex.Message, "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false);
            }
        }

        /// <summary>
        /// Validates the entered Work Ticket and activates the succeeding Activity Code field.
        /// </summary>
        /// <returns></returns>
        public override async Task WorkTicketProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                // The ticket is validated for the LaborTracking transaction code together with the
                // current BatchNo, which is empty when no batch was entered.
                DesktopClient.Announce(true);

                string strInputValue = DesktopClient.activeTextBox.Text.Trim();

                //validate the entered workticket
                Lookup<WorkTicketInfo> oResult = await ValidateWorkTicketAsync(strInputValue, ExtensionMethod.TransactionCode.LaborTracking, BatchNo.NullToEmptyString());

                // A null result is reported as an internal error, and the work ticket field is
                // re-activated.
                if (oResult == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating item.", false);

                    DesktopClient.UnlockScreen();
                    DesktopClient.ActivateInputFor(CurrentField);
                    bIsValidating = false; 

                    return;
                }

                // Server error text stops the step, and the work ticket field stays active for
                // another entry.
                if (!oResult.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResult.ErrorDescription, false);

                    DesktopClient.UnlockScreen();
                    DesktopClient.ActivateInputFor(CurrentField);
                    bIsValidating = false; 

                    return;
                }

                // An empty record list means the ticket was not found. The message uses the
                // profile's configured label for work tickets.
                if (oResult.RecordList.Count == 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + " not found.", false);

                    DesktopClient.UnlockScreen();
                    bIsValidating = false; 

                    return;
                }

                // Only the first matching record is used for the rest of the entry.
                _workTicketInfo = oResult.RecordList.First();

                DesktopClient.PlaySuccess();    //play sound when validation passed

                // The validated raw input is parsed into a WorkTicketLookup for the current
                // application module. Its ToString form is what the field displays.
                _workTicket = new WorkTicketLookup(strInputValue, true, DeviceSettings.CurrentCompany.ApplicationModule);

                CurrentField.Value = _workTicket.ToString();    //store the validated value in the field

                // The status field is unlocked here, but SetStatusCode may set ReadOnly again
                // depending on track-in state and the profile.
                _statusField.ReadOnly = false;

                // Track-in state comes from the server's record for this ticket, not from the
                // user.
                _IsTrackIn = _workTicketInfo.IsTrackIn;

                // For a track-out, the employee's StartDate is taken from the ticket's
                // TrackInDate. PrepareTrackInTrackOutEntry later parses it with DateTime.Parse to
                // become _startTime.
                if (!_IsTrackIn)
                {
                    CurrentEmployee.StartDate = _workTicketInfo.TrackInDate;
                }

                // An empty ticket department falls back to the employee's own department, so later
                // steps always read DepartmentNo from _workTicketInfo.
                if (_workTicketInfo.DepartmentNo.IsNullOrEmpty())
                {
                    _workTicketInfo.DepartmentNo = CurrentEmployee.DepartmentNumber;
                }

                // When the ticket already carries an activity code, the activity step is skipped:
                // the code is shown and SetStatusCode picks the next field. Otherwise the user is
                // sent to the activity code field.
                if (!_workTicketInfo.ActivityCode.IsNullOrEmpty())
                {
                    _activityCodeField.Value = _workTicketInfo.ActivityCode;
                    _activityCodeField.Visible = true;
                    SetStatusCode();
                }
                else
                {
                    CurrentField = _activityCodeField;
                }

                // SetStatusCode and SetInputAfterActivityCode set CurrentField on every branch, so
                // this activates the field they chose.
                DesktopClient.ActivateInputFor(CurrentField);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntry - WorkTicketProceedAsync", String.Format("Error raised: {0}", ex.Message), AppVariables.gEnumAppMode.None.ToString());
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false);
            }
        }

        /// <summary>
        /// Calls the Lookup screen showing the list of Work Tickets
        /// </summary>
        /// <returns></returns>
        public override async Task WorkTicketLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                Stopwatch oStopWatch = Stopwatch.StartNew();
                DesktopClient.LockScreen("Loading... Please wait", true);

                string strfilter = DesktopClient.activeTextBox.FilterText.Trim();

                // The binding service is created with the filter text and loads its pages before
                // the screen is unlocked. The service itself, not a list, is handed to the bound
                // lookup.
                WorkTicketBindingService _service = new WorkTicketBindingService(strfilter);
                await _service.LoadQueuedPages();

                DesktopClient.UnlockScreen();

                oStopWatch.Stop();

                LogWriterClass.WriteLog("LaborEntry.WorkTicketLookup", String.Format("Time to load items: {0}ms", oStopWatch.ElapsedMilliseconds), AppVariables.gEnumAppMode.None.ToString());

                // sends the whole list to the Lookup screen - activates the ListLookupActivity
                WorkTicketLookupMicro selectedResult = await DesktopClient.
                ShowBoundWorkTicketLookupAsync(DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel ?? "", _service);

                //checks if an item was selected in the lookup
                if (selectedResult != null)
                {
                    // Writing the selection to the textbox lets WorkTicketProceedAsync validate it
                    // the same way as typed input.
                    DesktopClient.SetInputText(selectedResult.WorkTicket);     // place the selected result in the active textbox

                    // directly performs the validation of the selected input
                    await WorkTicketProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntry.WorkTicketLookup", String.Format("Error raised: {0}", ex.Message), AppVariables.gEnumAppMode.None.ToString());
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false);
            }
        }
        /// <summary>
        /// Stores the comment, then picks the next field from the profile. Track-time mode goes to
        /// the track-in/out setup, quantity tracking goes to the quantity field, and otherwise the
        /// hours-worked field is shown empty.
        /// </summary>
        public override async Task CommentProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                DesktopClient.Announce(true);

                // The trimmed comment is kept on the field. SaveTransaction sends it only when the
                // entry is not a track-in, and an empty comment is allowed.
                _commentField.Value = DesktopClient.activeTextBox.Text.Trim();

                if (DeviceSettings.CurrentProfile.HasLaborEntryTrackTime)
                {
                    // In track-time mode the comment is followed directly by the track-in/out
                    // setup, which sets CurrentField itself.
                    PrepareTrackInTrackOutEntry();
                }
                else if (DeviceSettings.CurrentProfile.HasLaborEntryAllowTrackQtyCompleted)
                {
                    CurrentField = _qtyCompletedField;
                    CurrentField.ReadOnly = false;
                }
                else
                {
                    CurrentField = _hoursWorkedField;
                    CurrentField.Value = string.Empty;
                }

                DesktopClient.ActivateInputFor(CurrentField);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntryApplication - CommentProceedAsync", String.Format("Error raised: {0}", ex.Message), AppVariables.gEnumAppMode.None.ToString());
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false);
            }

        }
        /// <summary>
        /// Posts all the collected data to the server.
        /// </summary>
        /// <returns></returns>
        public async override Task PostAsync()
        {
            // The user must confirm first. Answering No clears the current field and textbox and
            // sends nothing.
            var result = await DesktopClient.ShowMessageBoxAsync("Confirmation", "Do you want to submit the data you have collected to the server?", true);

            if (result == DialogResult.No)
            {
                DesktopClient.ActivateInputFor(CurrentField.Name, "");
                CurrentField.Value = string.Empty;
                DesktopClient.SetInputText(string.Empty);
                return;
            }

            // The first request asks the server to split the collected labor time for this device,
            // company and module. The collected data is submitted only when that split reports
            // success.
            ResponseSet oRes = await DesktopClient.GetJsonAsync<ResponseSet>(string.Format("Populate/PerformSplitLaborTime?deviceID={0}&companyCode={1}&appModule={2}", DeviceSettings.DeviceId,
                                                                                                                DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(),
                                                                                                                DeviceSettings.CurrentCompany.ApplicationModule));

            // A null split response skips both messages and goes straight to the field reset at
            // the end.
            if (oRes != null)
            {
                if (!oRes.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Server Error", String.Format("The server returned this message while trying to split your collected Labor data:\n{0}",
                                                                                           oRes.ErrorDescription), false);

                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                }
                else
                {
                    // The second request goes to the PostUrl built in Init, with
                    // isLaborTimeDilutionOn=True added when dilution is not None.
                    ResponseSet oResInner = await DesktopClient.GetJsonAsync<ResponseSet>(PostUrl +
                                                                            (DeviceSettings.CurrentProfile.LaborTimeDilution != EvtetroApplication.LaborTimeDilutions.None ?
                                                                            "&isLaborTimeDilutionOn=True" : string.Empty));
                    // A null submit response is not reported; control falls through to the same
                    // reset.
                    if (oResInner != null)
                    {
                        if (!oResInner.BooleanValue)
                        {
                            await DesktopClient.ShowMessageBoxAsync("Server Error", String.Format("The server returned this message while trying to submit your collected data:\n{0}",
                                                                                                  oResInner.ErrorDescription), false);
                            DesktopClient.ActivateInputFor(CurrentField.Name, "");
                        }
                        else if (oResInner.Int32Value > 0)
                        {
                            await CheckTranStatus(ExtensionMethod.TransactionCode.LaborTracking, "Collected data was sent to be imported. Press OK to continue or Results to see order status.");
                        }
                        else
                        {
                            await DesktopClient.ShowMessageBoxAsync("No Data", "There are no data for submitting to the server.", false);
                        }
                    }
                }
            }

            // Every path that reaches here, whether success, server error or null response, resets
            // the visible fields around the current field and clears its value and the textbox.
            AdjustVisibleFields(CurrentField);

            DesktopClient.ActivateInputFor(CurrentField);
            CurrentField.Value = string.Empty;
            DesktopClient.SetInputText(string.Empty);
        }

        /// <summary>
        /// Clears the current context and opens the review screen for manufacturing transactions.
        /// </summary>
        /// <returns></returns>
        public async override Task OpenReviewAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                // The current input is cleared before the review application opens, so any
                // half-typed value is discarded.
                CurrentField.Value = "";
                DesktopClient.activeTextBox.Text = "";

                // The review application is registered under the key "LaborEntryReview" and given
                // the current employee, both as the object and as its string form for
                // RunApplication.
                EvtetroApplication paApplication = (EvtetroApplication)DesktopClient.RegisterReviewApp("LaborEntryReview");
                paApplication.CurrentEmployee = CurrentEmployee;

                DesktopClient.RunApplication(paApplication, false, CurrentEmployee.ToString());
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntry - OpenReviewAsync", String.Format("Error raised: {0}", ex.Message), AppVariables.gEnumAppMode.None.ToString());
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false);
            }
        }

        #endregion

        #region --LaborEntry Methods--

        /// <summary>
        /// Validates the entered Employee and activates the succeeding field depending on their assigned batch no (if one exists).
        /// </summary>
        /// <returns></returns>
        public override async Task EmployeeNoProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                DesktopClient.Announce(true);

                string strInputValue = DesktopClient.activeTextBox.Text.Trim();

                // The employee is validated for the LaborTracking transaction code. The wrapper
                // returns an empty Lookup if the service call throws.
                Lookup<Employee> oResult = await ValidateEmployeeNumberAsync(strInputValue);

                // Server error text keeps the user on the employee field.
                if (!oResult.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResult.ErrorDescription, false);

                    DesktopClient.UnlockScreen();
                    DesktopClient.ActivateInputFor(CurrentField);
                    bIsValidating = false; 

                    return;
                }

                // No matching record means the employee was not found. The screen is unlocked but
                // the field is not re-activated here.
                if (oResult.RecordList.Count == 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Employee not found.", false);

                    DesktopClient.UnlockScreen();
                    bIsValidating = false; 

                    return;
                }

                DesktopClient.PlaySuccess();    //play sound when validation passed

                // CurrentEmployee feeds later steps: batch validation and lookup send its string
                // form, work ticket handling reads its StartDate and department, and
                // SaveTransaction posts its department and number.
                CurrentEmployee = oResult.RecordList.First();


                CurrentEmployee = oResult.RecordList.First();  //get the first valid employee from the result returned

                // After validation the field displays "LastName, FirstName" instead of the number
                // that was typed.
                CurrentField.Value = CurrentEmployee.EmployeeLastName + ", " + CurrentEmployee.EmployeeFirstName;    //show the employee name

                // With dilution None there is no batch step, because CreateInputFields removed the
                // field. BatchNo is cleared and the flow jumps to the work ticket.
                if (DeviceSettings.CurrentProfile.LaborTimeDilution == EvtetroApplication.LaborTimeDilutions.None)
                {
                    BatchNo = string.Empty;

                    CurrentField = _workTicketField;
                }
                else
                {
                    // With dilution on, the batch step is shown and prefilled from the batch
                    // already assigned to the employee, if any.
                    BatchNo = CurrentEmployee.BatchNo.NullToEmptyString();

                    CurrentField = _batchNumberField;
                    CurrentField.ReadOnly = false;

                    // When no batch is assigned, the field gets a Next action instead of Lookup.
                    // Trace: [Enter, Lookup, Submit, Keys] gets Next inserted at index 2, giving
                    // [Enter, Lookup, Next, Submit, Keys], then Lookup is removed, leaving [Enter,
                    // Next, Submit, Keys].
                    if (BatchNo.IsNullOrEmpty())
                    {
                        CurrentField.Value = string.Empty;

                        if (!(_batchNumberField.Actions.Any(fa => fa.Name == "Next")))
                        {
                            _batchNumberField.Actions.Insert(2, DesktopClient.CreateNextBatchAction(DesktopClient.AppHeaderModel.IsLiveMode, BatchNext));
                        }

                        // SingleOrDefault would throw if two actions shared the name. The Any
                        // checks before each Insert keep at most one Next and one Lookup.
                        FieldAction fault = _batchNumberField.Actions.SingleOrDefault(a => a.Name == "Lookup");
                        if (fault != null)
                        {
                            _batchNumberField.Actions.Remove(fault);
                        }
                    }
                    else
                    {
                        // When a batch is assigned, Lookup replaces Next. Trace: [Enter, Next,
                        // Submit, Keys] loses Next to give [Enter, Submit, Keys], then Lookup is
                        // inserted at index 1, giving [Enter, Lookup, Submit, Keys].
                        FieldAction faned = _batchNumberField.Actions.SingleOrDefault(a => a.Name == "Next");

                        if (faned != null)
                        {
                            _batchNumberField.Actions.Remove(faned);
                        }

                        if (!(_batchNumberField.Actions.Any(fa => fa.Name == "Lookup")))
                        {
                            _batchNumberField.Actions.Insert(1, DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupBatchNumber, BatchLookup));
                        }

                        // The assigned batch is only shown here. It is validated when the user
                        // presses Enter and BatchProceedAsync runs.
                        CurrentField.Value = BatchNo;
                    }

                    CurrentField.Visible = true;
                }

                DesktopClient.ActivateInputFor(CurrentField);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntry - EmployeeNumberProceedAsync", String.Format("Error raised: {0}", ex.Message), AppVariables.gEnumAppMode.None.ToString());
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false);
            }
        }

        /// <summary>
        /// Calls the lookup screen for Employees.
        /// </summary>
        /// <returns></returns>
        public override async Task EmployeeNoLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                Stopwatch oStopWatch = Stopwatch.StartNew();
                DesktopClient.LockScreen("Loading... Please wait", true);

                string strfilter = DesktopClient.activeTextBox.FilterText.Trim();

                EmployeeBindingService oEmployeeBindingService = new EmployeeBindingService(strfilter);

                var result = await oEmployeeBindingService.GetEmployeeLookup();

                DesktopClient.UnlockScreen();

                oStopWatch.Stop();

                LogWriterClass.WriteLog("LaborEntry.EmployeeNumberLookupAsync", String.Format("Time to load items: {0}ms", oStopWatch.ElapsedMilliseconds), AppVariables.gEnumAppMode.None.ToString());

                // Each employee becomes an anonymous row with a display name and the employee's
                // string form. That second value is what gets typed into the textbox when a row is
                // chosen.
                var employeeList = result.RecordList.Select(i => new
                {
                    HIDEME_Name = i.EmployeeLastName + ", " + i.EmployeeFirstName,
                    HIDEME_EmployeeNo = i.ToString()
                });

                // sends the whole list to the Lookup screen - activates the ListLookupActivity
                var selectedResult = await DesktopClient.ShowLookupAsync("Employees", null, employeeList);

                //checks if an item was selected in the lookup
                if (selectedResult != null)
                {
                    // The employee's string form, not the displayed name, goes to the textbox so
                    // EmployeeNoProceedAsync can validate it.
                    DesktopClient.SetInputText(selectedResult.HIDEME_EmployeeNo);

                    await EmployeeNoProceedAsync();     // directly performs the validation of the selected input
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntry.EmployeeNumberLookupAsync", String.Format("Error raised: {0}", ex.Message), AppVariables.gEnumAppMode.None.ToString());
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false);
            }
        }

        /// <summary>
        /// Validates the entered Activity Code and activates the succeeding Department field.
        /// </summary>
        /// <returns></returns>
        public override async Task ActivityCodeProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                DesktopClient.Announce(true);

                string strInputValue = DesktopClient.activeTextBox.Text.Trim();

                // The wrapper returns a fresh ResponseSet if the service throws, after showing the
                // exception message.
                ResponseSet oResult = await ValidateActivityCodeAsync(strInputValue);

                // Server error text clears the field and returns without moving focus, so the user
                // stays on the activity code.
                if (!oResult.ErrorDescription.Equals(string.Empty))
                {
                    await DesktopClient.ShowMessageBoxAsync(this.Title, oResult.ErrorDescription, false);
                    CurrentField.Value = string.Empty;

                    return;
                }

                // No error text with BooleanValue false is shown as an invalid code, using the
                // profile's activity code label.
                if (!oResult.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Invalid " + DeviceSettings.CurrentUser.MFProfile.ActivityCodeFieldLabel + ".", false);

                    CurrentField.Value = string.Empty;

                    return;
                }
                else
                {
                    DesktopClient.PlaySuccess();    //play sound when validation passed
                }

                // The accepted code stays in the field, and SaveTransaction reads it from
                // _activityCodeField.Value.
                CurrentField.Value = strInputValue;


                // The department is prefilled from the ticket, or from the employee's department
                // when the ticket had none. SetStatusCode then chooses the next field, which the
                // following line activates.
                _departmentField.Value = _workTicketInfo.DepartmentNo;
                _departmentField.Visible = true;
                SetStatusCode();
                DesktopClient.ActivateInputFor(CurrentField);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntry - ActivityCodeProceedAsync", String.Format("Error raised: {0}", ex.Message), AppVariables.gEnumAppMode.None.ToString());
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false);
            }
        }

        /// <summary>
        /// Calls the Lookup screen showing the list of Activity Codes.
        /// </summary>
        /// <returns></returns>
        public override async Task ActivityCodeLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                Stopwatch oStopWatch = Stopwatch.StartNew();
                DesktopClient.LockScreen("Loading... Please wait", true);

                string strfilter = DesktopClient.activeTextBox.FilterText.Trim();

                ActivityCodeBindingService oActivityCodeBindingService = new ActivityCodeBindingService(strfilter, "");

                var result = await oActivityCodeBindingService.GetActivityCodeLookupItems();


                DesktopClient.UnlockScreen();

                oStopWatch.Stop();

                LogWriterClass.WriteLog("LaborEntry.ActivityCodeLookupAsync", String.Format("Time to load items: {0}ms", oStopWatch.ElapsedMilliseconds), AppVariables.gEnumAppMode.None.ToString());

                // sends the whole list to the Lookup screen - activates the ListLookupActivity
                ActivityCodeLookup selectedResult = await DesktopClient.
                ShowLookupAsync(DeviceSettings.CurrentUser.MFProfile.ActivityCodeFieldLabel ?? "", null, result.RecordList);

                //checks if an item was selected in the lookup
                if (selectedResult != null)
                {
                    DesktopClient.SetInputText(selectedResult.ActivityCode);     // place the selected result in the active textbox

                    // directly performs the validation of the selected input
                    await ActivityCodeProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntry.ActivityCodeLookupAsync", String.Format("Error raised: {0}", ex.Message), AppVariables.gEnumAppMode.None.ToString());
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false);
            }
        }

        /// <summary>
        /// Validates the entered Department and activates the succeeding Status Code field.
        /// </summary>
        /// <returns></returns>
        public override async Task DepartmentProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                DesktopClient.Announce(true);

                string strInputValue = DesktopClient.activeTextBox.Text.Trim();
                // Department codes are validated through EmployeeBindingService, created without a
                // filter.
                EmployeeBindingService oActivityCodeBindingService = new EmployeeBindingService();

                ResponseSet oResult = await oActivityCodeBindingService.ValidateDepartment(strInputValue);

                // Server error text clears the field and keeps focus on the department.
                if (!oResult.ErrorDescription.Equals(string.Empty))
                {
                    await DesktopClient.ShowMessageBoxAsync(this.Title, oResult.ErrorDescription, false);
                    CurrentField.Value = string.Empty;

                    return;
                }

                // BooleanValue false without error text means the department was rejected.
                if (!oResult.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Invalid employee department.", false);

                    CurrentField.Value = string.Empty;

                    return;
                }
                else
                {
                    DesktopClient.PlaySuccess();    //play sound when validation passed
                }

                // The validated department is shown and also written into _workTicketInfo, which
                // is the value SaveTransaction and PerformAutoTrackOut post.
                CurrentField.Value = strInputValue;

                //storing the value for UpdateTransAction call
                _workTicketInfo.DepartmentNo = strInputValue;
                // Status and next-field selection run again, so a changed department still leads
                // on to status, comment, quantity or hours.
                SetStatusCode();
                DesktopClient.ActivateInputFor(CurrentField);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsage - DepartmentProceedAsync", String.Format("Error raised: {0}", ex.Message), AppVariables.gEnumAppMode.None.ToString());
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false);
            }
        }

        /// <summary>
        /// Calls the Lookup screen showing the list of Department Codes.
        /// </summary>
        /// <returns></returns>
        public override async Task DepartmentLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                Stopwatch oStopWatch = Stopwatch.StartNew();
                DesktopClient.LockScreen("Loading... Please wait", true);

                string strfilter = DesktopClient.activeTextBox.FilterText.Trim();

                // Department lookups use the same EmployeeBindingService, created with the filter
                // text.
                EmployeeBindingService oEmployeeBindingService = new EmployeeBindingService(strfilter);

                var result = await oEmployeeBindingService.GetDepartmentLookupItems();

                DesktopClient.UnlockScreen();

                oStopWatch.Stop();

                LogWriterClass.WriteLog("LaborEntry.DepartmentLookupAsync", String.Format("Time to load items: {0}ms", oStopWatch.ElapsedMilliseconds), AppVariables.gEnumAppMode.None.ToString());

                // sends the whole list to the Lookup screen - activates the ListLookupActivity
                DepartmentLookup selectedResult = await DesktopClient.ShowLookupAsync("Department", null, result.RecordList);

                //checks if an item was selected in the lookup
                if (selectedResult != null)
                {
                    // A department's code is carried in MiscellaneousCode, which is passed on for
                    // validation.
                    DesktopClient.SetInputText(selectedResult.MiscellaneousCode);     // place the selected result in the active textbox

                    // directly performs the validation of the selected input
                    await DepartmentProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntry.DepartmentLookupAsync", String.Format("Error raised: {0}", ex.Message), AppVariables.gEnumAppMode.None.ToString());
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false);
            }
        }

        /// <summary>
        /// Validates the entered Status Code and activates the succeeding Quantity Completed, Hours Worked or Comment field depending on the previously configured settings.
        /// </summary>
        /// <returns></returns>
        public override async Task StatusProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                DesktopClient.Announce(true);

                string strInputValue = DesktopClient.activeTextBox.Text.Trim();
                // A service with a null filter is enough for single-code validation.
                StatusCodeBindingService oService = new StatusCodeBindingService(null);

                ResponseSet oResult = await oService.ValidateStatusCode(strInputValue);

                // Server error text clears the field and keeps the user on the status step.
                if (!oResult.ErrorDescription.Equals(string.Empty))
                {
                    await DesktopClient.ShowMessageBoxAsync(this.Title, oResult.ErrorDescription, false);
                    CurrentField.Value = string.Empty;

                    return;
                }

                if (!oResult.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Invalid status code.", false);

                    CurrentField.Value = string.Empty;

                    return;
                }
                else
                {
                    DesktopClient.PlaySuccess();    //play sound when validation passed
                }

                // The accepted status is kept on the field for SaveTransaction. CurrentField is
                // set to quantity only as a default: SetInputAfterActivityCode then overrides it
                // according to the profile.
                CurrentField.Value = strInputValue;

                CurrentField = _qtyCompletedField;
                SetInputAfterActivityCode();
                DesktopClient.ActivateInputFor(CurrentField);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsage - StatusProceedAsync", String.Format("Error raised: {0}", ex.Message), AppVariables.gEnumAppMode.None.ToString());
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false);
            }
        }

        /// <summary>
        /// Calls the Lookup screen showing the list of Status Codes.
        /// </summary>
        /// <returns></returns>
        public override async Task StatusLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                Stopwatch oStopWatch = Stopwatch.StartNew();
                DesktopClient.LockScreen("Loading... Please wait", true);

                string strfilter = DesktopClient.activeTextBox.FilterText.Trim();

                // Status lookups build the service with the filter text and show its records
                // directly.
                StatusCodeBindingService oService = new StatusCodeBindingService(strfilter);

                var result = await oService.GetStatusCodeLookupItems();

                DesktopClient.UnlockScreen();

                oStopWatch.Stop();

                LogWriterClass.WriteLog("LaborEntry.StatusLookupAsync", String.Format("Time to load items: {0}ms", oStopWatch.ElapsedMilliseconds), AppVariables.gEnumAppMode.None.ToString());

                // sends the whole list to the Lookup screen - activates the ListLookupActivity
                StatusCodeLookup selectedResult = await DesktopClient.ShowLookupAsync("Status code", null, result.RecordList);

                //checks if an item was selected in the lookup
                if (selectedResult != null)
                {
                    // The chosen status code is validated the same way as typed input.
                    DesktopClient.SetInputText(selectedResult.StatusCode);     // place the selected result in the active textbox

                    // directly performs the validation of the selected input
                    await StatusProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntry.StatusLookupAsync", String.Format("Error raised: {0}", ex.Message), AppVariables.gEnumAppMode.None.ToString());
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false);
            }
        }

        /// <summary>
        /// Validates the entered Quantity Completed and activates the succeeding field depending on the previously configured settings.
        /// </summary>
        /// <returns></returns>
        public override async Task QuantityCompletedProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            // Announce runs before the try block, unlike the other handlers.
            DesktopClient.Announce(true);

            try
            {
                string strValue = String.Empty;

                // With quantity tracking, an empty entry counts as zero and is written back to the
                // field as a decimal. Without it, the quantity is always zero and the textbox is
                // not read.
                if (DeviceSettings.CurrentProfile.HasLaborEntryAllowTrackQtyCompleted)
                {
                    strValue = DesktopClient.activeTextBox.Text.Trim();

                    if (strValue.IsNullOrEmpty())
                    {
                        _qtyCompleted = 0.0m;
                        CurrentField.ValueAsDecimal = _qtyCompleted;
                        strValue = _qtyCompleted.ToString();
                    }
                    else
                    {
                        CurrentField.Value = strValue;
                    }
                }
                else
                {
                    _qtyCompleted = 0.0m;
                    strValue = _qtyCompleted.ToString();
                }

                // The text is parsed into _qtyCompleted with the current culture. For example,
                // "12.5" gives 12.5, "-3" parses but is rejected as negative, and "abc" fails to
                // parse. In both failure cases the field is cleared and re-activated only when
                // quantity tracking is on.
                if (decimal.TryParse(strValue, out _qtyCompleted))
                {
                    if (_qtyCompleted < 0.0m)
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", $"{strValue} is not a valid quantity.", false);

                        if (DeviceSettings.CurrentProfile.HasLaborEntryAllowTrackQtyCompleted)
                        {
                            CurrentField.Value = string.Empty;
                            DesktopClient.ActivateInputFor(CurrentField);
                        }

                        return;
                    }
                }
                else
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", $"{strValue} is not a valid quantity.", false);

                    if (DeviceSettings.CurrentProfile.HasLaborEntryAllowTrackQtyCompleted)
                    {
                        CurrentField.Value = string.Empty;
                        DesktopClient.ActivateInputFor(CurrentField);
                    }

                    return;
                }


                DesktopClient.PlaySuccess();    //play sound when validation passed

                // In track-time mode, pressing Enter here or the Track In/Track Out context action
                // posts the entry immediately.
                if (DeviceSettings.CurrentProfile.HasLaborEntryTrackTime)
                {
                    bool saveResult = await SaveTransaction();

                    // && binds tighter than ||. Auto track-out runs after a track-in when the
                    // profile has AutoTrackOut, or after a track-out when dilution is
                    // SplitAutoOut. It runs whatever SaveTransaction returned, and its own result
                    // is not used here.
                    if (_IsTrackIn && DeviceSettings.CurrentProfile.HasLaborEntryAutoTrackOut ||
                        (!_IsTrackIn && DeviceSettings.CurrentProfile.LaborTimeDilution == LaborTimeDilutions.SplitAutoOut))
                    {
                        await PerformAutoTrackOut();
                    }

                    //In both TrackIn and TrackOut, TransLaboHstrys is now being updated. So we can move directly to get next Employee Number.
                    if (saveResult)
                    {
                        CurrentField = _employeeNumberField;
                        CurrentField.Value = string.Empty;
                        AdjustVisibleFields(CurrentField);
                    }

                    DesktopClient.ActivateInputFor(CurrentField);
                }
                else
                {
                    // Outside track-time mode the quantity is followed by hours worked, which
                    // performs the save.
                    CurrentField = _hoursWorkedField;
                    CurrentField.Value = string.Empty;
                    DesktopClient.ActivateInputFor(CurrentField);
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntry - QuantityProceedAsync", String.Format("Error raised: {0}", ex.Message), AppVariables.gEnumAppMode.None.ToString());
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false);
            }
        }

        /// <summary>
        /// Handles hours worked in two modes. In track-time mode the value must be a decimal and
        /// the save uses the start and end already prepared. Otherwise the value must be four
        /// characters of HHMM, from which the start and end times are computed before saving.
        /// </summary>
        public async Task HoursWorkedProceedAsync()
        {
            DesktopClient.Announce(true);
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                string strValue = DesktopClient.activeTextBox.Text.Trim();

                // Track-time mode requires a value; an empty entry only shows a warning and leaves
                // focus as it is.
                if (DeviceSettings.CurrentProfile.HasLaborEntryTrackTime)
                {
                    if (strValue.IsNullOrEmpty())
                    {
                        await DesktopClient.ShowMessageBoxAsync("Warning", "Input required.\r\nType value or choose one from lookup list.", false);
                        return;
                    }

                    CurrentField.Value = strValue;

                    // IsValidDecimal shows no message, so only the one below is shown.
                    if (!(CurrentField.IsValidDecimal(false)))
                    {
                        // A value that is not a valid decimal is reported, and the field is
                        // re-activated with the value still in it.
                        await DesktopClient.ShowMessageBoxAsync("Error", $"{CurrentField.Value} is not a valid hours.", false);
                        DesktopClient.ActivateInputFor(CurrentField);
                        return;
                    }

                    CurrentField.Value = strValue;

                    // The raw hours text is kept in _totalTime. The posted item itself carries
                    // only start and end dates.
                    _totalTime = CurrentField.Value;

                    var saveResult = await SaveTransaction();

                    // A successful save only plays the success sound; focus is not moved to a new
                    // entry in this mode. A failed save clears the field and re-activates it.
                    if (saveResult)
                    {
                        DesktopClient.PlaySuccess();
                    }
                    else
                    {
                        CurrentField.Value = string.Empty;
                        DesktopClient.ActivateInputFor(CurrentField);
                    }
                }
                else
                {
                    TimeSpan totalHrsWorked = new TimeSpan();

                    // Outside track-time mode the entry must be exactly four characters, for
                    // example "0830". Anything else is rejected before any parsing.
                    if (strValue.Length != 4)
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", "Please enter time in HHMM format.", false);

                        CurrentField.Value = string.Empty;

                        return;
                    }

                    // The converted string must parse as a TimeSpan, or the field is cleared and
                    // nothing is saved.
                    if (!TimeSpan.TryParse(strValue.ConvertStringToTimeFormat(), out totalHrsWorked))
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", "Entered value is not recognized as a valid time.", false);

                        CurrentField.Value = string.Empty;

                        return;
                    }

                    // The period is taken to end now and start that long before. For a parsed
                    // duration of 2 hours and an end time of 14:15, the start becomes 12:15 the
                    // same day.
                    _endTime = DateTime.Now;
                    _startTime = new DateTime(_endTime.Ticks - totalHrsWorked.Ticks);
                    // Forcing _IsTrackIn to false makes SaveTransaction send the end date and the
                    // comment.
                    _IsTrackIn = false;

                    var result = await SaveTransaction();

                    if (result)
                    {
                        DesktopClient.PlaySuccess();

                        // After a successful save the flow returns to the employee field. On both
                        // outcomes the current field is then cleared and re-activated.
                        CurrentField = _employeeNumberField;
                        AdjustVisibleFields(CurrentField);
                    }
                    else
                    {
                        CurrentField.Value = string.Empty;
                    }

                    CurrentField.Value = string.Empty;
                    DesktopClient.ActivateInputFor(CurrentField);
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntry - QuantityProceedAsync", String.Format("Error raised: {0}", ex.Message), AppVariables.gEnumAppMode.None.ToString());
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false);
            }
        }

        /// <summary>
        /// Posts the entry built from the shared state and returns whether the caller may move on.
        /// It returns true on success and also for an error text containing "TRACK", after telling
        /// the user to track in again.
        /// </summary>
        public async Task<bool> SaveTransaction()
        {
            // If neither post below is made, this default object reaches the result checks that
            // follow.
            ResponseSet oResult = new ResponseSet();

            // With dilution on, BatchNo is validated again just before posting. Only the error
            // text is checked here, not BooleanValue.
            if (DeviceSettings.CurrentProfile.LaborTimeDilution != EvtetroApplication.LaborTimeDilutions.None)
            {
                ResponseSet oBatchResult = await ValidateBatchNumberAsync(BatchNo);
                if (!oBatchResult.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oBatchResult.ErrorDescription, false);
                    DesktopClient.ActivateInputFor(CurrentField);
                    return false; //exit
                }
            }

            // The item is posted only when the client version reported by ConnectItVersion is at
            // least the threshold shown, or when the client is not in live mode.
            if (DesktopClient.ConnectItVersion() >= 16.0602 || !DesktopClient.AppHeaderModel.IsLiveMode)
            {

                // The item needs _workTicket, _workTicketInfo and CurrentEmployee to be set. Dates
                // are written in en-US format. A track-in sends empty EndDate and Comment so that
                // only the start is recorded.
                PopulateLaborEntryItem oItem = new PopulateLaborEntryItem()
                {
                    MasUserID = DeviceSettings.CurrentUser.UserCode,
                    DeviceID = DeviceSettings.DeviceId,
                    CompanyCode = DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(),
                    SONumber = _workTicket.SalesOrderNo,
                    WTNumber = _workTicket.WTNumber,
                    WTStep = _workTicket.WTStep,
                    EmpDepartmentNo = CurrentEmployee.DepartmentNumber,
                    DepartmentNo = _workTicketInfo.DepartmentNo,
                    EmpCrewNum = CurrentEmployee.EmployeeNumber,
                    StartDate = _startTime.ToString(new CultureInfo("en-US")),
                    EndDate = _IsTrackIn ? string.Empty : _endTime.ToString(new CultureInfo("en-US")), //no end date if track-in
                    StatusCode = _statusField.Value.NullToEmptyString(),
                    ActivityCode = _activityCodeField.Value.NullToEmptyString(),
                    QtyCompleted = _qtyCompleted,
                    EnableAutoSend = DeviceSettings.CurrentProfile.HasLaborEntryAutoSend,
                    BatchNo = BatchNo.NullToEmptyString(),
                    BreakTimeList = ExtensionMethod.ParseBreakTimes(DeviceSettings.CurrentUser.MFProfile),
                    Comment = _IsTrackIn ? string.Empty : _commentField.Value.NullToEmptyString(),
                    MD_Hdr_S2 = DeviceSettings.CurrentProfile.LaborTimeDilution.ToString(),
                    LaborTimeDilution = DeviceSettings.CurrentProfile.LaborTimeDilution
                };

                // Track-time mode posts to the split labor endpoint; otherwise the tracked labor
                // endpoint is used. Both receive the same item.
                if (DeviceSettings.CurrentProfile.HasLaborEntryTrackTime)
                {
                    oResult = await DesktopClient.PostJsonResponseSetAsync($"Populate/PostPopulateLaborTransactionSplitted?companyCode={DeviceSettings.CurrentCompanyCode}&appModule={DeviceSettings.CurrentCompany.ApplicationModule}", oItem, "Writing collected data..");

                }
                else
                {
                    oResult = await DesktopClient.PostJsonResponseSetAsync($"Populate/PostPopulateTrackedLaborTransaction?companyCode={DeviceSettings.CurrentCompanyCode}&appModule={DeviceSettings.CurrentCompany.ApplicationModule}", oItem, "Writing collected data..");

                }
            }

            // A null response is reported as an internal error, the screen is unlocked and the
            // current field cleared.
            if (oResult == null)
            {
                await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while collecting data.", false);

                DesktopClient.UnlockScreen();
                CurrentField.Value = string.Empty;

                return false; //exit
            }

            // Either error text or a false BooleanValue counts as a failed post.
            if (!oResult.ErrorDescription.IsNullOrEmpty() || !oResult.BooleanValue)
            {
                //special case for Track Out without Track In
                if (oResult.ErrorDescription.ToUpper().Contains("TRACK"))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", String.Format("Track In for Employee {0} has not been performed. Please try to clock in again.",
                                                                                    CurrentEmployee.EmployeeNumber), false);
                    return true;
                }
                else
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResult.ErrorDescription, false);
                }

                // For other errors the server's text is shown, the current field is cleared and
                // false is returned.
                CurrentField.Value = string.Empty;

                return false; //exit
            }

            return true;
        }

        public async Task<bool> PerformAutoTrackOut()
        {
            bool bResult = false;

            try
            {
                // Only identity, ticket, department, batch, break-time and dilution data are sent.
                // The item has no dates, status, activity code, quantity or comment.
                PopulateLaborEntryItem oItem = new PopulateLaborEntryItem()
                {
                    MasUserID = DeviceSettings.CurrentUser.UserCode,
                    DeviceID = DeviceSettings.DeviceId,
                    CompanyCode = DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(),
                    SONumber = _workTicket.SalesOrderNo,
                    WTNumber = _workTicket.WTNumber,
                    WTStep = _workTicket.WTStep,
                    EmpDepartmentNo = CurrentEmployee.DepartmentNumber,
                    DepartmentNo = _workTicketInfo.DepartmentNo,
                    EmpCrewNum = CurrentEmployee.EmployeeNumber,
                    EnableAutoSend = DeviceSettings.CurrentProfile.HasLaborEntryAutoSend,
                    BatchNo = BatchNo.NullToEmptyString(),
                    BreakTimeList = ExtensionMethod.ParseBreakTimes(DeviceSettings.CurrentUser.MFProfile),
                    LaborTimeDilution = DeviceSettings.CurrentProfile.LaborTimeDilution
                };

                // Any error text is shown only as a warning. The returned BooleanValue decides the
                // result.
                ResponseSet oRes = await DesktopClient.PostJsonResponseSetAsync($"LaborEntry/PerformAutoTrackOut?companyCode={DeviceSettings.CurrentCompanyCode}&appModule={DeviceSettings.CurrentCompany.ApplicationModule}", oItem, 
                                                                                "Pleas wait. Performing Auto Track Out...");
                if (!oRes.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Warning", oRes.ErrorDescription, false);
                }

                bResult = oRes.BooleanValue;
            }
            catch (Exception ex)
            {
                // Exceptions are logged without a message box, and the method returns false.
                LogWriterClass.WriteLog("LaborEntry - PerformAutoTrackOut", String.Format("Error raised: {0}", ex.Message), AppVariables.gEnumAppMode.None.ToString());
            }

            return bResult;
        }

        /// <summary>
        /// Creates and adds to Fields all the necessary input fields.
        /// </summary>
        private void CreateInputFields()
        {
            /* employee number field creation */
            _employeeNumberField = new Field()
            {
                Name = "EmployeeNum",
                ReadOnly = false,
                Visible = false,
                Label = "Employee",
                Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, EmployeeNoProceed),
                    DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupEmployeeNumber, EmployeeNoLookup),
                    DesktopClient.CreateSubmitAction(Post, DeviceSettings.CurrentProfile.HasLaborEntryEnableSendButton),
                    new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)
                }
            };

            /* batch number field creation */
            _batchNumberField = new Field
            {
                Name = "BatchNo",
                ReadOnly = false,
                Visible = false,
                Label = "Batch #",
                AllowsEmpty = true,
                NumericOnly = true,
                MaxLength = 5,
                Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, BatchProceed),
                    DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupBatchNumber, BatchLookup),
                    DesktopClient.CreateNextBatchAction(DesktopClient.AppHeaderModel.IsLiveMode, BatchNext),
                    DesktopClient.CreateSubmitAction(Post, DeviceSettings.CurrentProfile.HasLaborEntryEnableSendButton),
                    new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)
                }
            };

            /* work ticket field creation */
            _workTicketField = new Field(ShowImage)
            {
                Name = "WorkTicket",
                Visible = false,
                Label = DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel,
                ReadOnly = false,
                Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, WorkTicketProceed),
                    DesktopClient.CreateLookupAction(true, WorkTicketLookup),
                    DesktopClient.CreateSubmitAction(Post, DeviceSettings.CurrentProfile.HasLaborEntryEnableSendButton),
                    new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)
                },
                ContextActions = new List<FieldAction>()
                {
                    new FieldAction("Review", Resources.Review_btn, OpenReview)
                }
            };

            /* activity code field creation */
            _activityCodeField = new Field
            {
                Name = "ActivityCode",
                Visible = false,
                Label = DeviceSettings.CurrentUser.MFProfile.ActivityCodeFieldLabel,
                ReadOnly = !DeviceSettings.CurrentProfile.HasLaborEntryAllowEditActivityCode,
                Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, ActivityCodeProceed),
                    DesktopClient.CreateLookupAction(true, ActivityCodeLookup),
                    new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)
                },
                ContextActions = new List<FieldAction>() { }
            };

            /* department field creation */
            _departmentField = new Field(ShowImage)
            {
                Name = "DepartmentNo",
                Visible = false,
                Label = "Dept Worked",
                ReadOnly = !DeviceSettings.CurrentProfile.HasLaborEntryAllowEditEmployeeDepartment,
                Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, DepartmentProceed),
                    DesktopClient.CreateLookupAction(true, DepartmentLookup),
                    new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)
                },
                ContextActions = new List<FieldAction>() { }
            };

            /* status code field creation */
            _statusField = new Field
            {
                Name = "Status",
                Visible = false,
                Label = "Status Code",
                ReadOnly = !DeviceSettings.CurrentProfile.HasLaborEntryAllowEditStatusCode,
                Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, StatusProceed),
                    DesktopClient.CreateLookupAction(true, StatusLookup),
                    new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)
                }
            };

            /* comment field creation */
            _commentField = new Field
            {
                Name = "Comment",
                Visible = false,
                Label = "Comment",
                ReadOnly = false,
                MaxLength = 300,
                AllowsEmpty = true,
                Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, CommentProceed),
                    new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)
                }
            };

            /* quantity completed field creation */
            _qtyCompletedField = new Field
            {
                Name = "QtyCompleted",
                Visible = false,
                ReadOnly = false,
                Label = "Qty Completed",
                AllowsEmpty = true,
                NumericOnly = true,
                Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, QuantityCompletedProceed),
                    new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)
                }
            };

            /* start time field creation */
            _startTimeField = new Field
            {
                Name = "StartTime",
                Visible = false,
                ReadOnly = true,
                Label = "Start Time",
                Actions = new List<FieldAction>() { }
            };

            /* end time field creation */
            _endTimeField = new Field
            {
                Name = "EndTime",
                Visible = false,
                ReadOnly = true,
                Label = "End Time",
                Actions = new List<FieldAction>() { }
            };

            /* hours worked field creation */
            _hoursWorkedField = new Field
            {
                Name = "HoursWorked",
                Visible = false,
                ReadOnly = false,
                Label = "Hours Worked",
                NumericOnly = true,
                Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, HoursWorkedProceed),
                    new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)
                }
            };

            /* add all the input fields to the screen field collection */
            Fields = new List<Field>
            {
                _employeeNumberField,
                _batchNumberField,
                _workTicketField,
                _activityCodeField,
                _departmentField,
                _statusField,
                _commentField,
                _qtyCompletedField,
                _startTimeField,
                _endTimeField,
                _hoursWorkedField
            };

            // When the profile disallows review, each action named "Review" is removed from every
            // field's context actions, which takes the Review entry off the work ticket field.
            if (!DeviceSettings.CurrentProfile.HasLaborEntryAllowReview)
            {
                Fields.ForEach(f => f.ContextActions.RemoveAll(a => a.Name.Equals("Review")));
            }

            // The batch field is dropped from Fields when dilution is None. The _batchNumberField
            // object still exists, but EmployeeNoProceedAsync never routes to it in that mode.
            if (DeviceSettings.CurrentProfile.LaborTimeDilution == EvtetroApplication.LaborTimeDilutions.None)
            {
                Fields.Remove(_batchNumberField);
            }

            //always set the employee number field as initial field
            Fields[0].Visible = true;

            // The employee field is first in Fields whether or not the batch field was removed, so
            // every session starts there.
            CurrentField = Fields[0];
        }

        /// <summary>
        /// Synchronous callback used by the field's Enter action. It starts HoursWorkedProceedAsync
        /// without awaiting it and returns at once, leaving error handling to the async method's
        /// own try/catch.
        /// </summary>
        private void HoursWorkedProceed()
        {
            var result = HoursWorkedProceedAsync();
        }

        /// <summary>
        /// Chooses the field that follows the status step. Track-time mode leads to a comment for
        /// track-outs when comments are editable, or else to the track-in/out setup. Otherwise it
        /// leads to comment, quantity or hours, in that order of preference.
        /// </summary>
        private void SetInputAfterActivityCode()
        {
            if (DeviceSettings.CurrentProfile.HasLaborEntryTrackTime)
            {
                // The comment is emptied on every pass through track-time mode, so text from an
                // earlier entry is not posted with this one.
                _commentField.Value = string.Empty;

                //if IsTrackIn or HasLaborEntryAllowEditComment = false or is not set; skip the input of comment
                if (!_IsTrackIn && DeviceSettings.CurrentProfile.HasLaborEntryAllowEditComment)
                {
                    _departmentField.Value = _workTicketInfo.DepartmentNo;
                    _departmentField.Visible = true;

                    _commentField.Visible = true;

                    CurrentField = _commentField;
                }
                else
                {
                    // Track-ins and profiles without comment editing hide the comment and go
                    // straight to the track-in/out setup, which sets CurrentField.
                    _commentField.Visible = false;

                    PrepareTrackInTrackOutEntry();
                }
            }
            else
            {
                // Outside track-time mode the department is shown but the start and end time
                // fields stay hidden, because times come from the hours-worked entry.
                _departmentField.Value = _workTicketInfo.DepartmentNo;
                _departmentField.Visible = true;
                _startTimeField.Visible = false;
                _endTimeField.Visible = false;

                if (DeviceSettings.CurrentProfile.HasLaborEntryAllowEditComment)
                {
                    _commentField.Visible = true;

                    CurrentField = _commentField;
                }
                else if (DeviceSettings.CurrentProfile.HasLaborEntryAllowTrackQtyCompleted)
                {
                    // The quantity field is made editable here, because
                    // PrepareTrackInTrackOutEntry may have set it read-only for an earlier
                    // track-in.
                    CurrentField = _qtyCompletedField;
                    CurrentField.ReadOnly = false;
                }
                else
                {
                    // The hours field is cleared so a previous value is not carried into this
                    // entry.
                    CurrentField = _hoursWorkedField;
                    CurrentField.Value = string.Empty;
                }
            }
        }

        /// <summary>
        /// Sets the configuration of Status field after Work Ticket entry has been stored in the device db.
        /// </summary>
        private void SetStatusCode()
        {
            // Shows the status field, sets whether it can be edited and fills it from the ticket,
            // then passes control to SetInputAfterActivityCode. A track-out with no status and a
            // hold flag of "Y" is the exception: there the user is asked for a status.
            _statusField.Visible = true;

            if (_IsTrackIn)
            {
                // In track-time mode the status of a track-in always comes from the ticket and
                // cannot be edited.
                if (DeviceSettings.CurrentProfile.HasLaborEntryTrackTime)
                {
                    //StatusCode will be taken from the workticket, and we don't allow to edit this value because the StatusCode is loaded in the order from the PC by using "LaborTracking". 
                    _statusField.ReadOnly = true;
                }
                else
                {
                    _statusField.ReadOnly = !DeviceSettings.CurrentProfile.HasLaborEntryAllowEditStatusCode;
                }

                // The ticket's status is used unless StatusHold is exactly "Y". For example,
                // status "A" with hold "Y" clears the field, while status "A" with hold empty or
                // null uses "A".
                if ((!_workTicketInfo.StatusCode.IsNullOrEmpty() && _workTicketInfo.StatusHold.IsNullOrEmpty()) || _workTicketInfo.StatusHold != "Y")
                {
                    _statusField.Value = _workTicketInfo.StatusCode;
                }
                else
                {
                    _statusField.Value = string.Empty;
                }

                // A track-in never stops on the status field and always moves on to the next
                // input.
                SetInputAfterActivityCode();
            }
            else
            {
                // For a track-out, editing depends only on the profile's AllowEditStatusCode flag.
                _statusField.ReadOnly = !DeviceSettings.CurrentProfile.HasLaborEntryAllowEditStatusCode;

                // A non-empty ticket status is used as is, and the flow moves on.
                if (!_workTicketInfo.StatusCode.IsNullOrEmpty())
                {
                    _statusField.Value = _workTicketInfo.StatusCode;
                    SetInputAfterActivityCode();
                }               
                else if ((!_workTicketInfo.StatusCode.IsNullOrEmpty() && _workTicketInfo.StatusHold.IsNullOrEmpty()) || _workTicketInfo.StatusHold != "Y")
                {
                    _statusField.Value = _workTicketInfo.StatusCode;
                    SetInputAfterActivityCode();
                }
                else
                {
                    // An empty status with hold "Y" sends the user to the status field with the
                    // department shown. If the profile does not allow editing the status, the step
                    // is skipped and the flow moves on with an empty status.
                    _departmentField.Value = _workTicketInfo.DepartmentNo;
                    _departmentField.Visible = true;
                    _statusField.Value = string.Empty;
                    _statusField.ReadOnly = !DeviceSettings.CurrentProfile.HasLaborEntryAllowEditStatusCode;
                    CurrentField = _statusField;

                    //If status code can't edit, skip set input to skip to UI.
                    if (!DeviceSettings.CurrentProfile.HasLaborEntryAllowEditStatusCode)
                    {
                        SetInputAfterActivityCode();
                    }
                }
            }
        }

        /// <summary>
        /// Prepares a track-in or track-out. It picks the quantity field (read-only for a track-in)
        /// or the end time field, gives that field a Track In or Track Out button that calls
        /// QuantityCompletedProceed, and fills the start, end and department fields.
        /// </summary>
        private void PrepareTrackInTrackOutEntry()
        {
            if (DeviceSettings.CurrentProfile.HasLaborEntryAllowTrackQtyCompleted)
            {
                CurrentField = _qtyCompletedField;

                CurrentField.ReadOnly = _IsTrackIn;
            }
            else
            {
                CurrentField = _endTimeField;
            }

            // The chosen field loses its Enter and any other actions and keeps only the keyboard,
            // so the only way to submit is the Track In/Track Out context action. The change stays
            // on that Field object for later entries.
            CurrentField.Actions.Clear();
            CurrentField.ContextActions.Clear();
            CurrentField.Actions.Add(new FieldAction("Keys", Resources.Tool_Keyboard, this.Show_Keyboard));

            if (_IsTrackIn)
            {
                CurrentField.ContextActions.Add(new FieldAction("TrackInOut", new DoAction(this.QuantityCompletedProceed), "Track In"));
                // A track-in starts now and has no end time.
                _startTime = DateTime.Now;
                _endTimeField.Value = string.Empty;
            }
            else
            {
                CurrentField.ContextActions.Add(new FieldAction("TrackInOut", new DoAction(this.QuantityCompletedProceed), "Track Out"));
                // A track-out starts at the employee's StartDate, which WorkTicketProceedAsync
                // copied from the ticket's TrackInDate, parsed with the current culture. It ends
                // now, and the end time is shown in en-US format.
                _startTime = DateTime.Parse(CurrentEmployee.StartDate);
                _endTime = DateTime.Now;
                _endTimeField.Value = _endTime.ToString(new CultureInfo("en-US"));             
            }

            // Department and both times are displayed for the user to check before pressing Track
            // In or Track Out.
            _departmentField.Value = _workTicketInfo.DepartmentNo;
            _departmentField.Visible = true;
            _startTimeField.Value = _startTime.ToString(new CultureInfo("en-US"));
            _startTimeField.Visible = true;
            _endTimeField.Visible = true;
        }

        /// <summary>
        /// Handles checking the Batch number
        /// </summary>
        /// <returns></returns>
        private async Task<ResponseSet> ValidateBatchNumberAsync(string batchNo)
        {
            // Validates a batch number for the current employee. A failed call is logged and
            // shown, and an empty ResponseSet is returned instead of an exception.
            bool bPopMsg = false;
            string strMsg = string.Empty;

            ResponseSet oResult = new ResponseSet();

            try
            {
                LaborEntryBindingService oLaborEntryService = new LaborEntryBindingService();

                // The batch is checked together with CurrentEmployee's string form, so a validated
                // employee is required.
                oResult = await oLaborEntryService.ValidateBatchNumberAsync(batchNo, CurrentEmployee.ToString());
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntry - ValidateBatchNumberAsync", String.Format("Error raised: {0}", ex.Message), AppVariables.gEnumAppMode.None.ToString());
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false);
            }

            return oResult;
        }

        /// <summary>
        /// Handles the lookup call for Batch number
        /// </summary>
        /// <returns></returns>
        private async Task<Lookup<BatchNumber>> GetBatchNumberLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            // Starts as an empty lookup so callers get a result even when the service call throws.
            Lookup<BatchNumber> oResult = new Lookup<BatchNumber>();

            try
            {
                LaborEntryBindingService oLaborEntryService = new LaborEntryBindingService();

                // Returns the batch list for the current employee; BatchLookupAsync filters and
                // sorts it afterwards.
                oResult = await oLaborEntryService.GetBatchNumberLookup(CurrentEmployee.ToString());
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntry - GetBatchNumberLookupAsync", String.Format("Error raised: {0}", ex.Message), AppVariables.gEnumAppMode.None.ToString());
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false);
            }

            return oResult;
        }

        /// <summary>
        /// Handles checking the entered Employee.
        /// </summary>
        /// <param name="employeeRecord">The value to be validated.</param>
        /// <returns></returns>
        private async Task<Lookup<Employee>> ValidateEmployeeNumberAsync(string employeeRecord)
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            // Starts as an empty lookup so a thrown error reaches EmployeeNoProceedAsync as a
            // result, not an exception.
            Lookup<Employee> oResult = new Lookup<Employee>();

            try
            {
                EmployeeInquiryService oActivityEmployeeBindingService = new EmployeeInquiryService();

                // Employee validation is scoped to the LaborTracking transaction code.
                oResult = await oActivityEmployeeBindingService.ValidateEmployeeNumber(employeeRecord, ExtensionMethod.TransactionCode.LaborTracking);

            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntry - ValidateEmployeeNumberAsync", String.Format("Error raised: {0}", ex.Message), AppVariables.gEnumAppMode.None.ToString());
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false);
            }

            return oResult;
        }

        /// <summary>
        /// Handles checking the entered Activity code.
        /// </summary>
        /// <param name="activityCode">The value to be validated.</param>
        /// <returns></returns>
        private async Task<ResponseSet> ValidateActivityCodeAsync(string activityCode)
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            // Starts as an empty response so a thrown error still returns an object to the caller.
            ResponseSet oResult = new ResponseSet();

            try
            {
                // A service without a filter is enough for a single-code check. The activity code
                // is validated with an empty second argument.
                ActivityCodeBindingService oActivityCodeBindingService = new ActivityCodeBindingService(null, "");

                oResult = await oActivityCodeBindingService.ValidateActivityCode(activityCode, "");

            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntry - ValidateActivityCodeAsync", String.Format("Error raised: {0}", ex.Message), AppVariables.gEnumAppMode.None.ToString());
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false);
            }

            return oResult;
        }

        #endregion
    }
}
