/*
 * Drives a five-step status update entry on the desktop client: employee number, work ticket,
 * status code, quantity completed and comment. CreateInputFields, called from Init, builds the
 * fields in that order and binds each Enter and lookup action. Each step handler validates the
 * active text box, keeps the result in a field or in shared state (CurrentEmployee, _workTicket,
 * _qtyCompleted) and moves CurrentField on. The quantity and comment steps end in SaveTransaction,
 * which posts one record built from that state and then returns to the work ticket field for the
 * same employee. PostAsync later asks the server to process the collected data.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Services;
using System.Diagnostics;
using Evtetro.Common;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// Entry state lives in instance fields across steps; SaveTransaction reads _workTicket,
    /// CurrentEmployee and _qtyCompleted, so the employee and work ticket steps must have succeeded
    /// before any save.
    /// </summary>
    public class StatusUpdateApplication : EvtetroApplication
    {
        /// <summary>
        /// Built from the accepted work ticket input in WorkTicketProceedAsync; supplies the sales
        /// order, ticket number and step that SaveTransaction posts.
        /// </summary>
        private WorkTicketLookup _workTicket;
        /// <summary>
        /// First record returned when the work ticket is validated.
        /// </summary>
        private WorkTicketInfo _workTicketInfo;
        /// <summary>
        /// Quantity sent by SaveTransaction; set from the profile default in StatusProceedAsync or
        /// parsed in QuantityCompletedProceedAsync, where blank input stores decimal.MinValue.
        /// </summary>
        private decimal _qtyCompleted;

        /// <summary>
        /// These references let the handlers jump to a specific step; they are created in
        /// CreateInputFields and also placed in Fields in entry order.
        /// </summary>
        private Field CurrentEmployeeNumberField;
        private Field _workTicketField;
        private Field _statusField;
        private Field _qtyCompletedField;
        private Field _commentField;

        #region Constructors
        public StatusUpdateApplication()
            : this("Status Update", "StatusUpdate", ApplicationMode.OneByOne)
        {
        }

        public StatusUpdateApplication(string title, string key, ApplicationMode mode)
            : base(title, key, mode)
        {
            // Starts with an empty application-level action list; the per-field actions are
            // attached later in CreateInputFields.
            this.Actions = new List<FieldAction>();
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Runs base initialization first, then builds the fields, which read the DeviceSettings
        /// profile flags. PostUrl embeds the StatusUpdate transaction code as an integer and the
        /// current company's ERP code, empty if null; PostAsync requests it.
        /// </summary>
        public override async System.Threading.Tasks.Task Init(string firstField = null, string firstFieldValue = null)
        {
            await base.Init(firstField, firstFieldValue);

            CreateInputFields();

            //no need to change PostUrl after Profile change as of v16.0602
            this.PostUrl = string.Format(@"Populate/ProceedManufacturingTransactions?tranCode={0}"
                        + @"&companyCode={1}"
                                , (int)ExtensionMethod.TransactionCode.StatusUpdate
                                , DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString());

            // Lets read-only fields receive focus; Qty Completed and Comment are created read-only
            // when the profile disallows editing them.
            this.OnEvtetroApplicationClosing += EvtetroApplicationClosing;
            DesktopClient.AllowReadonlyFieldFocus = true;
        }

        /// <summary>
        /// Validates the typed work ticket against the StatusUpdate transaction. A null result, an
        /// error description or an empty record list each show a message, unlock the screen, clear
        /// bIsValidating and stop. On success the first record is kept, the field shows the
        /// WorkTicketLookup text, and focus moves to Status.
        /// </summary>
        public override async System.Threading.Tasks.Task WorkTicketProceedAsync()
        {
            // Exceptions are logged inside the catch and the message box is shown after the try
            // block, so any exception ends in one dialog titled with the application title.
            bool
                bPopMsg = false;
            string
                strMsg = string.Empty;

            try
            {
                DesktopClient.Announce(true);
                string
                    strInputValue = DesktopClient.activeTextBox.Text.Trim();

                var oResult = await ValidateWorkTicketAsync(strInputValue, ExtensionMethod.TransactionCode.StatusUpdate, "");

                // Error 
                if (oResult == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating item.");
                    DesktopClient.UnlockScreen();
                    DesktopClient.ActivateInputFor(CurrentField);
                    bIsValidating = false;
                    return;
                }
                if (!oResult.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResult.ErrorDescription);
                    DesktopClient.UnlockScreen();
                    DesktopClient.ActivateInputFor(CurrentField);
                    bIsValidating = false;
                    return;

                }
                if (oResult.RecordList.Count == 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + " not found.");
                    DesktopClient.UnlockScreen();
                    bIsValidating = false;
                    return;
                }

                this._workTicketInfo = oResult.RecordList.First();
                DesktopClient.PlaySuccess();

                // The lookup object is built from the raw input string, not from the validated
                // record; SaveTransaction later reads its order, ticket and step from it.
                this._workTicket = new WorkTicketLookup(strInputValue, true, DeviceSettings.CurrentCompany.ApplicationModule);
                this.CurrentField.Value = _workTicket.ToString();
                this.CurrentField = _statusField;
                // The profile's default status, trimmed and empty if null, is only prefilled; it
                // still goes through StatusProceedAsync when the user presses Enter.
                this.CurrentField.Value = DeviceSettings.CurrentProfile.DefaultStatus.NullToEmptyString().Trim();
                DesktopClient.ActivateInputFor(CurrentField);

            }
            catch (Exception exc)
            {
                LogWriterClass.WriteLog("StatusUpdateApplication - WorkTicketProceedAsync"
                    , string.Format("Error raised: {0}", exc.Message)
                    , "None");
                bPopMsg = true;
                strMsg = exc.Message;
            }

            // Msg box here
            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Loads the ticket list filtered by the text box's FilterText while the screen is locked,
        /// logs the load time, then opens the bound lookup. A picked item's WorkTicket is written
        /// into the text box and passed through WorkTicketProceedAsync, so picks are validated
        /// exactly like typed input; a null pick does nothing.
        /// </summary>
        public override async System.Threading.Tasks.Task WorkTicketLookupAsync()
        {
            bool
                bPopMsg = false;
            string
                strMsg = string.Empty;

            try
            {
                Stopwatch
                    sw = new Stopwatch();

                sw.Start();
                DesktopClient.LockScreen("Loading... Please wait", true);
                string strFilter = DesktopClient.activeTextBox.FilterText.Trim();

                var _service = new WorkTicketBindingService(strFilter);
                await _service.LoadQueuedPages();
                DesktopClient.UnlockScreen();
                sw.Stop();
                LogWriterClass.WriteLog("LaborEntry.WorkTicketLookup", string.Format("Time to load items: {0}ms", sw.ElapsedMilliseconds), "None");

                var item = await DesktopClient.ShowBoundWorkTicketLookupAsync(DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel.NullToEmptyString(), _service);
                if (item != null)
                {
                    DesktopClient.SetInputText(item.WorkTicket);
                    await WorkTicketProceedAsync();
                }
            }
            catch (Exception exc)
            {
                LogWriterClass.WriteLog("LaborEntry.WorkTicketLookup"
                    , string.Format("Error raised: {0}", exc.Message)
                    , "None");
                bPopMsg = true;
                strMsg = exc.Message;
            }

            // Msg box here
            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Validates the typed employee number through ValidateEmployeeNumberAsync; an error
        /// description or no records shows a message and stops. On success CurrentEmployee becomes
        /// the first record and focus moves to the work ticket field.
        /// </summary>
        public override async System.Threading.Tasks.Task EmployeeNoProceedAsync()
        {
            bool
                bPopMsg = false;
            string
                strMsg = string.Empty;

            try
            {
                DesktopClient.Announce(true);
                string
                    strInputValue = DesktopClient.activeTextBox.Text.Trim();

                var oResult = await ValidateEmployeeNumberAsync(strInputValue);

                if (!string.IsNullOrEmpty(oResult.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResult.ErrorDescription);
                    DesktopClient.UnlockScreen();
                    DesktopClient.ActivateInputFor(CurrentField);
                    bIsValidating = false;
                    return;
                }

                if (oResult.RecordList.Count == 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Employee not found.");
                    DesktopClient.UnlockScreen();
                    bIsValidating = false;
                    return;
                }

                DesktopClient.PlaySuccess();
                this.CurrentEmployee = oResult.RecordList.First();
                this.CurrentEmployee = oResult.RecordList.First();

                // The field shows "Last, First" instead of the number; the number itself stays in
                // CurrentEmployee, where SaveTransaction reads it.
                this.CurrentField.Value = this.CurrentEmployee.EmployeeLastName + ", " + this.CurrentEmployee.EmployeeFirstName;
                this.CurrentField = _workTicketField;
                DesktopClient.ActivateInputFor(_workTicketField);
            }
            catch (Exception exc)
            {
                LogWriterClass.WriteLog("StatusUpdateApplication - EmployeeNumberProceedAsync"
                    , string.Format("Error raised: {0}", exc.Message)
                    , "None");
                bPopMsg = true;
                strMsg = exc.Message;
            }

            // Msg box here
            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Same pattern as the work ticket lookup, but the records are projected to anonymous items
        /// pairing a "Last, First" Description with HIDEME_EmployeeNo taken from the employee's
        /// ToString(); the picked item's HIDEME_EmployeeNo is fed to EmployeeNoProceedAsync.
        /// </summary>
        public override async System.Threading.Tasks.Task EmployeeNoLookupAsync()
        {
            bool
                bPopMsg = false;
            string
                strMsg = string.Empty;

            try
            {
                Stopwatch
                    sw = new Stopwatch();

                sw.Start();
                DesktopClient.LockScreen("Loading... Please wait", true);
                string strFilter = DesktopClient.activeTextBox.FilterText.Trim();

                var employeeService = new EmployeeBindingService(strFilter);
                var employeeLookup = await employeeService.GetEmployeeLookup();

                DesktopClient.UnlockScreen();
                sw.Stop();
                LogWriterClass.WriteLog("StatusUpdateApplication.EmployeeNumberLookupAsync", string.Format("Time to load items: {0}ms", sw.ElapsedMilliseconds), "None");

                var item = await DesktopClient.ShowLookupAsync("Employees", null,
                    (from i in employeeLookup.RecordList
                     select new { Description = i.EmployeeLastName + ", " + i.EmployeeFirstName, HIDEME_EmployeeNo = i.ToString() }));

                if (item != null)
                {
                    DesktopClient.SetInputText(item.HIDEME_EmployeeNo);
                    await EmployeeNoProceedAsync();
                }
            }
            catch (Exception exc)
            {
                LogWriterClass.WriteLog("StatusUpdateApplication.EmployeeNumberLookupAsync"
                    , string.Format("Error raised: {0}", exc.Message)
                    , "None");
                bPopMsg = true;
                strMsg = exc.Message;
            }

            // Msg box here
            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Validates the status code with a StatusCodeBindingService created with a null filter. A
        /// non-empty ErrorDescription or a false BooleanValue clears the field and stops. On
        /// success the code is kept in the field and focus moves to Qty Completed.
        /// </summary>
        public override async System.Threading.Tasks.Task StatusProceedAsync()
        {
            bool
                bPopMsg = false;
            string
                strMsg = string.Empty;

            try
            {
                DesktopClient.Announce(true);
                string
                    strInputValue = DesktopClient.activeTextBox.Text.Trim();

                var service = new StatusCodeBindingService(null);
                var response = await service.ValidateStatusCode(strInputValue);

                if (!response.ErrorDescription.Equals(string.Empty))
                {
                    await DesktopClient.ShowMessageBoxAsync(this.Title, response.ErrorDescription);
                    this.CurrentField.Value = string.Empty;
                    return;
                }
                if (!response.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Invalid status code.");
                    this.CurrentField.Value = string.Empty;
                    return;
                }

                DesktopClient.PlaySuccess();

                this.CurrentField.Value = strInputValue;
                this.CurrentField = _qtyCompletedField;
                DesktopClient.ActivateInputFor(CurrentField);
                // The default is written to both the field and _qtyCompleted so a read-only
                // quantity still reaches SaveTransaction; a default of 0 or less writes neither.
                if (DeviceSettings.CurrentProfile.DefaultQtyComplete > 0m)
                {
                    this.CurrentField.ValueAsDecimal = this._qtyCompleted = DeviceSettings.CurrentProfile.DefaultQtyComplete;
                }
                // When editing is allowed the user confirms or changes the quantity and
                // QuantityCompletedProceedAsync continues; otherwise the quantity step is skipped
                // and SetInputAfterQtyCompleted runs at once.
                if (DeviceSettings.CurrentProfile.HasStatusUpdateAllowEditQtyCompleted)
                {
                    DesktopClient.ActivateInputFor(CurrentField);
                }
                else
                {
                    await this.SetInputAfterQtyCompleted();
                }
            }
            catch (Exception exc)
            {
                LogWriterClass.WriteLog("StatusUpdateApplication - StatusProceedAsync"
                    , string.Format("Error raised: {0}", exc.Message)
                    , "None");
                bPopMsg = true;
                strMsg = exc.Message;
            }

            // Msg box here
            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Loads status codes for the filter text, shows them, and sends the picked StatusCode
        /// through StatusProceedAsync so it is validated again like typed input.
        /// </summary>
        public override async System.Threading.Tasks.Task StatusLookupAsync()
        {
            bool
                bPopMsg = false;
            string
                strMsg = string.Empty;

            try
            {
                Stopwatch
                    sw = new Stopwatch();

                sw.Start();
                DesktopClient.LockScreen("Loading... Please wait", true);
                string strFilter = DesktopClient.activeTextBox.FilterText.Trim();
                var lookupService = new StatusCodeBindingService(strFilter);
                var lookupModel = await lookupService.GetStatusCodeLookupItems();
                DesktopClient.UnlockScreen();
                sw.Stop();
                LogWriterClass.WriteLog("StatusUpdateApplication.StatusLookupAsync", string.Format("Time to load items: {0}ms", sw.ElapsedMilliseconds), "None");

                var item = await DesktopClient.ShowLookupAsync("Status code", null, lookupModel.RecordList);
                if (item != null)
                {
                    DesktopClient.SetInputText(item.StatusCode);
                    await StatusProceedAsync();
                }
            }
            catch (Exception exc)
            {
                LogWriterClass.WriteLog("StatusUpdateApplication.StatusLookupAsync"
                    , string.Format("Error raised: {0}", exc.Message)
                    , "None");
                bPopMsg = true;
                strMsg = exc.Message;
            }

            // Msg box here
            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Parses the quantity into _qtyCompleted and hands off to SetInputAfterQtyCompleted;
        /// invalid text shows an error, clears the field and keeps focus on it.
        /// </summary>
        public override async System.Threading.Tasks.Task QuantityCompletedProceedAsync()
        {
            DesktopClient.Announce(true);
            bool
                bPopMsg = false;
            string
                strMsg = string.Empty;

            try
            {
                string
                    strInputValue = string.Empty;

                strInputValue = DesktopClient.activeTextBox.Text.Trim();

                // Blank input is accepted (the field has AllowsEmpty) and stored as
                // decimal.MinValue; its string form is put back in strInputValue, so the TryParse
                // below round-trips it to the same value and passes while the field itself stays
                // blank.
                if (strInputValue.IsNullOrEmpty())
                {
                    this._qtyCompleted = decimal.MinValue;
                    this.CurrentField.Value = string.Empty;
                    strInputValue = this._qtyCompleted.ToString();
                }
                else
                {
                    this.CurrentField.Value = strInputValue;
                }

                // TryParse writes straight into _qtyCompleted and leaves 0 there on failure, e.g.
                // input "12x" shows the error dialog and _qtyCompleted stays 0 until a valid value
                // is entered.
                if (!decimal.TryParse(strInputValue, out this._qtyCompleted))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", string.Format("{0} is not a valid quantity.", strInputValue));
                    this.CurrentField.Value = string.Empty;
                    DesktopClient.ActivateInputFor(CurrentField);
                    return;
                }

                DesktopClient.PlaySuccess();
                await SetInputAfterQtyCompleted();
            }
            catch (Exception exc)
            {
                LogWriterClass.WriteLog("StatusUpdateApplication - QuantityProceedAsync"
                    , string.Format("Error raised: {0}", exc.Message)
                    , "None");
                bPopMsg = true;
                strMsg = exc.Message;
            }

            // Msg box here
            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Stores the comment and saves the whole transaction. Input over 30 characters asks
        /// whether to keep only the first 30, e.g. a 45-character comment is cut to 30 on Yes; No
        /// clears the field and returns without saving. After a successful save focus returns to an
        /// empty work ticket field with CurrentEmployee kept; if the save fails focus stays on the
        /// comment field.
        /// </summary>
        public override async System.Threading.Tasks.Task CommentProceedAsync()
        {
            bool
                bPopMsg = false;
            string
                strMsg = string.Empty;

            try
            {
                DesktopClient.Announce(true);
                string
                    strInput = DesktopClient.activeTextBox.Text.Trim();

                if (strInput.Length > 30)
                {
                    DialogResult
                        dialogResult = await DesktopClient.ShowMessageBoxAsync("Warning", "Maximum allowed length of Comment cannot exceed 30 characters.\nDo you want to save truncated Comment?", true);
                    if (dialogResult == DialogResult.Yes)
                    {
                        // Writes to _commentField directly because SaveTransaction reads the
                        // comment from there.
                        this._commentField.Value = strInput.Substring(0, 30);
                    }
                    else
                    {
                        this.CurrentField.Value = string.Empty;
                        return;
                    }
                }
                else
                {
                    this._commentField.Value = strInput;
                }

                if (await SaveTransaction())
                {
                    DesktopClient.PlaySuccess();

                    this.CurrentField = _workTicketField;
                    this.CurrentField.Value = string.Empty;
                    // Visible fields are recomputed for the work ticket step before the next
                    // entry.
                    this.AdjustVisibleFields(this.CurrentField);
                }
                DesktopClient.ActivateInputFor(CurrentField);
            }
            catch (Exception exc)
            {
                LogWriterClass.WriteLog("StatusUpdateApplication - CommentProceedAsync"
                    , string.Format("Error raised: {0}", exc.Message)
                    , "None");
                bPopMsg = true;
                strMsg = exc.Message;
            }

            // Msg box here
            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Asks for confirmation, then requests PostUrl. No clears the current input and returns. A
        /// false BooleanValue shows the server's error, a positive Int32Value opens
        /// CheckTranStatus, and zero or less shows the No Data message; a null response shows
        /// nothing.
        /// </summary>
        public override async System.Threading.Tasks.Task PostAsync()
        {
            if (await DesktopClient.ShowMessageBoxAsync("Confirmation", "Do you want to submit the data you have collected to the server?", true) == DialogResult.No)
            {
                DesktopClient.ActivateInputFor(CurrentField.Name, "");
                this.CurrentField.Value = string.Empty;
                DesktopClient.SetInputText(string.Empty);
                return;
            }

            var response = await DesktopClient.GetJsonAsync<ResponseSet>(this.PostUrl, "", true, 50, CompressionRequestMode.Both);
            if (response != null)
            {
                if (!response.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Server Error", string.Format("The server returned this message while trying to submit your collected data:\n{0}", response.ErrorDescription));
                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                }
                else if (response.Int32Value > 0)
                {
                    await this.CheckTranStatus(ExtensionMethod.TransactionCode.StatusUpdate, string.Format("Collected data was sent to be imported. Press OK to continue or Results to see order status."));
                }
                else
                {
                    await DesktopClient.ShowMessageBoxAsync("No Data", "You must specify " + DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + " before submitting to the server.");
                }
            }
            // Whatever the server answered, entry returns to an empty WorkTicket field;
            // CurrentEmployee is not cleared.
            AdjustVisibleFields("WorkTicket");
            DesktopClient.ActivateInputFor("WorkTicket", "");
            this.CurrentField.Value = string.Empty;
            DesktopClient.SetInputText(string.Empty);
        }

        /// <summary>
        /// Clears the current input, registers the "StatusUpdateReview" application, hands it
        /// CurrentEmployee and runs it with the employee's ToString() as the third argument. It
        /// dereferences CurrentEmployee, so it relies on the employee step having completed.
        /// </summary>
        public override async System.Threading.Tasks.Task OpenReviewAsync()
        {
            bool
                bPopMsg = false;
            string
                strMsg = string.Empty;

            try
            {
                this.CurrentField.Value = "";
                DesktopClient.activeTextBox.Text = "";

                var reviewApp = DesktopClient.RegisterReviewApp("StatusUpdateReview");
                reviewApp.CurrentEmployee = this.CurrentEmployee;
                DesktopClient.RunApplication(reviewApp, false, CurrentEmployee.ToString());
            }
            catch (Exception exc)
            {
                LogWriterClass.WriteLog("StatusUpdateApplication - OpenReviewAsync"
                    , string.Format("Error raised: {0}", exc.Message)
                    , "None");
                bPopMsg = true;
                strMsg = exc.Message;
            }

            // Msg box here
            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Builds the five fields in entry order, all hidden, and binds each Enter action to the
        /// matching step handler. The employee lookup action takes the MFProfile
        /// AllowLookupEmployeeNumber flag, while the ticket and status lookups pass true; the Send
        /// action on the work ticket field follows the profile's send-button flag.
        /// </summary>
        protected virtual void CreateInputFields()
        {
            #region Create Fields

            CurrentEmployeeNumberField = new Field
            {
                Name = "EmployeeNum",
                ReadOnly = false,
                Visible = false,
                Label = "Employee",
                Actions = new List<FieldAction> {
                    new FieldAction("Enter", Properties.Resources.Tool_Enter, EmployeeNoProceed),
                    DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupEmployeeNumber, EmployeeNoLookup),
                    new FieldAction("Keys", Properties.Resources.Tool_Keyboard, Show_Keyboard)
                }
            };

            _workTicketField = new Field(ShowImage)
            {
                Name = "WorkTicket",
                Visible = false,
                Label = DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel,
                ReadOnly = false,
                Actions = new List<FieldAction> {
                    new FieldAction("Enter", Properties.Resources.Tool_Enter, WorkTicketProceed),
                    DesktopClient.CreateLookupAction(true, WorkTicketLookup),
                    DesktopClient.CreateSubmitAction(Post, DeviceSettings.CurrentProfile.HasStatusUpdateEnableSendButton, "Send"),
                    new FieldAction("Keys", Properties.Resources.Tool_Keyboard, Show_Keyboard)
                },
                ContextActions = new List<FieldAction> {
                    new FieldAction("Review", Properties.Resources.Review_btn, OpenReview)
                }
            };

            _statusField = new Field
            {
                Name = "Status",
                Visible = false,
                Label = "Status Code",
                ReadOnly = false,
                Actions = new List<FieldAction> {
                    new FieldAction("Enter", Properties.Resources.Tool_Enter, StatusProceed),
                    DesktopClient.CreateLookupAction(true, StatusLookup),
                    new FieldAction("Keys", Properties.Resources.Tool_Keyboard, Show_Keyboard)
                }
            };

            // Read-only unless the profile allows editing; AllowsEmpty lets a blank quantity
            // through, which QuantityCompletedProceedAsync maps to decimal.MinValue.
            _qtyCompletedField = new Field
            {
                Name = "QtyCompleted",
                Visible = false,
                ReadOnly = !DeviceSettings.CurrentProfile.HasStatusUpdateAllowEditQtyCompleted,
                Label = "Qty Completed",
                AllowsEmpty = true,
                NumericOnly = true,
                Actions = new List<FieldAction> {
                    new FieldAction("Enter", Properties.Resources.Tool_Enter, QuantityCompletedProceed),
                    new FieldAction("Keys", Properties.Resources.Tool_Keyboard, Show_Keyboard)
                }
            };

            // The field accepts up to 300 characters, but CommentProceedAsync saves at most 30.
            _commentField = new Field
            {
                Name = "Comment",
                Visible = false,
                Label = "Comment",
                ReadOnly = !DeviceSettings.CurrentProfile.HasStatusUpdateAllowEditComment,
                MaxLength = 300,
                AllowsEmpty = true,
                Actions = new List<FieldAction> {
                    new FieldAction("Enter", Properties.Resources.Tool_Enter, CommentProceed),
                    new FieldAction("Keys", Properties.Resources.Tool_Keyboard, Show_Keyboard)
                }
            };
            #endregion

            this.Fields = new List<Field>() { CurrentEmployeeNumberField, _workTicketField, _statusField, 
                                                _qtyCompletedField, _commentField };
            // Removes the Review context action from every field when the profile disallows
            // review; only the work ticket field defines it.
            if (!DeviceSettings.CurrentProfile.HasStatusUpdateAllowReview)
            {
                this.Fields.ForEach(f => f.ContextActions.RemoveAll(a => a.Name.Equals("Review")));
            }

            // Fields[0] is the employee field by the list order above, so entry starts there;
            // reordering the list changes the starting step.
            this.Fields[0].Visible = true;
            this.CurrentField = this.Fields[0];
        }

        /// <summary>
        /// Moves to an emptied comment field. If the profile disallows editing comments, the
        /// transaction is saved right away with an empty comment and, on success, entry returns to
        /// a blank work ticket field; otherwise the user types the comment and CommentProceedAsync
        /// saves.
        /// </summary>
        protected virtual async System.Threading.Tasks.Task SetInputAfterQtyCompleted()
        {
            bool
                bPopMsg = false;
            string
                strMsg = string.Empty;

            try
            {
                this.CurrentField = _commentField;
                this.CurrentField.Value = string.Empty;
                if (!DeviceSettings.CurrentProfile.HasStatusUpdateAllowEditComment)
                {
                    if (await SaveTransaction())
                    {
                        DesktopClient.PlaySuccess();

                        this.CurrentField = _workTicketField;
                        this.CurrentField.Value = string.Empty;
                        this.AdjustVisibleFields(this.CurrentField);
                    }
                }
                // Focus goes to whichever field is current: the comment field when editing is
                // allowed or the save failed, else the work ticket field.
                DesktopClient.ActivateInputFor(CurrentField);
            }
            catch (Exception exc)
            {
                LogWriterClass.WriteLog("StatusUpdateApplication - SetInputAfterQtyCompleted"
                    , string.Format("Error raised: {0}", exc.Message)
                    , "None");
                bPopMsg = true;
                strMsg = exc.Message;
            }

            // Msg box here
            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Checks the number with EmployeeInquiryService under the LaborTracking transaction code.
        /// An exception is logged and shown here, and the caller then receives the empty Lookup
        /// created at the start instead of null.
        /// </summary>
        protected virtual async System.Threading.Tasks.Task<Lookup<Employee>> ValidateEmployeeNumberAsync(string employeeRecord)
        {
            bool
                bPopMsg = false;
            string
                strMsg = string.Empty;
            Lookup<Employee> oResult = new Lookup<Employee>();

            try
            {
                var employeeInquiryService = new EmployeeInquiryService();

                oResult = await employeeInquiryService.ValidateEmployeeNumber(employeeRecord, ExtensionMethod.TransactionCode.LaborTracking);

            }
            catch (Exception exc)
            {
                LogWriterClass.WriteLog("StatusUpdateApplication - ValidateEmployeeNumberAsync"
                    , string.Format("Error raised: {0}", exc.Message)
                    , "None");
                bPopMsg = true;
                strMsg = exc.Message;
            }

            // Msg box here
            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg);
            }

            return oResult;
        }

        /// <summary>
        /// Posts one status update record built from the shared state and returns whether the
        /// server accepted it. A null response or an error description shows a message, clears the
        /// current field and returns false; otherwise the response's BooleanValue decides. Callers
        /// only move to the next ticket when this returns true.
        /// </summary>
        protected virtual async System.Threading.Tasks.Task<bool> SaveTransaction()
        {
            // A fresh ResponseSet is the result when the version check below is false, so nothing
            // is posted and the checks after it run against this default object.
            ResponseSet response = new ResponseSet();

            // Older server versions do not accept the status update fields (StatusCode, QtyCompleted, Comment)
            if (DesktopClient.ConnectItVersion() >= 16.0602 || (!DesktopClient.AppHeaderModel.IsLiveMode))
            {
                // Every value comes from earlier steps: ticket data from _workTicket, department
                // and number from CurrentEmployee, the status and comment field texts (empty if
                // null) and _qtyCompleted, which is decimal.MinValue for a blank quantity. The
                // employee number is sent as EmpCrewNum, and EnableAutoSend follows the profile's
                // HasStatusUpdateAutoSend flag.
                var item = new PopulateLaborEntryItem
                {
                    MasUserID = DeviceSettings.CurrentUser.UserCode,
                    DeviceID = DeviceSettings.DeviceId,
                    CompanyCode = DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(),
                    SONumber = _workTicket.SalesOrderNo,
                    WTNumber = _workTicket.WTNumber,
                    WTStep = _workTicket.WTStep,
                    EmpDepartmentNo = this.CurrentEmployee.DepartmentNumber,
                    EmpCrewNum = this.CurrentEmployee.EmployeeNumber,
                    StatusCode = this._statusField.Value.NullToEmptyString(),
                    QtyCompleted = this._qtyCompleted,
                    Comment = this._commentField.Value.NullToEmptyString(),
                    EnableAutoSend = DeviceSettings.CurrentProfile.HasStatusUpdateAutoSend
                };
                // The URL's company code comes from CurrentCompanyCode, while the posted item
                // carries CurrentCompany.ERPCode.
                response = await DesktopClient.PostJsonResponseSetAsync(string.Format(@"Populate/PostPopulateStatusUpdateTransaction?companyCode={0}",
                DeviceSettings.CurrentCompanyCode), item, "Writing collected data..");
            }

            // Error 
            if (response == null)
            {
                await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while collecting data.");
                DesktopClient.UnlockScreen();
                this.CurrentField.Value = string.Empty;
                return false;
            }
            if (!response.ErrorDescription.IsNullOrEmpty())
            {
                await DesktopClient.ShowMessageBoxAsync("Error", response.ErrorDescription);
                this.CurrentField.Value = string.Empty;
                return false;
            }

            return response.BooleanValue;
        }
        #endregion
    }
}
