/*
 * Runs the labor tracking screen as a chain of input fields, and posts each entry as a labor
 * record built from what the user entered. CreateInputFields builds the fields and binds each
 * one's Enter and Lookup actions to the matching *ProceedAsync or *LookupAsync method. Each
 * proceed method validates the text box against the server, stores the result in shared state and
 * chooses the next field. The state includes the work ticket, its server record, the track-in
 * flag, the times and the quantity. The usual order is employee, batch (only when labor time
 * dilution is on), work ticket, work center, activity code, status, comment, then quantity or
 * hours. SaveTransaction then posts one record, and PostAsync later asks the server to split and
 * import everything collected.
 */
namespace Evtetro.WMS.Desktop
{
    using Evtetro.Common;
    using DataAccess;
    using Microsoft.AspNet.SignalR.Client;
    using Newtonsoft.Json;
    using Plugin.CurrentActivity;
    using Evtetro.WMS.Desktop.Properties;
    using Services;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;

    using Xamarin.Forms;

    public sealed class LaborTrackingApplication : EvtetroApplication
    {
        /// <summary>
        /// Built from the accepted work ticket text. SaveTransaction and PerformAutoTrackOut take
        /// its sales order number, ticket number and step.
        /// </summary>
        private WorkTicketLookup _workTicket;
        /// <summary>
        /// First record the server returned for the ticket. WorkTicketProceedAsync,
        /// WorkCenterProceedAsync and DepartmentProceedAsync overwrite its DepartmentNo and
        /// WorkCenter with the values the user accepts, so later validations and posts see the
        /// edited values.
        /// </summary>
        private WorkTicketInfo _workTicketInfo;

        /// <summary>
        /// Declared decimal, but QuantityCompletedProceedAsync only ever stores a parsed
        /// non-negative int or zero in it.
        /// </summary>
        private decimal _qtyCompleted;
        /// <summary>
        /// Holds the hours text accepted by HoursWorkedProceedAsync when the profile tracks time.
        /// </summary>
        private string _totalTime;
        /// <summary>
        /// Track-in time, parsed employee start date, or now minus the typed duration, depending on
        /// which path set it. It is sent formatted with en-US culture.
        /// </summary>
        private DateTime _startTime;
        private DateTime _endTime;
        /// <summary>
        /// Copied from the ticket record, so it says whether this entry opens or closes a period.
        /// HoursWorkedProceedAsync forces it to false, so a manual entry is sent with an end date
        /// and a comment.
        /// </summary>
        private bool _IsTrackIn;

        /// <summary>
        /// The order of these fields in this.Fields is set at the end of CreateInputFields. Some
        /// flows also jump between them by assigning CurrentField directly.
        /// </summary>
        private Field _employeeNumberField;
        private Field _batchNumberField;
        private Field _workTicketField;
        private Field _activityCodeField;
        private Field _workCenterField;
        private Field _departmentField;
        private Field _statusField;
        private Field _qtyCompletedField;
        private Field _startTimeField;
        private Field _endTimeField;
        private Field _hoursWorkedField;
        private Field _commentField;

        /// <summary>
        /// Default entry point, with fixed title and key and one-by-one mode.
        /// </summary>
        public LaborTrackingApplication() : this("Labor Tracking", "LaborTracking", ApplicationMode.OneByOne)
        { }

        public LaborTrackingApplication(string title, string key, ApplicationMode mode) : base(title, key, mode)
        {
            // Starts with no application-level actions; each field carries its own actions, built
            // in CreateInputFields.
            this.Actions = new List<FieldAction>();
        }

        /// <summary>
        /// Fields must be built after base.Init, because CreateInputFields reads the current
        /// profile, user and company from DeviceSettings and relies on DesktopClient factory
        /// methods.
        /// </summary>
        public async override Task Init(string firstField = null, string firstFieldValue = null)
        {
            await base.Init(firstField, firstFieldValue);

            this.CreateInputFields();

            // Base submit URL. PostAsync adds the dilution flag to it only at submit time, so a
            // profile change between Init and submit is still reflected.
            this.PostUrl = string.Format("Populate/ProceedManufacturingTransactions?tranCode={0}&companyCode={1}", 73, DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString());

            this.OnEvtetroApplicationClosing += EvtetroApplicationClosing;

            // Lets focus land on fields the profile made read-only, such as work center or
            // activity code. The chain below activates them so defaults can be shown and
            // validated.
            DesktopClient.AllowReadonlyFieldFocus = true;
        }

        /// <summary>
        /// Validates the typed batch number and moves on to the work ticket field. Only numeric
        /// input is accepted.
        /// </summary>
        public async override Task BatchProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                DesktopClient.Announce(true);
                // Reads the live text box and not the field value. Lookup and Next therefore call
                // SetInputText before calling this method.
                var strInputValue = DesktopClient.activeTextBox.Text.Trim();

                if (!strInputValue.IsNullOrEmpty())
                {
                    if (!strInputValue.IsNumeric())
                    {
                        await DesktopClient.ShowMessageBoxAsync("Warning", "This input allows only Numeric values.");
                        this.CurrentField.Value = string.Empty;
                        DesktopClient.ActivateInputFor(this.CurrentField);
                        return;
                    }

                    // Left-pads to the field's MaxLength of 5, so "42" becomes "00042" before it
                    // is validated and stored.
                    strInputValue = strInputValue.PadLeft(5, '0');
                    // Both a server error text and a false BooleanValue reject the batch; in both
                    // cases the batch field keeps focus.
                    ResponseSet oRes = await ValidateBatchNumberAsync(strInputValue);

                    if (!oRes.ErrorDescription.IsNullOrEmpty())
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", oRes.ErrorDescription);
                        DesktopClient.UnlockScreen();
                        DesktopClient.ActivateInputFor(this.CurrentField);
                        // Clears the validation flag on each failure path so the next Enter on
                        // this field is handled again.
                        bIsValidating = false;
                        return;
                    }

                    if (!oRes.BooleanValue)
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", "Invalid Batch number.");
                        DesktopClient.UnlockScreen();
                        DesktopClient.ActivateInputFor(this.CurrentField);
                        bIsValidating = false;
                        return;
                    }

