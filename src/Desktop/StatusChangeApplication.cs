/*
 * Drives a step-by-step entry screen that records a status change against a work ticket, with an
 * optional employee, then the work ticket, status code, quantity completed and comment. Each
 * field's Enter action validates the trimmed text of the active text box, stores the accepted
 * value in shared state (_workTicket, _qtyCompleted, CurrentEmployee and the field values) and
 * moves CurrentField on to the next field. Lookup actions load a pick list, put the chosen value
 * into the input and then run the same Enter handler, so picked and typed values get the same
 * checks. Once the comment step is done, or skipped because comments are not editable,
 * SaveTransaction posts one record built from that shared state and, on success, sends focus back
 * to the work-ticket field for the next entry. PostAsync separately asks the server to process
 * what has been collected; Init must run first because it builds the fields and PostUrl.
 */
namespace Evtetro.WMS.Desktop
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Diagnostics;
    using Evtetro.WMS.Desktop.DataAccess;
    using Evtetro.WMS.Desktop.Services;
	using Evtetro.Common;

    public class StatusChangeApplication : EvtetroApplication
    {
        #region Declarations
        /// <summary>
        /// Built from the accepted work-ticket text; SaveTransaction reads its SalesOrderNo,
        /// WTNumber and WTStep, so a work ticket must have been accepted before any save.
        /// </summary>
        WorkTicketLookup _workTicket;
        /// <summary>
        /// Holds the first record returned by the last successful work-ticket validation.
        /// </summary>
        WorkTicketInfo _workTicketInfo;
        /// <summary>
        /// Quantity posted by SaveTransaction. It is set by QuantityCompletedProceedAsync, set to
        /// the profile default in StatusProceedAsync, and set to decimal.MinValue when the quantity
        /// is left blank.
        /// </summary>
        decimal _qtyCompleted;

        /// <summary>
        /// Direct references let the handlers jump to a given field no matter where it sits in
        /// Fields, which matters because the employee field can be removed from that list.
        /// </summary>
        Field CurrentEmployeeNumberField;
        Field _workTicketField;
        Field _statusField;
        Field _qtyCompletedField;
        Field _commentField;

        #endregion
        #region Constructor

        /// <summary>
        /// Supplies the default title, key and OneByOne mode to the full constructor.
        /// </summary>
        public StatusChangeApplication() : this("Status Change", "StatusChange", ApplicationMode.OneByOne) { }
        public StatusChangeApplication(string title, string key, ApplicationMode mode) : base(title, key, mode)
        {
            // Starts with no application-level actions; the per-field Enter, lookup and keyboard
            // actions are attached in CreateInputFields.
            Actions = new List<FieldAction>();
        }

        #endregion
        #region Methods
        public override async Task Init(string firstField = null, string firstFieldValue = null)
        {
            // The base initialisation runs before the fields are built. PostUrl embeds the current
            // company's ERP code, with null turned into an empty string.
            await base.Init(firstField, firstFieldValue);
            CreateInputFields();
            PostUrl = string.Format("Populate/ProceedManufacturingTransactions?tranCode={0}&companyCode={1}", 78, DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString());
            OnEvtetroApplicationClosing += EvtetroApplicationClosing;
            // Lets ActivateInputFor land on Qty Completed or Comment even when the profile makes
            // them read-only, since StatusProceedAsync activates the quantity field
            // unconditionally.
            DesktopClient.AllowReadonlyFieldFocus = true;
        }

        /// <summary>
        /// Validates the typed work ticket under the StatusUpdate transaction code. A null result,
        /// an error text or an empty record list each show a message, clear bIsValidating and stop.
        /// On success the ticket is stored and focus moves to the status field.
        /// </summary>
        public override async Task WorkTicketProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                DesktopClient.Announce(true);
                var strInputValue = DesktopClient.activeTextBox.Text.Trim();

                var laborEntryItem = await ValidateWorkTicketAsync(strInputValue, ExtensionMethod.TransactionCode.StatusUpdate, "");

                // A null result is reported as an internal error, and input is re-activated on the
                // same field so the user can retry.
                if (laborEntryItem == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating item.", false, false, false);
                    DesktopClient.UnlockScreen();
                    DesktopClient.ActivateInputFor(CurrentField);
                    bIsValidating = false;
                    return;
                }

                if (!laborEntryItem.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", laborEntryItem.ErrorDescription, false, false, false);
                    DesktopClient.UnlockScreen();
                    DesktopClient.ActivateInputFor(CurrentField);
                    bIsValidating = false;
                    return;
                }

                // The message is built from the profile's work-ticket label. For example, a label
                // of "Job" gives "Job not found.".
                if (laborEntryItem.RecordList.Count == 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + " not found.", false, false, false);
                    DesktopClient.UnlockScreen();
                    bIsValidating = false;
                    return;
                }

                _workTicketInfo = laborEntryItem.RecordList.First();

                DesktopClient.PlaySuccess();
                // The lookup object is built from the raw input text, and the field shows its
                // ToString form instead of the typed text.
                _workTicket = new WorkTicketLookup(strInputValue, true, DeviceSettings.CurrentCompany.ApplicationModule);
                CurrentField.Value = _workTicket.ToString();
                CurrentField = _statusField;
                // Prefills the status field with the profile's DefaultStatus (null becomes empty,
                // then trimmed), so a user with a default status can just press Enter.
                CurrentField.Value = DeviceSettings.CurrentProfile.DefaultStatus.NullToEmptyString().Trim();
                DesktopClient.ActivateInputFor(CurrentField);
            }
            catch (Exception ex)
            {
                // The exception is only logged here. The message box is shown after the try/catch
                // so that it is awaited outside the catch block.
                LogWriterClass.WriteLog("StatusUpdateApplication - WorkTicketProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }
            
            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
            }
        }

        /// <summary>
        /// Loads work tickets matching the filter text through a paged binding service and logs the
        /// load time. It then shows a bound lookup. A selected ticket is written into the input and
        /// passed through WorkTicketProceedAsync, so it is validated exactly as if it had been
        /// typed.
        /// </summary>
        public override async Task WorkTicketLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                DesktopClient.LockScreen("Loading... Please wait", true);
                var bindService = new WorkTicketBindingService(DesktopClient.activeTextBox.FilterText.Trim());
                await bindService.LoadQueuedPages(false, null);
                DesktopClient.UnlockScreen();
                stopwatch.Stop();
                LogWriterClass.WriteLog("LaborEntry.WorkTicketLookup", string.Format("Time to load items: {0}ms", stopwatch.ElapsedMilliseconds), "None");

                // A null work-ticket label becomes an empty lookup title.
                WorkTicketLookupMicro item = await DesktopClient.ShowBoundWorkTicketLookupAsync(DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel ?? "", bindService);
                if (item != null)
                {
                    DesktopClient.SetInputText(item.WorkTicket);
                    await WorkTicketProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntry.WorkTicketLookup", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
            }
        }

        /// <summary>
        /// Validates the typed employee number and stores the first matching employee in
        /// CurrentEmployee. The field shows the employee's name, and focus moves to the work-ticket
        /// field. An error text or an empty record list keeps the user on this field.
        /// </summary>
        public override async Task EmployeeNoProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                DesktopClient.Announce(true);
                var strInputValue = DesktopClient.activeTextBox.Text.Trim();

                Lookup<Employee> result = await ValidateEmployeeNumberAsync(strInputValue);

                // If ValidateEmployeeNumberAsync caught an exception, it has already shown its own
                // message and returns a freshly constructed Lookup, which is then checked here
                // like any other result.
                if (!string.IsNullOrEmpty(result.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", result.ErrorDescription, false, false, false);
                    DesktopClient.UnlockScreen();
                    DesktopClient.ActivateInputFor(CurrentField);
                    bIsValidating = false;
                    return;
                }

                if (result.RecordList.Count == 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Employee not found.", false, false, false);
                    DesktopClient.UnlockScreen();
                    bIsValidating = false;
                    return;
                }

                DesktopClient.PlaySuccess();
                CurrentEmployee = result.RecordList.First();
                // An employee flagged IsEmpty is shown by its ToString. Any other employee is
                // shown as "Last, First".
                CurrentField.Value = CurrentEmployee.IsEmpty ? CurrentEmployee.ToString() : CurrentEmployee.EmployeeLastName + ", " + CurrentEmployee.EmployeeFirstName;

                CurrentField = _workTicketField;
                DesktopClient.ActivateInputFor(_workTicketField);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("StatusUpdateApplication - EmployeeNumberProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
            }
        }

        /// <summary>
        /// Loads the employees matching the filter text and shows them in a generic lookup. The
        /// chosen employee number is written into the input and re-validated through
        /// EmployeeNoProceedAsync.
        /// </summary>
        public override async Task EmployeeNoLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                DesktopClient.LockScreen("Loading... Please wait", true);
                var srv = new EmployeeBindingService(DesktopClient.activeTextBox.FilterText.Trim());
                Lookup<Employee> result = await srv.GetEmployeeLookup();
                DesktopClient.UnlockScreen();
                stopwatch.Stop();
                LogWriterClass.WriteLog("StatusUpdateApplication.EmployeeNumberLookupAsync", string.Format("Time to load items: {0}ms", stopwatch.ElapsedMilliseconds), "None");

                // Each row shows the Name column. HIDEME_EmployeeNo carries the employee's
                // ToString value, which is read back when a row is picked.
                var item = await DesktopClient.ShowLookupAsync(
                    "Employees",
                    null,
                    result.RecordList.Select(i => new { Name = i.IsEmpty ? i.ToString() : i.EmployeeLastName + ", " + i.EmployeeFirstName, HIDEME_EmployeeNo = i.ToString() })
                );
                if (item != null)
                {
                    DesktopClient.SetInputText(item.HIDEME_EmployeeNo);
                    await EmployeeNoProceedAsync();
                }

            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("StatusUpdateApplication.EmployeeNumberLookupAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
            }
        }

        /// <summary>
        /// Validates the status code on the server. When it is accepted, the code is kept in the
        /// status field and the flow moves to Qty Completed. If that field is not editable, the
        /// flow goes straight on to the comment step.
        /// </summary>
        public override async Task StatusProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                DesktopClient.Announce(true);
                var strInputValue = DesktopClient.activeTextBox.Text.Trim();

                // No filter is needed because only ValidateStatusCode is used on this service.
                var validateService = new StatusCodeBindingService(null);
                ResponseSet result = await validateService.ValidateStatusCode(strInputValue);
                // Any non-empty ErrorDescription counts as a failure. The field is cleared and the
                // handler returns without moving on.
                if (!result.ErrorDescription.Equals(string.Empty))
                {
                    await DesktopClient.ShowMessageBoxAsync(Title, result.ErrorDescription, false, false, false);
                    CurrentField.Value = string.Empty;
                    return;
                }

                // A response with no error but a false BooleanValue means the code was rejected.
                if (!result.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Invalid status code.", false, false, false);
                    CurrentField.Value = string.Empty;
                    return;
                }

                DesktopClient.PlaySuccess();
                CurrentField.Value = strInputValue;
                CurrentField = _qtyCompletedField;
                DesktopClient.ActivateInputFor(CurrentField);
                // The profile default is applied only when it is positive, and it updates both the
                // field and _qtyCompleted. With a default of 5 both become 5. With a default of 0,
                // both keep whatever value they already had, such as the quantity from the
                // previous entry.
                if (DeviceSettings.CurrentProfile.DefaultQtyComplete > 0)
                {
                    CurrentField.ValueAsDecimal = _qtyCompleted = DeviceSettings.CurrentProfile.DefaultQtyComplete;
                }
                // With editing allowed the user confirms or changes the quantity. Without it, the
                // current _qtyCompleted is accepted and the comment step starts at once.
                if (DeviceSettings.CurrentProfile.HasStatusUpdateAllowEditQtyCompleted)
                {
                    DesktopClient.ActivateInputFor(CurrentField);
                }
                else
                {
                    await SetInputAfterQtyCompleted();
                }

            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("StatusUpdateApplication - StatusProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
            }
        }

        /// <summary>
        /// Loads the status codes matching the filter text and shows them in a lookup. A chosen
        /// code is written into the input and validated through StatusProceedAsync.
        /// </summary>
        public override async Task StatusLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                DesktopClient.LockScreen("Loading... Please wait", true);
                var srv = new StatusCodeBindingService(DesktopClient.activeTextBox.FilterText.Trim());
                Lookup<StatusCodeLookup> result = await srv.GetStatusCodeLookupItems();
                DesktopClient.UnlockScreen();
                stopwatch.Stop();
                LogWriterClass.WriteLog("StatusUpdateApplication.StatusLookupAsync", string.Format("Time to load items: {0}ms", stopwatch.ElapsedMilliseconds), "None");

                var item = await DesktopClient.ShowLookupAsync<StatusCodeLookup>("Status code", null, result.RecordList);
                if (item != null)
                {
                    DesktopClient.SetInputText(item.StatusCode);
                    await StatusProceedAsync();
                }

            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("StatusUpdateApplication.StatusLookupAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
            }
        }
        /// <summary>
        /// Accepts a blank or a non-negative integer quantity and stores it in _qtyCompleted, then
        /// moves on to the comment step. Any parse or sign error shows a message, clears the field
        /// and keeps focus on it.
        /// </summary>
        public override async Task QuantityCompletedProceedAsync()
        {
            DesktopClient.Announce(true);
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                string strValue = string.Empty;
                int qty = 0;
                
                strValue = DesktopClient.activeTextBox.Text.Trim();
                // A blank entry is allowed because the field has AllowsEmpty. It stores
                // decimal.MinValue in _qtyCompleted and leaves the field empty.
                if (strValue.IsNullOrEmpty())
                {
                    _qtyCompleted = decimal.MinValue;
                    CurrentField.Value = string.Empty;
                    strValue = _qtyCompleted.ToString();
                }
                else
                {
                    CurrentField.Value = strValue;

                    // When TryParse fails, qty stays 0, so only the parse message can be set. For
                    // example, "2.5" gives the integer-only message, "-3" parses and gives the
                    // negative message, and "7" is accepted as 7.
                    if (!int.TryParse(strValue, out qty))
                    {
                        strMsg = string.Format("{0} is not a valid quantity. Only integer quantities are allowed.", strValue);

                    }

                    if (qty < 0)
                    {
                        strMsg = "Negative quantities are not allowed.";
                    }

                    // Either message stops the step before _qtyCompleted is changed, so the
                    // previous value stays until a valid entry is made.
                    if (!strMsg.IsNullOrEmpty())
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", strMsg, false, false, false);
                        CurrentField.Value = string.Empty;
                        DesktopClient.ActivateInputFor(CurrentField);
                        return;
                    }
                    _qtyCompleted = qty;
                }

                DesktopClient.PlaySuccess();
                await SetInputAfterQtyCompleted();

            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("StatusUpdateApplication - QuantityProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
            }
        }

        /// <summary>
        /// Caps the comment at 30 characters, asking whether to truncate longer text. It then saves
        /// the transaction. On success, focus returns to a cleared work-ticket field; on failure,
        /// it stays on the comment field.
        /// </summary>
        public override async Task CommentProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                DesktopClient.Announce(true);
                string strInput = DesktopClient.activeTextBox.Text.Trim();
                if (strInput.Length > 30)
                {
                    // Yes keeps the first 30 characters; for example, a 42-character comment is
                    // saved as its first 30. No clears the field and returns without saving.
                    var result = await DesktopClient.ShowMessageBoxAsync("Warning", "Maximum allowed length of Comment cannot exceed 30 characters.\nDo you want to save truncated Comment?", true, false, false);
                    if (result == DialogResult.Yes)
                    {
                        _commentField.Value = strInput.Substring(0, 30);
                    }
                    else
                    {
                        CurrentField.Value = string.Empty;
                        return;
                    }
                }
                else
                {
                    _commentField.Value = strInput;
                }
                // On success CurrentEmployee and the other stored values are kept, so the next
                // work ticket is recorded under the same employee.
                if (await SaveTransaction())
                {
                    DesktopClient.PlaySuccess();
                    CurrentField = _workTicketField;
                    CurrentField.Value = String.Empty;
                    AdjustVisibleFields(CurrentField);
                }
                DesktopClient.ActivateInputFor(CurrentField);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("StatusUpdateApplication - CommentProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
            }
        }

        /// <summary>
        /// After the user confirms, asks the server at PostUrl to process the collected records. A
        /// false BooleanValue shows the server's error. A positive Int32Value goes on to
        /// CheckTranStatus. A zero or negative value means there was nothing to submit.
        /// </summary>
        public override async Task PostAsync()
        {
            var _result = await DesktopClient.ShowMessageBoxAsync("Confirmation", "Do you want to submit the data you have collected to the server?", true, false, false);
            // Declining clears the current field and the input text, and leaves the stored records
            // untouched.
            if (_result == DialogResult.No)
            {
                DesktopClient.ActivateInputFor(CurrentField.Name, "");
                CurrentField.Value = String.Empty;
                DesktopClient.SetInputText(string.Empty);
                return;
            }

            ResponseSet res = await DesktopClient.GetJsonAsync<ResponseSet>(PostUrl, SharedStrings.PLEASE_WAIT_SENDING_RESULTS, true);

            if (res != null)
            {
                if (!res.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Server Error", string.Format("The server returned this message while trying to submit your collected data:\n{0}", res.ErrorDescription), false, false, false);
                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                }
                else if (res.Int32Value > 0)
                {
                    await CheckTranStatus(ExtensionMethod.TransactionCode.StatusUpdate, "Collected data was sent to be imported. Press OK to continue or Results to see order status.");
                }
                else
                {
                    await DesktopClient.ShowMessageBoxAsync("No Data", string.Format(@"You must specify {0} before submitting to the server.",
                                DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel), false, false, false);
                }
            }
            // Runs after every server outcome, including a null response. It resets the screen to
            // an empty work-ticket field by name.
            AdjustVisibleFields("WorkTicket");
            DesktopClient.ActivateInputFor("WorkTicket", "");
            CurrentField.Value = String.Empty;
            DesktopClient.SetInputText(string.Empty);
        }

        /// <summary>
        /// Clears the current input and opens the StatusChangeReview application, handing over the
        /// current employee and its string form. The null-conditional call passes null when no
        /// employee is set.
        /// </summary>
        public override async Task OpenReviewAsync()
        {
            const string LOGNAME = "StatusUpdateApplication - OpenReviewAsync";
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                CurrentField.Value = "";
                DesktopClient.activeTextBox.Text = "";

                var app = DesktopClient.RegisterReviewApp("StatusChangeReview");
                app.CurrentEmployee = this.CurrentEmployee;
                DesktopClient.RunApplication(app, false, CurrentEmployee?.ToString());
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog(LOGNAME, string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
            }
        }

        /// <summary>
        /// Builds the five entry fields, all hidden at first, each with an Enter and a keyboard
        /// action. Profile flags decide which lookups, submit button, context action and editable
        /// fields are present. The order of the Fields list sets where the flow starts.
        /// </summary>
        protected virtual void CreateInputFields()
        {
            CurrentEmployeeNumberField = new Field
            {
                Name = "EmployeeNum",
                ReadOnly = false,
                Visible = false,
                Label = "Employee",
                Actions = new List<FieldAction>() { 
                                           new FieldAction("Enter", Global.Resources.Tool_Enter, EmployeeNoProceed),
                                           DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupEmployeeNumber, EmployeeNoLookup),
				                           new FieldAction("Keys", Global.Resources.Tool_Keyboard, Show_Keyboard)
										   }
            };

            // This field carries the submit action, which is enabled by a profile flag, and the
            // context action that opens OpenReviewAsync.
            _workTicketField = new Field(ShowImage)
            {
                Name = "WorkTicket",
                Visible = false,
                Label = DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel,
                ReadOnly = false,
                Actions = new List<FieldAction>() {   
                                            new FieldAction("Enter", Global.Resources.Tool_Enter, WorkTicketProceed), 
                                            DesktopClient.CreateLookupAction(true, WorkTicketLookup),
                                            DesktopClient.CreateSubmitAction(Post, DeviceSettings.CurrentProfile.HasStatusUpdateEnableSendButton, SharedStrings.SEND_COLLECTED_DATA_FROM_MEMORY),
                                            new FieldAction("Keys", Global.Resources.Tool_Keyboard, Show_Keyboard)
											},
                                        ContextActions = new List<FieldAction>() {
                                            new FieldAction("Review", Evtetro.WMS.Desktop.Global.Resources.Review_btn, OpenReview) }
            };

            _statusField = new Field
            {
                Name = "Status",
                Visible = false,
                Label = "Status Code",
                ReadOnly = false,
                Actions = new List<FieldAction>() {   
                                            new FieldAction("Enter", Global.Resources.Tool_Enter, StatusProceed), 
                                            DesktopClient.CreateLookupAction(true, StatusLookup),
                                            new FieldAction("Keys", Global.Resources.Tool_Keyboard, Show_Keyboard)}
            };

            // Read-only unless the profile allows editing the quantity. It accepts only numeric
            // input and may be left empty.
            _qtyCompletedField = new Field
            {
                Name = "QtyCompleted",
                Visible = false,
                ReadOnly = !DeviceSettings.CurrentProfile.HasStatusUpdateAllowEditQtyCompleted,
                Label = "Qty Completed",
                AllowsEmpty = true,
                NumericOnly = true,
                Actions = new List<FieldAction>() { 
                                            new FieldAction("Enter", Global.Resources.Tool_Enter, QuantityCompletedProceed),
                                            new FieldAction("Keys", Global.Resources.Tool_Keyboard, Show_Keyboard)}
            };

            // Read-only unless the profile allows editing comments. When it is read-only,
            // SetInputAfterQtyCompleted saves without stopping here.
            _commentField = new Field
            {
                Name = "Comment",
                Visible = false,
                Label = "Comment",
                ReadOnly = !DeviceSettings.CurrentProfile.HasStatusUpdateAllowEditComment,
                MaxLength = 300,
                AllowsEmpty = true,
                Actions = new List<FieldAction>() {
                                            new FieldAction("Enter", Global.Resources.Tool_Enter, CommentProceed),
                                            new FieldAction("Keys", Global.Resources.Tool_Keyboard, Show_Keyboard) }
            };

            Fields = new List<Field>() { CurrentEmployeeNumberField, _workTicketField, _statusField, _qtyCompletedField, _commentField };

            if (!DeviceSettings.CurrentProfile.HasStatusUpdateAllowReview)
            {
                // When the profile flag is off, the context action added to the work-ticket field
                // is stripped from every field.
                Fields.ForEach(f => f.ContextActions.RemoveAll(a => a.Name.Equals("Review")));
            }

            // Without the employee prompt the work-ticket field becomes Fields[0], so entry starts
            // there. CurrentEmployee is then never set by this screen, and SaveTransaction sends
            // null department and crew numbers.
            if (!DeviceSettings.CurrentProfile.HasStatusUpdatePromptEmployee)
            {
                Fields.Remove(GetField("EmployeeNum"));
            }

            // Only the first field is shown at start; later steps use ActivateInputFor and
            // AdjustVisibleFields to change what is visible.
            Fields[0].Visible = true;
            CurrentField = Fields[0];
        }

        /// <summary>
        /// Moves to a cleared comment field. If the profile forbids editing comments, it saves
        /// right away with an empty comment and, on success, returns to a cleared work-ticket
        /// field. Otherwise it waits for CommentProceedAsync.
        /// </summary>
        protected virtual async Task SetInputAfterQtyCompleted()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                //set value to next field
                CurrentField = _commentField;
                CurrentField.Value = string.Empty;
                if (!DeviceSettings.CurrentProfile.HasStatusUpdateAllowEditComment)
                {
                    if (await SaveTransaction())
                    {
                        DesktopClient.PlaySuccess();
                        CurrentField = _workTicketField;
                        CurrentField.Value = String.Empty;
                        AdjustVisibleFields(CurrentField);
                    }
                }

                DesktopClient.ActivateInputFor(CurrentField);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("StatusUpdateApplication - SetInputAfterQtyCompleted", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
            }
        }

        /// <summary>
        /// Validates the employee under the LaborTracking transaction code. On an exception it
        /// shows the error and returns the freshly constructed Lookup instead of throwing.
        /// </summary>
        protected virtual async Task<Lookup<Employee>> ValidateEmployeeNumberAsync(string employeeRecord)
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            Lookup<Employee> oResult = new Lookup<Employee>();
            try
            {
                var empNoInquiry = new EmployeeInquiryService();
                oResult = await empNoInquiry.ValidateEmployeeNumber(employeeRecord, ExtensionMethod.TransactionCode.LaborTracking);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("StatusUpdateApplication - ValidateEmployeeNumberAsync", string.Format("Error raised: {0}", ex.Message), "None");

                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
            }

            return oResult;
        }

        /// <summary>
        /// Builds one status-update record from the stored ticket, employee, status, quantity and
        /// comment and posts it. It returns false on a null response or an error text, and
        /// otherwise returns the server's BooleanValue.
        /// </summary>
        protected virtual async Task<bool> SaveTransaction()
        {
            ResponseSet res = new ResponseSet();
            // The record is posted only when ConnectItVersion is at least the threshold shown or
            // the header is not in live mode. Otherwise res stays the fresh ResponseSet, and the
            // checks below decide the result.
            if (DesktopClient.ConnectItVersion() >= 16.0602 || !DesktopClient.AppHeaderModel.IsLiveMode)
            {
                // The employee values use null-conditional access, so they are null when no
                // employee was entered. QtyCompleted may be decimal.MinValue when the quantity was
                // left blank.
                var o = new PopulateLaborEntryItem()
                {
                    MasUserID = DeviceSettings.CurrentUser.UserCode,
                    DeviceID = DeviceSettings.DeviceId,
                    CompanyCode = DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(),
                    SONumber = _workTicket.SalesOrderNo,
                    WTNumber = _workTicket.WTNumber,
                    WTStep = _workTicket.WTStep,
                    EmpDepartmentNo = CurrentEmployee?.DepartmentNumber,
                    EmpCrewNum = CurrentEmployee?.EmployeeNumber,
                    StatusCode = _statusField.Value.NullToEmptyString(),
                    QtyCompleted = _qtyCompleted,
                    Comment = _commentField.Value.NullToEmptyString(),
                    EnableAutoSend = DeviceSettings.CurrentProfile.HasStatusUpdateAutoSend
                };

                res = await DesktopClient.PostJsonResponseSetAsync(string.Format("Populate/PostPopulateStatusUpdateTransaction?companyCode={0}", DeviceSettings.CurrentCompanyCode), o, "Writing collected data..", true, 45, CompressionRequestMode.None);
            }

            // A null response clears the current field, unlocks the screen and reports failure, so
            // callers keep focus where it was.
            if (res == null)
            {
                await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while collecting data.", false, false, false);
                DesktopClient.UnlockScreen();
                CurrentField.Value = string.Empty;
                return false;
            }

            if (!res.ErrorDescription.IsNullOrEmpty())
            {
                await DesktopClient.ShowMessageBoxAsync("Error", res.ErrorDescription, false, false, false);
                CurrentField.Value = string.Empty;
                return false;
            }

            return res.BooleanValue;
        }

        #endregion
    }
}