                    DesktopClient.PlaySuccess();
                    // BatchNo is shared with the work ticket validation and with SaveTransaction,
                    // which re-validates it before posting.
                    this.BatchNo = this.CurrentField.Value = strInputValue;
                }
                else
                {
                    // An empty batch is accepted only when the profile allows skipping the prompt
                    // and dilution is on. BatchNo then becomes empty instead of keeping an older
                    // value.
                    if (DeviceSettings.CurrentProfile.AllowSkipBatchPrompt && DeviceSettings.CurrentProfile.LaborTimeDilution != LaborTimeDilutions.None)
                        this.BatchNo = string.Empty;
                    else
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", "Batch can not be skipped.");
                        // The skip is refused without moving focus, so the user stays on the batch
                        // field.
                        return;
                    }
                }

                this.CurrentField = _workTicketField;
                DesktopClient.ActivateInputFor(_workTicketField);
            }
            catch (Exception e)
            {
                LogWriterClass.WriteLog("LaborTracking.BatchProceedAsync", string.Format("Error raised: {0}", e.Message));
                bPopMsg = true;
                strMsg = e.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Loads the employee's batch numbers, filters them by the typed text and lets the user
        /// pick one. The pick is then fed through BatchProceedAsync for the same validation as
        /// typed input.
        /// </summary>
        public async override Task BatchLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                //start timer
                Stopwatch stopwatch = Stopwatch.StartNew();

                DesktopClient.LockScreen("Loading... Please wait", true);

                var Filter = DesktopClient.activeTextBox.FilterText.Trim();

                // GetBatchNumberLookupAsync catches its own exceptions and then returns an empty
                // Lookup, so an error there shows its own message before this list opens.
                var oResult = await GetBatchNumberLookupAsync();

                DesktopClient.UnlockScreen();

                stopwatch.Stop();

                LogWriterClass.WriteLog("LaborTracking.BatchLookupAsync", $"Time to load items: {stopwatch.ElapsedMilliseconds}ms");

                // Projects to BatchNo and Comment, which are the columns the lookup dialog shows.
                // Rows are kept when the batch contains or starts with the filter and are sorted
                // by batch number.
                var oItems = oResult.RecordList
                                       .Select(s => new
                                       {
                                           BatchNo = s.BatchNo,
                                           Comment = s.Comment
                                       })
                                       .Where(b => b.BatchNo.ContainsOrStartsWith(Filter))
                                       .OrderBy(b => b.BatchNo);

                var oSel = await DesktopClient.ShowLookupAsync("Batch Lookup", null, oItems);

                if (oSel != null)
                {
                    DesktopClient.SetInputText(oSel.BatchNo);
                    await BatchProceedAsync();
                }
            }
            catch (Exception e)
            {
                LogWriterClass.WriteLog("LaborTracking.BatchLookupAsync", string.Format("Error raised: {0}", e.Message));
                bPopMsg = true;
                strMsg = e.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Asks the server for the next free batch number and, when one comes back, runs it through
        /// BatchProceedAsync like a typed value.
        /// </summary>
        public async override Task BatchNextAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                ResponseSet oRes = await DesktopClient.GetJsonAsync<ResponseSet>("LaborEntry/GetNextBatchNo?" + "&companyCode=" + DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()
                , string.Empty);

                // A null response is treated as a transport failure; focus goes back to the
                // current field with empty text.
                if (oRes == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "There was a communication error to the server.  Please try again.");
                    DesktopClient.ActivateInputFor(this.CurrentField.Name, string.Empty);
                    return;
                }

                if (!string.IsNullOrEmpty(oRes.StringValue))
                {
                    // The value is also put into the text box, because BatchProceedAsync reads the
                    // text box and pads and validates it again.
                    this.BatchNo = this.CurrentField.Value = oRes.StringValue;
                    DesktopClient.SetInputText(this.BatchNo);
                    await BatchProceedAsync();
                }
                else
                {
                    // An empty StringValue with no error text does nothing, and focus stays where
                    // it was.
                    if (!string.IsNullOrEmpty(oRes.ErrorDescription))
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", oRes.ErrorDescription);
                        DesktopClient.ActivateInputFor(this.CurrentField.Name, string.Empty);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                LogWriterClass.WriteLog("LaborEntry - BatchNextAsync", "Error raised: " + e.Message);
                bPopMsg = true;
                strMsg = e.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Validates the ticket for this transaction code and batch, then sets up the shared ticket
        /// state. From here it drives straight into work center validation.
        /// </summary>
        public async override Task WorkTicketProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                DesktopClient.Announce(true);
                var strInputValue = DesktopClient.activeTextBox.Text.Trim();

                Lookup<WorkTicketInfo> oLookup = await ValidateWorkTicketAsync(strInputValue,
                    ExtensionMethod.TransactionCode.LaborTracking, this.BatchNo.NullToEmptyString());

                // A null lookup is reported as an internal error. Unlike the other failures here,
                // the "not found" case below does not reactivate the field.
                if (oLookup == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating item.");
                    DesktopClient.UnlockScreen();
                    DesktopClient.ActivateInputFor(this.CurrentField);
                    bIsValidating = false;
                    return;
                }

                if (!string.IsNullOrEmpty(oLookup.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oLookup.ErrorDescription);
                    DesktopClient.UnlockScreen();
                    DesktopClient.ActivateInputFor(this.CurrentField);
                    bIsValidating = false;
                    return;
                }

                if (oLookup.RecordList.Count == 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + " not found.");
                    DesktopClient.UnlockScreen();
                    bIsValidating = false;
                    return;
                }

                // Only the first record is used when the server returns several.
                _workTicketInfo = oLookup.RecordList.First();

                DesktopClient.PlaySuccess();

                _workTicket = new WorkTicketLookup(strInputValue, true, DeviceSettings.CurrentCompany.ApplicationModule);
                this.CurrentField.Value = _workTicket.ToString();

                // Status becomes editable for each new ticket; SetStatusCode later narrows this
                // again depending on the track-in state and the profile.
                _statusField.ReadOnly = false;

                _IsTrackIn = _workTicketInfo.IsTrackIn;

                // For a track-out the employee's start date is replaced by the ticket's track-in
                // date. PrepareTrackInTrackOutEntry later parses it as the start time.
                if (!_IsTrackIn)
                {
                    this.CurrentEmployee.StartDate = _workTicketInfo.TrackInDate;
                }

                // When the ticket carries no department, the employee's own department is used, so
                // the department field and the posted DepartmentNo are not left empty.
                if (_workTicketInfo.DepartmentNo.IsNullOrEmpty())
                    _workTicketInfo.DepartmentNo = this.CurrentEmployee.DepartmentNumber;

                // Read-only flags are set again here so they match the profile for each ticket,
                // since SetStatusCode and other steps change field state during a pass.
                _workCenterField.ReadOnly = !DeviceSettings.CurrentProfile.HasLaborEntryAllowEditWorkCenter;
                _activityCodeField.ReadOnly = !DeviceSettings.CurrentProfile.HasLaborEntryAllowEditActivityCode;

                // Activates the work center field first, then writes the default into both the
                // field and the text box. WorkCenterProceedAsync reads the text box, so the
                // default or ticket work center is validated without the user pressing Enter.
                DesktopClient.ActivateInputFor(_workCenterField);
                _workCenterField.Value = DesktopClient.activeTextBox.Text = DeviceSettings.CurrentProfile.AllowLaborDefaultWorkCenter
                        ? DeviceSettings.CurrentProfile.LaborDefaultWorkCenter
                        : _workTicketInfo.WorkCenter;

                await this.WorkCenterProceedAsync();
            }
            catch (Exception e)
            {
                LogWriterClass.WriteLog("LaborTracking - WorkTicketProceedAsync", string.Format("Error raised: {0}", e.Message));
                bPopMsg = true;
                strMsg = e.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Opens a paged, server-bound ticket list filtered by the typed text. A chosen ticket is
        /// passed through WorkTicketProceedAsync.
        /// </summary>
        public async override Task WorkTicketLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                //start timer
                Stopwatch stopwatch = Stopwatch.StartNew();

                DesktopClient.LockScreen("Loading... Please wait", true);

                var Filter = DesktopClient.activeTextBox.FilterText.Trim();
                WorkTicketBindingService oService = new WorkTicketBindingService(Filter);

                // The first pages are loaded while the screen is locked, so the dialog opens with
                // data; later pages come through the service the dialog is bound to.
                await oService.LoadQueuedPages();

                DesktopClient.UnlockScreen();

                stopwatch.Stop();

                LogWriterClass.WriteLog("LaborTracking.WorkTicketLookup", $"Time to load items: {stopwatch.ElapsedMilliseconds}ms");

                // A null label from the profile falls back to an empty dialog title.
                var lookupResult = await DesktopClient.ShowBoundWorkTicketLookupAsync(DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel ?? "", oService);

                if (lookupResult != null)
                {
                    DesktopClient.SetInputText(lookupResult.WorkTicket);
                    await WorkTicketProceedAsync();
                }
            }
            catch (Exception e)
            {
                LogWriterClass.WriteLog("LaborTracking.WorkTicketLookup",
                    string.Format("Error raised: {0}", e.Message));
                bPopMsg = true;
                strMsg = e.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Stores the trimmed comment and picks the next field from the profile. With time tracking
        /// on, PrepareTrackInTrackOutEntry chooses between the quantity and end-time fields;
        /// otherwise quantity comes next if it is tracked, else hours.
        /// </summary>
        public async override Task CommentProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                DesktopClient.Announce(true);
                _commentField.Value = DesktopClient.activeTextBox.Text.Trim();

                if (DeviceSettings.CurrentProfile.HasLaborEntryTrackTime)
                    PrepareTrackInTrackOutEntry();
                else if (DeviceSettings.CurrentProfile.HasLaborEntryAllowTrackQtyCompleted)
                {
                    this.CurrentField = _qtyCompletedField;
                    // Quantity is made editable here because PrepareTrackInTrackOutEntry may have
                    // left it read-only during an earlier track-in.
                    this.CurrentField.ReadOnly = false;
                }
                else
                {
                    this.CurrentField = _hoursWorkedField;
                    // Hours are cleared so a value from a previous entry is not resubmitted.
                    this.CurrentField.Value = string.Empty;
                }

                DesktopClient.ActivateInputFor(this.CurrentField);
            }
            catch (Exception e)
            {
                LogWriterClass.WriteLog("LaborTrackingApplication - CommentProceedAsync",
                    string.Format("Error raised: {0}", e.Message));
                bPopMsg = true;
                strMsg = e.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Submits everything collected on this device in two server calls: first the labor split,
        /// then the import. The second call is made only when the split reports success.
        /// </summary>
        public async override Task PostAsync()
        {
            if (await DesktopClient.ShowMessageBoxAsync("Confirmation", "Do you want to submit the data you have collected to the server?", true) == DialogResult.No)
            {
                DesktopClient.ActivateInputFor(this.CurrentField.Name, string.Empty);
                this.CurrentField.Value = string.Empty;
                DesktopClient.SetInputText(string.Empty);
                return;
            }

            // The split call is keyed by device, company and module. A null response skips both
            // messages and goes straight to the field reset at the end.
            string url = string.Format("Populate/PerformSplitLaborTime?deviceID={0}&companyCode={1}&appModule={2}", DeviceSettings.DeviceId,
                DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(),
                DeviceSettings.CurrentCompany.ApplicationModule);

            ResponseSet oResSplit = await DesktopClient.GetJsonAsync<ResponseSet>(url);

            if (oResSplit != null)
            {
                if (!oResSplit.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Server Error", string.Format("The server returned this message while trying to split your collected Labor data:\n{0}", oResSplit.ErrorDescription));
                    DesktopClient.ActivateInputFor(this.CurrentField.Name, string.Empty);
                }
                else
                {
                    // The dilution flag is added only when dilution is on. For example, with any
                    // non-None setting the URL ends with "&isLaborTimeDilutionOn=True".
                    string strPostUrl = this.PostUrl + (DeviceSettings.CurrentProfile.LaborTimeDilution != LaborTimeDilutions.None
                                                        ? "&isLaborTimeDilutionOn=True" : string.Empty);

                    ResponseSet oRes = await DesktopClient.GetJsonAsync<ResponseSet>(strPostUrl);

                    if (oRes != null)
                    {
                        if (!oRes.BooleanValue)
                        {
                            await DesktopClient.ShowMessageBoxAsync("Server Error", string.Format("The server returned this message while trying to submit your collected data:\n{0}", oRes.ErrorDescription));
                            DesktopClient.ActivateInputFor(this.CurrentField.Name, string.Empty);
                        }
                        else if (oRes.Int32Value > 0)
                        {
                            await CheckTranStatus(ExtensionMethod.TransactionCode.LaborTracking, string.Format("Collected data was sent to be imported. Press OK to continue or Results to see order status."));
                        }
                        else
                        {
                            await DesktopClient.ShowMessageBoxAsync("No Data", "There are no data for submitting to the server.");
                        }
                    }
                }
            }

            // Runs after every outcome that did not return early, including null responses, so the
            // screen always comes back to a cleared current field.
            AdjustVisibleFields(this.CurrentField);
            DesktopClient.ActivateInputFor(this.CurrentField);
            this.CurrentField.Value = string.Empty;
            DesktopClient.SetInputText(string.Empty);
        }

        /// <summary>
        /// Opens the review application for the current employee. This screen stays registered
        /// underneath, because RunApplication is called with false as its second argument.
        /// </summary>
        public async override Task OpenReviewAsync()
        {
            var bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                this.CurrentField.Value = "";
                DesktopClient.activeTextBox.Text = "";

                var app = DesktopClient.RegisterReviewApp("LaborTrackingReview");
                // The review app gets the same employee object, so it can list that employee's
                // collected entries.
                app.CurrentEmployee = this.CurrentEmployee;

                DesktopClient.RunApplication(app, false, this.CurrentEmployee.ToString());
            }
            catch (Exception e)
            {
                LogWriterClass.WriteLog("LaborTracking - OpenReviewAsync", string.Format("Error raised: {0}", e.Message));
                bPopMsg = true;
                strMsg = e.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
        }

        /// <summary>
        /// Validates the employee, shows the name and sends the user to batch or work ticket
        /// depending on dilution. When dilution is on, it also rebuilds the batch field's Lookup
        /// and Next actions to fit the employee's current batch.
        /// </summary>
        public async override Task EmployeeNoProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                DesktopClient.Announce(true);
                string strInputValue = DesktopClient.activeTextBox.Text.Trim();
                // The helper returns an empty Lookup after an exception, so the checks below see
                // either the server's answer or that empty object.
                var oLookup = await ValidateEmployeeNumberAsync(strInputValue);

                if (!string.IsNullOrEmpty(oLookup.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oLookup.ErrorDescription);
                    DesktopClient.UnlockScreen();
                    DesktopClient.ActivateInputFor(this.CurrentField);
                    bIsValidating = false;
                    return;
                }


                if (oLookup.RecordList.Count == 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Employee not found.");
                    DesktopClient.UnlockScreen();
                    bIsValidating = false;
                    return;
                }

                DesktopClient.PlaySuccess();

                this.CurrentEmployee = oLookup.RecordList.First();
                // Shows "Last, First" for a filled employee record, and the record's own text when
                // it is empty.
                this.CurrentField.Value = this.CurrentEmployee.IsEmpty
                                                    ? this.CurrentEmployee.ToString()
                                                    : this.CurrentEmployee.EmployeeLastName + ", " + this.CurrentEmployee.EmployeeFirstName;

                if (DeviceSettings.CurrentProfile.LaborTimeDilution == LaborTimeDilutions.None)
                {
                    // With dilution off, the batch field was removed in CreateInputFields, so
                    // BatchNo is cleared and the flow skips to the work ticket.
                    this.BatchNo = string.Empty;
                    this.CurrentField = _workTicketField;
                }
                else
                {
                    // With dilution on, the employee's open batch, if any, is preloaded as the
                    // batch value.
                    this.BatchNo = this.CurrentEmployee.BatchNo.NullToEmptyString();
                    this.CurrentField = _batchNumberField;
                    this.CurrentField.ReadOnly = false;

                    // With no open batch, the field offers Next (a new number) and drops Lookup.
                    // With a batch, it offers Lookup and drops Next. The Any checks stop
                    // duplicates, so SingleOrDefault below sees at most one match.
                    if (this.BatchNo.IsNullOrEmpty())
                    {
                        this.CurrentField.Value = string.Empty;

                        // Example: after an employee with a batch the actions are Enter, Lookup,
                        // Submit, Keys. For one without a batch, Next goes in at index 2 (Enter,
                        // Lookup, Next, Submit, Keys), and removing Lookup leaves Enter, Next,
                        // Submit, Keys.
                        if (!_batchNumberField.Actions.Any(fa => fa.Name == "Next"))
                            _batchNumberField.Actions.Insert(2, DesktopClient.CreateNextBatchAction(DesktopClient.AppHeaderModel.IsLiveMode, this.BatchNext));

                        FieldAction oAction = (FieldAction)_batchNumberField.Actions.Where(a => a.Name == "Lookup").SingleOrDefault();

                        if (oAction != null)
                            _batchNumberField.Actions.Remove(oAction);
                    }
                    else
                    {
                        FieldAction oAction = (FieldAction)_batchNumberField.Actions.Where(a => a.Name == "Next").SingleOrDefault();

                        if (oAction != null)
                            _batchNumberField.Actions.Remove(oAction);

                        // Lookup goes back in at index 1, right after Enter, which is where
                        // CreateInputFields first placed it.
                        if (!_batchNumberField.Actions.Any(fa => fa.Name == "Lookup"))
                            _batchNumberField.Actions.Insert(1, DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupBatchNumber, this.BatchLookup));

                        this.CurrentField.Value = this.BatchNo;
                    }
                }

                DesktopClient.ActivateInputFor(this.CurrentField);
            }
            catch (Exception e)
            {
                LogWriterClass.WriteLog("LaborTracking - EmployeeNumberProceedAsync",
                    string.Format("Error raised: {0}", e.Message));
                bPopMsg = true;
                strMsg = e.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Lists employees matching the filter with a display name and the employee key. The key of
        /// the chosen row is fed into EmployeeNoProceedAsync through the text box.
        /// </summary>
        public async override Task EmployeeNoLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                //start timer
                Stopwatch stopwatch = Stopwatch.StartNew();

                DesktopClient.LockScreen("Loading... Please wait", true);

                EmployeeBindingService oSrv = new EmployeeBindingService(DesktopClient.activeTextBox.FilterText.Trim());
                Lookup<Employee> oLookup = await oSrv.GetEmployeeLookup();

                DesktopClient.UnlockScreen();

                stopwatch.Stop();

                LogWriterClass.WriteLog("LaborTracking.EmployeeNumberLookupAsync", $"Time to load items: {stopwatch.ElapsedMilliseconds}ms");

                // The name column uses the same "Last, First" rule as EmployeeNoProceedAsync.
                // HIDEME_EmployeeNo holds the employee's ToString text, which is what validation
                // expects.
                var oItems = from i in oLookup.RecordList
                             select new
                             {
                                 EmployeeName = i.IsEmpty ? i.ToString() : i.EmployeeLastName + ", " + i.EmployeeFirstName,
                                 HIDEME_EmployeeNo = i.ToString()
                             };

                var oSel = await DesktopClient.ShowLookupAsync("Employees", null, oItems);

                if (oSel != null)
                {
                    DesktopClient.SetInputText(oSel.HIDEME_EmployeeNo);
                    await EmployeeNoProceedAsync();
                }
            }
            catch (Exception e)
            {
                LogWriterClass.WriteLog("LaborTracking.EmployeeNumberLookupAsync",
                    string.Format("Error raised: {0}", e.Message));
                bPopMsg = true;
                strMsg = e.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Validates the work center and saves it on the ticket record, then fills the activity
        /// code and validates it straight away. This gives the chain work ticket, then work center,
        /// then activity code without a key press when defaults are valid.
        /// </summary>
        public async override Task WorkCenterProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                DesktopClient.Announce(true);
                var strInputValue = DesktopClient.activeTextBox.Text.Trim();
                ResponseSet oRes = await ValidateWorkCenterAsync(strInputValue);

                if (!oRes.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync(this.Title, oRes.ErrorDescription);
                    // Both error text and a false BooleanValue go through
                    // ProcessInvalidWorkCenterEntry, which sends focus back to the work center or,
                    // if that is read-only, to the work ticket.
                    ProcessInvalidWorkCenterEntry();
                    return;
                }

                if (!oRes.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "'" + strInputValue + "' is invalid Work Center.");
                    ProcessInvalidWorkCenterEntry();
                    return;
                }

                DesktopClient.PlaySuccess();

                // The work center is stored on _workTicketInfo because activity code validation
                // and lookup filter by it.
                _workTicketInfo.WorkCenter = this.CurrentField.Value = strInputValue;

                DesktopClient.ActivateInputFor(_activityCodeField);
                // As with work center, the profile default wins over the ticket's own activity
                // code when AllowLaborDefaultActivityCode is set.
                _activityCodeField.Value = DesktopClient.activeTextBox.Text = DeviceSettings.CurrentProfile.AllowLaborDefaultActivityCode
                        ? DeviceSettings.CurrentProfile.LaborDefaultActivityCode
                        : _workTicketInfo.ActivityCode;

                await this.ActivityCodeProceedAsync();
            }
            catch (Exception e)
            {
                LogWriterClass.WriteLog("LaborTracking - WorkCenterProceedAsync", string.Format("Error raised: {0}", e.Message));
                bPopMsg = true;
                strMsg = e.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Offers work centers matching the filter; a pick is validated through
        /// WorkCenterProceedAsync.
        /// </summary>
        public async override Task WorkCenterLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                //start timer
                Stopwatch stopwatch = Stopwatch.StartNew();

                DesktopClient.LockScreen("Loading... Please wait", true);

                WorkCenterBindingService srv = new WorkCenterBindingService(DesktopClient.activeTextBox.FilterText.Trim());
                Lookup<WorkCenterLookup> oLookup = await srv.GetWorkCenterLookup();

                DesktopClient.UnlockScreen();

                stopwatch.Stop();

                LogWriterClass.WriteLog("LaborTracking.WorkCenterLookupAsync", $"Time to load items: {stopwatch.ElapsedMilliseconds}ms");

                var oSelection = await DesktopClient.ShowLookupAsync("Work Centers", null, oLookup.RecordList);

                if (oSelection != null)
                {
                    DesktopClient.SetInputText(oSelection.WorkCenter);
                    await WorkCenterProceedAsync();
                }
            }
            catch (Exception e)
            {
                LogWriterClass.WriteLog("LaborTracking.ActivityCodeLookupAsync", string.Format("Error raised: {0}", e.Message));
                bPopMsg = true;
                strMsg = e.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Validates the activity code against the current work center, fills in the department and
        /// hands off to SetStatusCode. SetStatusCode decides which field comes next.
        /// </summary>
        public async override Task ActivityCodeProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                DesktopClient.Announce(true);
                string strInputValue = DesktopClient.activeTextBox.Text.Trim();
                ResponseSet oRes = await ValidateActivityCodeAsync(strInputValue);

                if (!oRes.ErrorDescription.Equals(string.Empty))
                {
                    await DesktopClient.ShowMessageBoxAsync(this.Title, oRes.ErrorDescription);
                    // ProcessInvalidActivityCodeEntry keeps focus on the activity code when it is
                    // editable, and otherwise falls back to the work center rules.
                    ProcessInvalidActivityCodeEntry();
                    return;
                }

                if (!oRes.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "'" + strInputValue + "' is invalid " + DeviceSettings.CurrentUser.MFProfile.ActivityCodeFieldLabel + ".");
                    ProcessInvalidActivityCodeEntry();
                    return;
                }

                DesktopClient.PlaySuccess();

                this.CurrentField.Value = strInputValue;
                _departmentField.Value = _workTicketInfo.DepartmentNo;
                _departmentField.Visible = true;

                // SetStatusCode may change CurrentField, so the activation below follows its
                // choice instead of staying on activity code.
                SetStatusCode();

                DesktopClient.ActivateInputFor(this.CurrentField);
            }
            catch (Exception e)
            {
                LogWriterClass.WriteLog("LaborTracking - ActivityCodeProceedAsync", string.Format("Error raised: {0}", e.Message));
                bPopMsg = true;
                strMsg = e.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Lists activity codes for the current work center only, so a valid work center must
        /// already be on _workTicketInfo.
        /// </summary>
        public async override Task ActivityCodeLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                //start timer
                Stopwatch stopwatch = Stopwatch.StartNew();

                DesktopClient.LockScreen("Loading... Please wait", true);

                ActivityCodeBindingService srv = new ActivityCodeBindingService(DesktopClient.activeTextBox.FilterText.Trim(), _workTicketInfo.WorkCenter);
                Lookup<ActivityCodeLookup> oLookup = await srv.GetActivityCodeLookupItems();

                DesktopClient.UnlockScreen();

                stopwatch.Stop();

                LogWriterClass.WriteLog("LaborTracking.ActivityCodeLookupAsync", $"Time to load items: {stopwatch.ElapsedMilliseconds}ms");

                var oSelection = await DesktopClient.ShowLookupAsync(DeviceSettings.CurrentUser.MFProfile.ActivityCodeFieldLabel ?? "", null, oLookup.RecordList);

                if (oSelection != null)
                {
                    DesktopClient.SetInputText(oSelection.ActivityCode);
                    await ActivityCodeProceedAsync();
                }
            }
            catch (Exception e)
            {
                LogWriterClass.WriteLog("LaborTracking.ActivityCodeLookupAsync", string.Format("Error raised: {0}", e.Message));
                bPopMsg = true;
                strMsg = e.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Validates a department the user typed over the default. It stores it on the ticket
        /// record, then runs SetStatusCode again so the following fields are set up once more.
        /// </summary>
        public async override Task DepartmentProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                DesktopClient.Announce(true);
                string strInputValue = DesktopClient.activeTextBox.Text.Trim();

                EmployeeBindingService service = new EmployeeBindingService();
                ResponseSet oRes = await service.ValidateDepartment(strInputValue);

                if (!oRes.ErrorDescription.Equals(string.Empty))
                {
                    await DesktopClient.ShowMessageBoxAsync(this.Title, oRes.ErrorDescription);
                    // On failure only the value is cleared and focus stays on the department
                    // field; nothing else in the flow changes.
                    this.CurrentField.Value = string.Empty;
                    return;
                }

                if (!oRes.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Invalid employee department.");
                    this.CurrentField.Value = string.Empty;
                    return;
                }

                DesktopClient.PlaySuccess();

                this.CurrentField.Value = strInputValue;
                // This value is what SaveTransaction sends as DepartmentNo; the employee's own
                // department is sent separately.
                _workTicketInfo.DepartmentNo = strInputValue;

                SetStatusCode();

                DesktopClient.ActivateInputFor(this.CurrentField);
            }
            catch (Exception e)
            {
                LogWriterClass.WriteLog("PartsUsage - DepartmentProceedAsync", String.Format("Error raised: {0}", e.Message));
                bPopMsg = true;
                strMsg = e.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Lists departments matching the filter; the pick's MiscellaneousCode is the value
        /// validated.
        /// </summary>
        public async override Task DepartmentLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                //start timer
                Stopwatch stopwatch = Stopwatch.StartNew();

                DesktopClient.LockScreen("Loading... Please wait", true);

                EmployeeBindingService srv = new EmployeeBindingService(DesktopClient.activeTextBox.FilterText.Trim());
                Lookup<DepartmentLookup> oLookup = await srv.GetDepartmentLookupItems();

                DesktopClient.UnlockScreen();

                stopwatch.Stop();

                LogWriterClass.WriteLog("LaborTracking.DepartmentLookupAsync", $"Time to load items: {stopwatch.ElapsedMilliseconds}ms");

                var oSelection = await DesktopClient.ShowLookupAsync("Department", null, oLookup.RecordList);

                if (oSelection != null)
                {
                    DesktopClient.SetInputText(oSelection.MiscellaneousCode);
                    await DepartmentProceedAsync();
                }
            }
            catch (Exception e)
            {
                LogWriterClass.WriteLog("LaborTracking.DepartmentLookupAsync", string.Format("Error raised: {0}", e.Message));
                bPopMsg = true;
                strMsg = e.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Validates a typed status code, then lets SetInputAfterActivityCode choose the comment,
        /// quantity, hours or end-time field as the next stop.
        /// </summary>
        public async override Task StatusProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                DesktopClient.Announce(true);
                string strInputValue = DesktopClient.activeTextBox.Text.Trim();

                StatusCodeBindingService service = new StatusCodeBindingService();
                ResponseSet oRes = await service.ValidateStatusCode(strInputValue);

                if (!oRes.ErrorDescription.Equals(string.Empty))
                {
                    await DesktopClient.ShowMessageBoxAsync(this.Title, oRes.ErrorDescription);
                    this.CurrentField.Value = string.Empty;
                    return;
                }

                if (!oRes.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Invalid status code.");
                    this.CurrentField.Value = string.Empty;
                    return;
                }

                DesktopClient.PlaySuccess();

                this.CurrentField.Value = strInputValue;

                this.CurrentField = _qtyCompletedField;
                SetInputAfterActivityCode();

                DesktopClient.ActivateInputFor(this.CurrentField);
            }
            catch (Exception e)
            {
                LogWriterClass.WriteLog("PartsUsage - StatusProceedAsync", String.Format("Error raised: {0}", e.Message));
                bPopMsg = true;
                strMsg = e.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Lists status codes matching the filter; a pick is validated through StatusProceedAsync.
        /// </summary>
        public async override Task StatusLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                //start timer
                Stopwatch stopwatch = Stopwatch.StartNew();

                DesktopClient.LockScreen("Loading... Please wait", true);

                StatusCodeBindingService srv = new StatusCodeBindingService(DesktopClient.activeTextBox.FilterText.Trim());
                Lookup<StatusCodeLookup> oLookup = await srv.GetStatusCodeLookupItems();

                DesktopClient.UnlockScreen();

                stopwatch.Stop();

                LogWriterClass.WriteLog("LaborTracking.StatusLookupAsync", $"Time to load items: {stopwatch.ElapsedMilliseconds}ms");

                var oSelection = await DesktopClient.ShowLookupAsync("Status code", null, oLookup.RecordList);

                if (oSelection != null)
                {
                    DesktopClient.SetInputText(oSelection.StatusCode);
                    await StatusProceedAsync();
                }
            }
            catch (Exception e)
            {
                LogWriterClass.WriteLog("LaborTracking.StatusLookupAsync", string.Format("Error raised: {0}", e.Message));
                bPopMsg = true;
                strMsg = e.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Reads and checks the completed quantity, then either saves the entry (time tracking) or
        /// moves on to hours worked. The Track In or Track Out button added by
        /// PrepareTrackInTrackOutEntry also calls this method, even when the current field is the
        /// end-time field.
        /// </summary>
        public async override Task QuantityCompletedProceedAsync()
        {
            DesktopClient.Announce(true);

            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                string strQtyCompleted = string.Empty;
                
                // When the profile does not track quantity, the text box is ignored and zero is
                // used, so a track-in from the end-time field posts a zero quantity.
                if (DeviceSettings.CurrentProfile.HasLaborEntryAllowTrackQtyCompleted)
                {
                    strQtyCompleted = DesktopClient.activeTextBox.Text.Trim();
                    // An empty entry is accepted as zero and written back to the field, which is
                    // allowed because the field has AllowsEmpty set.
                    if (strQtyCompleted.IsNullOrEmpty())
                    {
                        _qtyCompleted = 0;
                        this.CurrentField.ValueAsDecimal = _qtyCompleted;
                        strQtyCompleted = _qtyCompleted.ToString();
                    }
                    else
                    {
                        this.CurrentField.Value = strQtyCompleted;
                    }
                }
                else
                {
                    _qtyCompleted = 0;
                    strQtyCompleted = _qtyCompleted.ToString();
                }

                int iQtyCompleted = 0;
                string strInvalidMsg = string.Empty;

                // Only whole numbers pass. For example, "2.5" fails TryParse and gives the integer
                // message. "-3" parses, then hits the negative check, whose message replaces any
                // earlier one.
                if (!int.TryParse(strQtyCompleted, out iQtyCompleted))
                {
                    strInvalidMsg = string.Format("{0} is not a valid quantity. Only integer quantities are allowed.", strQtyCompleted);
                }

                if (iQtyCompleted < 0)
                {
                    strInvalidMsg = "Negative quantities are not allowed.";
                }

                if (!strInvalidMsg.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", strInvalidMsg);

                    // The field is cleared for retry only when the user could have typed the
                    // value; otherwise the message is shown and nothing changes.
                    if (DeviceSettings.CurrentProfile.HasLaborEntryAllowTrackQtyCompleted)
                    {
                        this.CurrentField.Value = string.Empty;
                        DesktopClient.ActivateInputFor(this.CurrentField);
                    }
                    return;
                }

                DesktopClient.PlaySuccess();
                _qtyCompleted = iQtyCompleted;

                if (DeviceSettings.CurrentProfile.HasLaborEntryTrackTime)
                {
                    // The save comes first. The auto track-out below is decided by the track-in
                    // flag and profile settings only, not by whether this save succeeded.
                    bool saveResult = await SaveTransaction();

                    // Auto track-out runs after a track-in when the profile has AutoTrackOut, or
                    // after a track-out when dilution is SplitAutoOut.
                    if ((_IsTrackIn && DeviceSettings.CurrentProfile.HasLaborEntryAutoTrackOut) ||
                        (!_IsTrackIn && DeviceSettings.CurrentProfile.LaborTimeDilution == LaborTimeDilutions.SplitAutoOut)
                        )
                    {
                        await this.PerformAutoTrackOut();
                    }

                    // Only a successful save resets the flow to a blank employee field; on failure
                    // focus returns to the current field.
                    if (saveResult)
                    {
                        this.CurrentField = _employeeNumberField;
                        this.CurrentField.Value = string.Empty;
                        AdjustVisibleFields(this.CurrentField);
                    }
                    DesktopClient.ActivateInputFor(this.CurrentField);
                }
                else
                {
                    // Without time tracking, hours are entered next and the save happens in
                    // HoursWorkedProceedAsync.
                    this.CurrentField = _hoursWorkedField;
                    this.CurrentField.Value = string.Empty;
                    DesktopClient.ActivateInputFor(this.CurrentField);
                }
            }
            catch (Exception e)
            {
                LogWriterClass.WriteLog("LaborTracking - QuantityProceedAsync",
                    string.Format("Error raised: {0}", e.Message));
                bPopMsg = true;
                strMsg = e.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Accepts hours worked in one of two forms and saves the entry. With time tracking it is a
        /// decimal value; without it, a four-character HHMM duration that sets the start and end
        /// times.
        /// </summary>
        public async Task HoursWorkedProceedAsync()
        {
            DesktopClient.Announce(true);

            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                string strHoursWorked = DesktopClient.activeTextBox.Text.Trim();

                if (DeviceSettings.CurrentProfile.HasLaborEntryTrackTime)
                {
                    if (strHoursWorked.IsNullOrEmpty())
                    {
                        await DesktopClient.ShowMessageBoxAsync("Warning", "Input required.\r\n" + "Type value or choose one from lookup list.");
                        return;
                    }

                    // The text is put into the field first, because IsValidDecimal checks the
                    // field's value and not the text box.
                    CurrentField.Value = strHoursWorked;

                    if (CurrentField.IsValidDecimal(false))
                    {
                        CurrentField.Value = _totalTime = strHoursWorked;
                        // Success leaves focus where it is; only a failed save clears the field
                        // and reactivates it.
                        if (await SaveTransaction())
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
                        await DesktopClient.ShowMessageBoxAsync("Error", string.Format("{0} is not a valid hours.", CurrentField.Value));
                        DesktopClient.ActivateInputFor(CurrentField);
                    }
                }
                else
                {
                    // Without time tracking, exactly four characters are required before the text
                    // is converted and parsed as a time span.
                    TimeSpan span = new TimeSpan();

                    if (strHoursWorked.Length != 4)
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", "Please enter time in HHMM format.");
                        CurrentField.Value = string.Empty;
                        return;
                    }

                    else if (!TimeSpan.TryParse(strHoursWorked.ConvertStringToTimeFormat(), out span))
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", "Entered value is not recognized as a valid time.");
                        CurrentField.Value = string.Empty;
                        return;
                    }

                    // The end is now and the start is the duration earlier. If the converted text
                    // parses to 01:30:00, _startTime is 90 minutes before _endTime.
                    _endTime = DateTime.Now;
                    _startTime = new DateTime(_endTime.Ticks - span.Ticks);
                    // Forcing track-out mode makes SaveTransaction send an end date and the
                    // comment.
                    _IsTrackIn = false;

                    if (await SaveTransaction())
                    {
                        DesktopClient.PlaySuccess();

                        this.CurrentField = _employeeNumberField;
                        AdjustVisibleFields(this.CurrentField);
                    }
                    else
                    {
                        CurrentField.Value = string.Empty;
                    }

                    // Clears whichever field is current now: the employee field after a successful
                    // save, or the hours field after a failure.
                    CurrentField.Value = string.Empty;
                    DesktopClient.ActivateInputFor(this.CurrentField);
                    
                }
            }
            catch (Exception e)
            {
                LogWriterClass.WriteLog("LaborTracking - QuantityProceedAsync",
                    string.Format("Error raised: {0}", e.Message));
                bPopMsg = true;
                strMsg = e.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Builds one labor record from the shared state and fields and posts it. It returns true
        /// when the caller should treat the entry as done. When dilution is on, the batch is
        /// re-validated first.
        /// </summary>
        public async Task<bool> SaveTransaction()
        {
            var oRes = new ResponseSet();

            // Re-checks the batch just before posting, in case it is no longer valid for this
            // employee since it was entered.
            if (DeviceSettings.CurrentProfile.LaborTimeDilution != LaborTimeDilutions.None)
            {
                var batchResult = await ValidateBatchNumberAsync(this.BatchNo);

                if (!batchResult.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", batchResult.ErrorDescription);
                    DesktopClient.ActivateInputFor(this.CurrentField);
                    return false;
                }
            }

            // The record is posted only when the server reports version 16.0602 or later, or the
            // app is not in live mode. Otherwise oRes stays the default ResponseSet created above,
            // and the checks below run on it.
            if (DesktopClient.ConnectItVersion() >= 16.0602 || !DesktopClient.AppHeaderModel.IsLiveMode)
            {
                // Dates use en-US formatting so the text does not depend on the device's culture.
                // A track-in sends no end date and no comment.
                PopulateLaborEntryItem oItem = new PopulateLaborEntryItem
                {
                    MasUserID = DeviceSettings.CurrentUser.UserCode,
                    DeviceID = DeviceSettings.DeviceId,
                    CompanyCode = DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(),
                    SONumber = _workTicket.SalesOrderNo,
                    WTNumber = _workTicket.WTNumber,
                    WTStep = _workTicket.WTStep,
                    EmpDepartmentNo = this.CurrentEmployee.DepartmentNumber,
                    DepartmentNo = _workTicketInfo.DepartmentNo,
                    EmpCrewNum = this.CurrentEmployee.EmployeeNumber,
                    StartDate = _startTime.ToString(new CultureInfo("en-US")),
                    EndDate = _IsTrackIn ? string.Empty : _endTime.ToString(new CultureInfo("en-US")),
                    StatusCode = _statusField.Value.NullToEmptyString(),
                    ActivityCode = _activityCodeField.Value.NullToEmptyString(),
                    WorkCenter = _workCenterField.Value.NullToEmptyString(),
                    QtyCompleted = _qtyCompleted,
                    EnableAutoSend = DeviceSettings.CurrentProfile.HasLaborEntryAutoSend,
                    BatchNo = this.BatchNo.NullToEmptyString(),
                    BreakTimeList = DeviceSettings.CurrentUser.MFProfile.ParseBreakTimes(),
                    Comment = _IsTrackIn ? string.Empty : _commentField.Value.NullToEmptyString(),
                    MD_Hdr_S2 = DeviceSettings.CurrentProfile.LaborTimeDilution.ToString(),
                    LaborTimeDilution = DeviceSettings.CurrentProfile.LaborTimeDilution
                }; // end of PopulateLaborEntryItem

                // Time-tracked entries go to the split endpoint; entries from hours worked go to
                // the tracked endpoint. The same record shape is used for both.
                if (DeviceSettings.CurrentProfile.HasLaborEntryTrackTime)
                {
                    string strUrl = string.Format("Populate/PostPopulateLaborTransactionSplitted?companyCode={0}&appModule={1}", 
                        DeviceSettings.CurrentCompanyCode, DeviceSettings.CurrentCompany.ApplicationModule);

                    oRes = await DesktopClient.PostJsonResponseSetAsync(strUrl, oItem, "Writing collected data..");
                }
                else
                {
                    string strUrl = string.Format("Populate/PostPopulateTrackedLaborTransaction?companyCode={0}&appModule={1}",
                       DeviceSettings.CurrentCompanyCode, DeviceSettings.CurrentCompany.ApplicationModule);

                    oRes = await DesktopClient.PostJsonResponseSetAsync(strUrl, oItem, "Writing collected data..");
                }
            }

            // A null response clears the current field and reports failure.
            if (oRes == null)
            {
                await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while collecting data.");
                DesktopClient.UnlockScreen();
                this.CurrentField.Value = string.Empty;
                return false;
            }
            else
            {
                if (!oRes.ErrorDescription.IsNullOrEmpty() || !oRes.BooleanValue)
                {
                    // Any error text containing "TRACK", in any case, gets a fixed track-in
                    // message. The method still returns true, so callers move on to the next
                    // employee instead of retrying.
                    if (oRes.ErrorDescription.ToUpper().Contains("TRACK"))
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", string.Format("Track In for Employee {0} has not been performed. Please try to clock in again.", this.CurrentEmployee.EmployeeNumber));
                        return true;
                    }

                    await DesktopClient.ShowMessageBoxAsync("Error", oRes.ErrorDescription);
                    this.CurrentField.Value = string.Empty;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Posts a reduced record with no dates, codes or quantity, so the server can close the
        /// employee's open period. Returns the server's BooleanValue, or false if the call throws.
        /// </summary>
        public async Task<bool> PerformAutoTrackOut()
        {
            bool bResult = false;

            try
            {
                PopulateLaborEntryItem oItem = new PopulateLaborEntryItem
                {
                    MasUserID = DeviceSettings.CurrentUser.UserCode,
                    DeviceID = DeviceSettings.DeviceId,
                    CompanyCode = DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(),
                    SONumber = _workTicket.SalesOrderNo,
                    WTNumber = _workTicket.WTNumber,
                    WTStep = _workTicket.WTStep,
                    EmpDepartmentNo = this.CurrentEmployee.DepartmentNumber,
                    DepartmentNo = _workTicketInfo.DepartmentNo,
                    EmpCrewNum = this.CurrentEmployee.EmployeeNumber,
                    EnableAutoSend = DeviceSettings.CurrentProfile.HasLaborEntryAutoSend,
                    BatchNo = this.BatchNo.NullToEmptyString(),
                    BreakTimeList = DeviceSettings.CurrentUser.MFProfile.ParseBreakTimes(),
                    LaborTimeDilution = DeviceSettings.CurrentProfile.LaborTimeDilution
                }; // end of PopulateLaborEntryItem

                string strUrl = string.Format("LaborEntry/PerformAutoTrackOut?companyCode={0}&appModule={1}",
                        DeviceSettings.CurrentCompanyCode, DeviceSettings.CurrentCompany.ApplicationModule);

                var oRes = await DesktopClient.PostJsonResponseSetAsync(strUrl, oItem, "Pleas wait. Performing Auto Track Out...");

                // Server text is shown as a warning only, and the outcome comes from BooleanValue.
                if (!oRes.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Warning", oRes.ErrorDescription);
                }

                bResult = oRes.BooleanValue;
            }
            catch (Exception e)
            {
                LogWriterClass.WriteLog("LaborTracking- PerformAutoTrackOut",
                    string.Format("Error raised: {0}", e.Message));
            }

            return bResult;
        }

        /// <summary>
        /// Builds every input field with its actions and sets the field order. Action positions
        /// matter: EmployeeNoProceedAsync inserts Lookup at index 1 and Next at index 2 of the
        /// batch field.
        /// </summary>
        private void CreateInputFields()
        {
            // First field in the list, and the only one made visible and current at the end of
            // this method.
            _employeeNumberField = new Field
            {
                Name = "EmployeeNum",
                ReadOnly = false,
                Visible = false,
                Label = "Employee",
                Actions = new List<FieldAction>
                {
                    new FieldAction("Enter", Resources.Tool_Enter, this.EmployeeNoProceed, ""),
                        DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupEmployeeNumber, EmployeeNoLookup),
                        DesktopClient.CreateSubmitAction(this.Post, DeviceSettings.CurrentProfile.HasLaborEntryEnableSendButton),
                        new FieldAction("Keys", Resources.Tool_Keyboard, this.Show_Keyboard, "")
                }
            };

            // Five digits at most, which matches the zero-padding in BatchProceedAsync. Empty is
            // allowed because skipping can be permitted by the profile.
            _batchNumberField = new Field
            {
                Name = "BatchNo",
                ReadOnly = false,
                Visible = false,
                Label = "Batch #",
                AllowsEmpty = true,
                NumericOnly = true,
                MaxLength = 5,
                Actions = new List<FieldAction>
                {
                    new FieldAction("Enter", Resources.Tool_Enter, this.BatchProceed, ""),
                        DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupBatchNumber, BatchLookup),
                        DesktopClient.CreateNextBatchAction(DesktopClient.AppHeaderModel.IsLiveMode, BatchNext),
                        DesktopClient.CreateSubmitAction(this.Post, DeviceSettings.CurrentProfile.HasLaborEntryEnableSendButton),
                        new FieldAction("Keys", Resources.Tool_Keyboard, this.Show_Keyboard, "")
                }
            };

            // Only the work ticket field gets the Review context action; it is removed below when
            // the profile disallows review.
            _workTicketField = new Field(ShowImage)
            {
                Name = "WorkTicket",
                Visible = false,
                Label = DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel,
                ReadOnly = false,
                Actions = new List<FieldAction>
                {
                    new FieldAction("Enter", Resources.Tool_Enter, WorkTicketProceed, ""),
                        DesktopClient.CreateLookupAction(true, WorkTicketLookup),
                        DesktopClient.CreateSubmitAction(this.Post, DeviceSettings.CurrentProfile.HasLaborEntryEnableSendButton),
                        new FieldAction("Keys", Resources.Tool_Keyboard, base.Show_Keyboard, "")
                },
                ContextActions = new List<FieldAction>()
                {
                    new FieldAction("Review", Resources.Review_btn, this.OpenReview, "")
                }
            };

            // Work center, activity code, department and status take their read-only state from
            // profile flags. Later steps adjust these per ticket.
            _workCenterField = new Field
            {
                Name = "WorkCenter",
                Visible = false,
                Label = "Work Center",

                ReadOnly = !DeviceSettings.CurrentProfile.HasLaborEntryAllowEditWorkCenter,
                Actions = new List<FieldAction>
                {
                    new FieldAction("Enter", Resources.Tool_Enter, this.WorkCenterProceed, ""),
                        DesktopClient.CreateLookupAction(true, WorkCenterLookup),
                        new FieldAction("Keys", Resources.Tool_Keyboard, base.Show_Keyboard, "")
                },
                ContextActions = new List<FieldAction>()
            };

            _activityCodeField = new Field
            {
                Name = "ActivityCode",
                Visible = false,
                Label = DeviceSettings.CurrentUser.MFProfile.ActivityCodeFieldLabel,

                ReadOnly = !DeviceSettings.CurrentProfile.HasLaborEntryAllowEditActivityCode,
                Actions = new List<FieldAction>
                {
                    new FieldAction("Enter", Resources.Tool_Enter, this.ActivityCodeProceed, ""),
                        DesktopClient.CreateLookupAction(true, ActivityCodeLookup),
                        new FieldAction("Keys", Resources.Tool_Keyboard, base.Show_Keyboard, "")
                },
                ContextActions = new List<FieldAction>()
            };

            _departmentField = new Field(ShowImage)
            {
                Name = "DepartmentNo",
                Visible = false,
                Label = "Dept Worked",

                ReadOnly = !DeviceSettings.CurrentProfile.HasLaborEntryAllowEditEmployeeDepartment,
                Actions = new List<FieldAction>
                {
                    new FieldAction("Enter", Resources.Tool_Enter, this.DepartmentProceed, ""),
                        DesktopClient.CreateLookupAction(true, DepartmentLookup),
                        new FieldAction("Keys", Resources.Tool_Keyboard, base.Show_Keyboard, "")
                },
                ContextActions = new List<FieldAction>()
            };

            _statusField = new Field
            {
                Name = "Status",
                Visible = false,
                Label = "Status Code",

                ReadOnly = !DeviceSettings.CurrentProfile.HasLaborEntryAllowEditStatusCode,
                Actions = new List<FieldAction>
                {
                    new FieldAction("Enter", Resources.Tool_Enter, this.StatusProceed, ""),
                        DesktopClient.CreateLookupAction(true, StatusLookup),
                        new FieldAction("Keys", Resources.Tool_Keyboard, base.Show_Keyboard, "")
                }
            };

            // Comment allows up to 300 characters and may be left empty; it is sent only on
            // non-track-in entries.
            _commentField = new Field()
            {
                Name = "Comment",
                Visible = false,
                Label = "Comment",
                ReadOnly = false,
                MaxLength = 300,
                AllowsEmpty = true,
                Actions = new List<FieldAction>
                {
                    new FieldAction("Enter", Resources.Tool_Enter, this.CommentProceed, ""),
                    new FieldAction("Keys", Resources.Tool_Keyboard, base.Show_Keyboard, "")
                }
            };

            // The quantity field starts with Enter and Keys, but PrepareTrackInTrackOutEntry
            // replaces these with Keys plus a Track In or Track Out context action.
            _qtyCompletedField = new Field
            {
                Name = "QtyCompleted",
                Visible = false,
                ReadOnly = false,
                Label = "Qty Completed",
                AllowsEmpty = true,
                NumericOnly = true,
                Actions = new List<FieldAction>
                {
                    new FieldAction("Enter", Resources.Tool_Enter, this.QuantityCompletedProceed, ""),
                        new FieldAction("Keys", Resources.Tool_Keyboard, this.Show_Keyboard, "")
                }
            };

            // Start and end time are display-only, filled by PrepareTrackInTrackOutEntry.
            _startTimeField = new Field
            {
                Name = "StartTime",
                Visible = false,
                ReadOnly = true,
                Label = "Start Time",
                Actions = new List<FieldAction>()
            };

            _endTimeField = new Field
            {
                Name = "EndTime",
                Visible = false,
                ReadOnly = true,
                Label = "End Time",
                Actions = new List<FieldAction>()
            };

            _hoursWorkedField = new Field
            {
                Name = "HoursWorked",
                Visible = false,
                ReadOnly = false,
                Label = "Hours Worked",
                NumericOnly = true,
                Actions = new List<FieldAction>
                {
                    new FieldAction("Enter", Resources.Tool_Enter, this.HoursWorkedProceed, ""),
                        new FieldAction("Keys", Resources.Tool_Keyboard, this.Show_Keyboard, "")
                }
            };

            // The list order follows the screen order; the batch field is removed below when
            // dilution is off.
            this.Fields = new List<Field>()
            {
                _employeeNumberField,
                _batchNumberField,
                _workTicketField,
                _workCenterField,
                _activityCodeField,
                _departmentField,
                _statusField,
                _commentField,
                _qtyCompletedField,
                _startTimeField,
                _endTimeField,
                _hoursWorkedField
            };

            // Runs over every field, but only the work ticket field is given a Review action
            // above.
            if (!DeviceSettings.CurrentProfile.HasLaborEntryAllowReview)
                this.Fields.ForEach(f => f.ContextActions.RemoveAll(a => a.Name.Equals("Review")));

            if (DeviceSettings.CurrentProfile.LaborTimeDilution == LaborTimeDilutions.None)
                this.Fields.Remove(_batchNumberField);

            // Fields[0] is the employee field here, since the removal above only ever takes out
            // the batch field.
            this.Fields[0].Visible = true;
            this.CurrentField = this.Fields[0];
        }

        /// <summary>
        /// Lets the void-typed field action start the async hours handler, which handles its own
        /// errors in its catch block.
        /// </summary>
        private void HoursWorkedProceed()
        {
            HoursWorkedProceedAsync();
        }

        /// <summary>
        /// Chooses where to recover after a bad work center: the work center itself if it is
        /// editable, otherwise the work ticket, so the user can choose a ticket with a usable
        /// center.
        /// </summary>
        private void ProcessInvalidWorkCenterEntry()
        {
            if (DeviceSettings.CurrentProfile.HasLaborEntryAllowEditWorkCenter)
            {
                this.CurrentField = _workCenterField;
            }
            else
            {
                this.CurrentField = _workTicketField;
            }

            this.CurrentField.Value = string.Empty;
            // Visibility is recalculated for the chosen field so fields later in the chain are
            // hidden again.
            AdjustVisibleFields(this.CurrentField);
            DesktopClient.ActivateInputFor(this.CurrentField);
        }

        /// <summary>
        /// Clears the bad activity code. When the code cannot be edited, it falls back to the work
        /// center recovery, since retyping is not possible.
        /// </summary>
        private void ProcessInvalidActivityCodeEntry()
        {
            this.CurrentField.Value = string.Empty;

            if (!DeviceSettings.CurrentProfile.HasLaborEntryAllowEditActivityCode)
            {
                ProcessInvalidWorkCenterEntry();
            }
        }

        /// <summary>
        /// Chooses the field that follows status. With time tracking, a track-out can stop at an
        /// editable comment before PrepareTrackInTrackOutEntry runs. Without time tracking it is
        /// comment, then quantity, then hours, taking the first one the profile allows.
        /// </summary>
        private void SetInputAfterActivityCode()
        {
            if (DeviceSettings.CurrentProfile.HasLaborEntryTrackTime)
            {
                _commentField.Value = string.Empty;
                // A comment is offered only on track-out, which matches SaveTransaction sending
                // the comment only when _IsTrackIn is false.
                if (!_IsTrackIn && DeviceSettings.CurrentProfile.HasLaborEntryAllowEditComment)
                {
                    _departmentField.Value = _workTicketInfo.DepartmentNo;
                    _departmentField.Visible = true;

                    _commentField.Visible = true;
                    this.CurrentField = _commentField;
                }
                else
                {
                    _commentField.Visible = false;
                    PrepareTrackInTrackOutEntry();
                }
            }
            else
            {
                // Without time tracking the start and end fields stay hidden, because times come
                // from the hours entry instead.
                _departmentField.Value = _workTicketInfo.DepartmentNo;
                _departmentField.Visible = true;
                _startTimeField.Visible = false;
                _endTimeField.Visible = false;

                if (DeviceSettings.CurrentProfile.HasLaborEntryAllowEditComment)
                {
                    _commentField.Visible = true;
                    this.CurrentField = _commentField;
                }
                else if (DeviceSettings.CurrentProfile.HasLaborEntryAllowTrackQtyCompleted)
                {
                    this.CurrentField = _qtyCompletedField;
                    this.CurrentField.ReadOnly = false;
                }
                else
                {
                    this.CurrentField = _hoursWorkedField;
                    this.CurrentField.Value = string.Empty;
                }
            }
        }

        /// <summary>
        /// Shows the status field and sets its value and edit state from the ticket and profile,
        /// then moves on. The user stops on status only when no code can be taken from the ticket.
        /// </summary>
        private void SetStatusCode()
        {
            _statusField.Visible = true;

            // On a track-in with time tracking, status is locked; otherwise editing follows the
            // profile flag.
            if (_IsTrackIn)
            {
                if (DeviceSettings.CurrentProfile.HasLaborEntryTrackTime)
                {
                    _statusField.ReadOnly = true;
                }
                else
                {
                    _statusField.ReadOnly = !DeviceSettings.CurrentProfile.HasLaborEntryAllowEditStatusCode;
                }

                // && binds tighter than ||, so the ticket's code is copied whenever StatusHold is
                // anything but "Y", and cleared when StatusHold is "Y".
                if (!_workTicketInfo.StatusCode.IsNullOrEmpty() && _workTicketInfo.StatusHold.IsNullOrEmpty() || _workTicketInfo.StatusHold != "Y")
                {
                    _statusField.Value = _workTicketInfo.StatusCode;
                }
                else
                {
                    _statusField.Value = string.Empty;
                }

                SetInputAfterActivityCode();
            }
            else
            {
                _statusField.ReadOnly = !DeviceSettings.CurrentProfile.HasLaborEntryAllowEditStatusCode;
                // A ticket status code is always taken when present. When it is empty, the next
                // test reduces to StatusHold not being "Y", which copies the empty code and moves
                // on. Only an empty code with StatusHold "Y" leaves the user on the status field.
                if (!_workTicketInfo.StatusCode.IsNullOrEmpty())
                {
                    _statusField.Value = _workTicketInfo.StatusCode;
                    SetInputAfterActivityCode();
                }
                else if (!_workTicketInfo.StatusCode.IsNullOrEmpty() && _workTicketInfo.StatusHold.IsNullOrEmpty() || _workTicketInfo.StatusHold != "Y")
                {
                    _statusField.Value = _workTicketInfo.StatusCode;
                    SetInputAfterActivityCode();
                }
                else
                {
                    _departmentField.Value = _workTicketInfo.DepartmentNo;
                    _departmentField.Visible = true;

                    _statusField.Value = string.Empty;
                    _statusField.ReadOnly = !DeviceSettings.CurrentProfile.HasLaborEntryAllowEditStatusCode;
                    this.CurrentField = _statusField;
                    // If the profile does not allow editing status, the flow cannot stop on a
                    // locked empty field, so it goes straight to the next step.
                    if (!DeviceSettings.CurrentProfile.HasLaborEntryAllowEditStatusCode)
                    {
                        SetInputAfterActivityCode();
                    }
                }
            }
        }

        /// <summary>
        /// Sets up the field that carries the Track In or Track Out button and fills the start and
        /// end display fields. Quantity is used when tracked, read-only on track-in. Otherwise it
        /// is the end-time field.
        /// </summary>
        private void PrepareTrackInTrackOutEntry()
        {
            if (DeviceSettings.CurrentProfile.HasLaborEntryAllowTrackQtyCompleted)
            {
                this.CurrentField = _qtyCompletedField;
                this.CurrentField.ReadOnly = _IsTrackIn;
            }
            else
            {
                this.CurrentField = _endTimeField;
            }
            // All existing actions are replaced with Keys and a single TrackInOut context action,
            // both bound to QuantityCompletedProceed.
            this.CurrentField.Actions.Clear();
            this.CurrentField.ContextActions.Clear();
            this.CurrentField.Actions.Add(new FieldAction("Keys", Resources.Tool_Keyboard, this.Show_Keyboard, ""));

            if (_IsTrackIn)
            {
                this.CurrentField.ContextActions.Add(new FieldAction("TrackInOut", this.QuantityCompletedProceed, "Track In"));
                // A track-in starts now and has no end yet.
                _startTime = DateTime.Now;
                _endTimeField.Value = string.Empty;
            }
            else
            {
                this.CurrentField.ContextActions.Add(new FieldAction("TrackInOut", this.QuantityCompletedProceed, "Track Out"));
                // A track-out starts at the employee StartDate, which WorkTicketProceedAsync set
                // from the ticket's track-in date. That text is parsed with the current culture,
                // and the end is now.
                _startTime = DateTime.Parse(this.CurrentEmployee.StartDate);
                _endTime = DateTime.Now;
                _endTimeField.Value = _endTime.ToString(new CultureInfo("en-US"));
            }

            _departmentField.Value = _workTicketInfo.DepartmentNo;
            _departmentField.Visible = true;

            _startTimeField.Value = _startTime.ToString(new CultureInfo("en-US"));
            _startTimeField.Visible = true;
            _endTimeField.Visible = true;
        }

        /// <summary>
        /// Checks a batch number for the current employee. If the service throws, it logs, shows
        /// the message and returns a new ResponseSet, so callers must judge the result by its
        /// fields.
        /// </summary>
        private async Task<ResponseSet> ValidateBatchNumberAsync(string batchNo)
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            var oResult = new ResponseSet();

            try
            {
                LaborEntryBindingService oSrv = new LaborEntryBindingService();
                oResult = await oSrv.ValidateBatchNumberAsync(batchNo, this.CurrentEmployee.ToString());
            }
            catch (Exception e)
            {
                LogWriterClass.WriteLog("LaborTracking- ValidateBatchNumberAsync",
                    string.Format("Error raised: {0}", e.Message));
                bPopMsg = true;
                strMsg = e.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }

            return oResult;
        }

        /// <summary>
        /// Fetches the current employee's batch numbers. It returns an empty Lookup after an
        /// exception, after showing the message.
        /// </summary>
        private async Task<Lookup<BatchNumber>> GetBatchNumberLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            var oResult = new Lookup<BatchNumber>();

            try
            {
                LaborEntryBindingService oSrv = new LaborEntryBindingService();
                oResult = await oSrv.GetBatchNumberLookup(this.CurrentEmployee.ToString());
            }
            catch (Exception e)
            {
                LogWriterClass.WriteLog("LaborTracking- GetBatchNumberLookupAsync",
                    string.Format("Error raised: {0}", e.Message));
                bPopMsg = true;
                strMsg = e.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }

            return oResult;
        }

        /// <summary>
        /// Validates the employee under the labor tracking transaction code. It returns an empty
        /// Lookup after an exception.
        /// </summary>
        private async Task<Lookup<Employee>> ValidateEmployeeNumberAsync(string employeeRecord)
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            var oResult = new Lookup<Employee>();

            try
            {
                EmployeeInquiryService srv = new EmployeeInquiryService();
                oResult = await srv.ValidateEmployeeNumber(employeeRecord, ExtensionMethod.TransactionCode.LaborTracking);
            }
            catch (Exception e)
            {
                LogWriterClass.WriteLog("LaborTracking- ValidateEmployeeNumberAsync",
                    string.Format("Error raised: {0}", e.Message));
                bPopMsg = true;
                strMsg = e.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }

            return oResult;
        }

        /// <summary>
        /// Validates the activity code against the work center stored on _workTicketInfo, so
        /// WorkCenterProceedAsync must have accepted a center first.
        /// </summary>
        private async Task<ResponseSet> ValidateActivityCodeAsync(string activityCode)
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            var oResult = new ResponseSet();

            try
            {
                ActivityCodeBindingService oSrv = new ActivityCodeBindingService();
                oResult = await oSrv.ValidateActivityCode(activityCode, _workTicketInfo.WorkCenter);
            }
            catch (Exception e)
            {
                LogWriterClass.WriteLog("LaborTracking - ValidateActivityCodeAsync",
                    string.Format("Error raised: {0}", e.Message));
                bPopMsg = true;
                strMsg = e.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }

            return oResult;
        }

        /// <summary>
        /// Validates a work center without reference to the ticket. It returns a new ResponseSet
        /// after an exception.
        /// </summary>
        private async Task<ResponseSet> ValidateWorkCenterAsync(string workCenter)
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            var oResult = new ResponseSet();

            try
            {
                WorkCenterBindingService service = new WorkCenterBindingService();
                oResult = await service.ValidateWorkCenter(workCenter);
            }
            catch (Exception e)
            {
                LogWriterClass.WriteLog("LaborTracking - ValidateWorkCenterAsync",
                    string.Format("Error raised: {0}", e.Message));
                bPopMsg = true;
                strMsg = e.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }

            return oResult;
        }
    }
}
