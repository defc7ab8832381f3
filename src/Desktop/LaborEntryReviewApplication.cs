/*
 * Lets an employee review their recorded labor work tickets, correct some of their values, or
 * delete a ticket. Init calls GetWorkTicketsForReview, which loads the list from the server
 * through GetWorkTicketForReviewAsync, rebuilds the input fields and opens the work ticket lookup.
 * A picked or typed ticket becomes _CurrentWorkTicket, and WorkTicketProceedAsync copies its
 * values into the fields and computes the hours worked. Each editable field's proceed method
 * validates the input, writes it into _CurrentWorkTicket and posts the whole ticket through
 * UpdateWorkTicketInfoAsync. A successful delete reloads the list and starts the cycle again, and
 * the closing handler removes the event subscriptions that Init added.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Evtetro.Common;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Services;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// Review screen built on EvtetroApplication's field flow. It starts in OneByOne mode, switches
    /// to All once a ticket is shown, and goes back to OneByOne when the user returns to the
    /// WorkTicket field.
    /// </summary>
    public class LaborEntryReviewApplication : EvtetroApplication
    {
        /// <summary>
        /// Used only by DeleteRecordAsync to remove the current ticket on the server.
        /// </summary>
        private readonly DeleteService _deleteService = new DeleteService();
        /// <summary>
        /// Duration set by ComputeTotalHours, and only when the current ticket has a track-out;
        /// otherwise it keeps its earlier value.
        /// </summary>
        protected TimeSpan _totalHoursWorked;
        /// <summary>
        /// Tickets loaded from the server. A new list is created on every reload, and every entry
        /// gets a fresh GUID in ID so that lookup selections can be mapped back to a record.
        /// </summary>
        protected List<DelWorkTicketLookup> _WorkTicketList;
        /// <summary>
        /// Ticket currently on screen. It is null after each reload until one is picked, and the
        /// proceed methods change it in place before posting it.
        /// </summary>
        protected DelWorkTicketLookup _CurrentWorkTicket;
        /// <summary>
        /// Set to true by WorkTicketLookupAsync so that WorkTicketProceedAsync uses the ticket
        /// already picked instead of matching the typed text; WorkTicketProceedAsync sets it back
        /// to false.
        /// </summary>
        protected bool _IsWTValidated = false;

        #region Constructors

        /// <summary>
        /// Default review screen, which shows one field at a time and has no scan-each option.
        /// </summary>
        public LaborEntryReviewApplication() : base("Labor Entry Review", "LaborEntryReview", ApplicationMode.OneByOne)
        {
            ShowsScanEach = false;
            Actions = new List<FieldAction>();
        }

        /// <summary>
        /// Lets a derived screen supply its own title, key and starting mode while keeping the same
        /// setup.
        /// </summary>
        public LaborEntryReviewApplication(string title, string key, ApplicationMode mode) : base(title, key, mode)
        {
            ShowsScanEach = false;
            Actions = new List<FieldAction>();
        }

        #endregion Constructors

        /// <summary>
        /// Both parameters are ignored. GetWorkTicketsForReview awaits the first lookup, and any
        /// proceed step it triggers, before the event handlers below are attached. It may also
        /// close the application when there is nothing to review.
        /// </summary>
        public override async Task Init(string firstField = null, string firstFieldValue = null)
        {
            Fields.Clear();
            await GetWorkTicketsForReview();
            OnInputFieldChanged += LaborEntryReview_OnInputFieldChanged;
            OnEvtetroApplicationClosing += EvtetroApplicationClosing;
            // Lets focus land on read-only fields such as TotalHours, which holds the delete
            // action. EvtetroApplicationClosing sets this back to false.
            DesktopClient.AllowReadonlyFieldFocus = true;
        }

        /// <summary>
        /// Printing does nothing on this screen.
        /// </summary>
        public override void DoPrint()
        {
        }

        #region "Field Entry validation"

        #region "Field: WorkTicket"

        /// <summary>
        /// Reached in two ways: from typed text, where _IsWTValidated is false and the text is
        /// matched against _WorkTicketList, or from the lookup, which has already set
        /// _CurrentWorkTicket and the flag.
        /// </summary>
        public override async Task WorkTicketProceedAsync()
        {
            bool bPopMsg = false; string strMsg = string.Empty;
            try
            {
                DesktopClient.Announce(true);
                if (!_IsWTValidated)
                {
                    // The text is trimmed and uppercased so the match below can compare against
                    // uppercased list values.
                    string strWTNumber = DesktopClient.activeTextBox.Text.Trim().ToUpper();
                    // The entered key is taken apart by WorkTicketLookup. Its WTNumber, WTStep and
                    // SalesOrderNo must all equal the uppercased values of a list entry for that
                    // entry to match.
                    WorkTicketLookup enteredWT = new WorkTicketLookup(strWTNumber, true, DeviceSettings.CurrentCompany.ApplicationModule);
                    List<DelWorkTicketLookup> workTickets = _WorkTicketList.Where(wt => wt.WTNumber.ToUpper() == enteredWT.WTNumber &&  
                                                                                         wt.WTStep.ToUpper() == enteredWT.WTStep &&
                                                                                         wt.SalesOrderNo.ToUpper() == enteredWT.SalesOrderNo).ToList();

                    // No match: the user is told and the field is cleared for another try. Nothing
                    // else on the screen changes.
                    if (workTickets.Count == 0)
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", $"{DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel} {DesktopClient.activeTextBox.Text} not found for review.\n  Enter another {DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel} or use the lookup function.");
                        DesktopClient.ActivateInputFor("WorkTicket", "");
                        return;
                    }
                    else if (workTickets.Count == 1)
                    {
                        // One match is taken directly, with no lookup shown.
                        _CurrentWorkTicket = workTickets[0];
                    }
                    else
                    {
                        // Several tickets share the same key, so the user must choose. The lookup
                        // calls this method again with the flag set, and the return prevents the
                        // fields from being filled twice.
                        await WorkTicketLookupAsync();
                        return;
                    }
                }
                DesktopClient.PlaySuccess();
                // Cleared so the next typed entry goes through the matching branch again.
                _IsWTValidated = false;
                // From here on, each field is filled from the chosen ticket, with null values
                // shown as empty text.
                CurrentField.Value = _CurrentWorkTicket.ToString();
                GetField("ActivityCode").Value = _CurrentWorkTicket.ActivityCode.NullToEmptyString();
                GetField("ActivityCode").Visible = true;
                GetField("DepartmentNo").Value = _CurrentWorkTicket.DepartmentNumber.NullToEmptyString();
                GetField("DepartmentNo").Visible = true;
                GetField("Status").Value = _CurrentWorkTicket.StatusCode.NullToEmptyString();
                GetField("Status").Visible = true;
                // Status can be edited only if the ticket has a track-out and the profile allows
                // status edits. For example, with no track-out the field stays read-only even when
                // the profile allows it.
                GetField("Status").ReadOnly = (!_CurrentWorkTicket.HasTrackOut || !DeviceSettings.CurrentProfile.HasLaborEntryAllowEditStatusCode);
                GetField("Comment").Value = _CurrentWorkTicket.Comment.NullToEmptyString();
                // Comment is shown only when the profile allows comment editing, yet it is always
                // read-only here; its full text is shown through the DisplayComment context
                // action.
                GetField("Comment").Visible = DeviceSettings.CurrentProfile.HasLaborEntryAllowEditComment;
                GetField("Comment").ReadOnly = true;
                GetField("StartDate").Value = _CurrentWorkTicket.StartDateTime.NullToEmptyString();
                GetField("StartDate").Visible = true;
                // With no track-out, the end date and the quantity are left blank instead of
                // showing the ticket's stored values.
                GetField("EndDate").Value = (_CurrentWorkTicket.HasTrackOut ? _CurrentWorkTicket.EndDateTime.NullToEmptyString() : string.Empty);
                GetField("EndDate").Visible = true;
                // The quantity is shown using the device's DigitPattern, the same format
                // QuantityCompletedProceedAsync uses when it writes the value back.
                GetField("QtyCompleted").Value = (_CurrentWorkTicket.HasTrackOut ? _CurrentWorkTicket.QtyCompleted.ToString(DeviceSettings.DigitPattern) : string.Empty);
                GetField("QtyCompleted").Visible = DeviceSettings.CurrentProfile.HasLaborEntryAllowTrackQtyCompleted;
                // Quantity can be edited only after a track-out. Its visibility is controlled
                // separately by the profile setting above.
                GetField("QtyCompleted").ReadOnly = !_CurrentWorkTicket.HasTrackOut;
                // Fills TotalHours and moves focus to it, so the user lands on the field that
                // holds the delete action.
                ComputeTotalHours();
                DesktopClient.SkipFieldFocus = false;
                // All mode lets every filled field stay on screen.
                // LaborEntryReview_OnInputFieldChanged sets it back to OneByOne when the user
                // returns to WorkTicket.
                DesktopClient.CurrentApplication.Mode = ApplicationMode.All;
            }
            catch (Exception ex)
            {
                // The error is logged here and shown to the user after the try/catch ends.
                LogWriterClass.WriteLog("LaborEntryReviewApplication.WorkTicketProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true; strMsg = ex.Message;
            }
            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync($"{Title} Error", strMsg);
            }
        }

        /// <summary>
        /// Shows the review list, filtered by the lookup's filter text, and hands the chosen ticket
        /// to WorkTicketProceedAsync.
        /// </summary>
        public override async Task WorkTicketLookupAsync()
        {
            bool bPopMsg = false; string strMsg = string.Empty;
            try
            {
                // An empty filter leaves the full list in place.
                var filter = DesktopClient.activeTextBox.FilterText.Trim();

                List<DelWorkTicketLookup> workTickets = _WorkTicketList;
                if (!string.IsNullOrEmpty(filter))
                {
                    // The filter is matched against a key made of sales order, ticket number and
                    // step. For example, SalesOrderNo 1001, WTNumber 55 and WTStep 2 give
                    // "1001-55-2".
                    workTickets = _WorkTicketList.Where(s => (s.SalesOrderNo + "-" + s.WTNumber + "-" + s.WTStep).ContainsOrStartsWith(filter.ToUpper())).ToList();
                }

                // Each row carries the display key, the detail text from ComposeRawDetails, and
                // the record's GUID, which comes back as HIDEME_ID on the selection.
                var items = workTickets.Select(w => new WorkTicketRow<string, string, string>((w.SalesOrderNo + "-" + w.WTNumber + "-" + w.WTStep), ComposeRawDetails(w), w.ID));
                var selected = await DesktopClient.ShowLookupAsync("WorkTicket Lookup", null, items.ToSortedBindingList());

                if (selected != null)
                {
                    // The selection is mapped back by GUID rather than by display key, so tickets
                    // with the same key still resolve to the record the user picked.
                    var workTicket = _WorkTicketList.FirstOrDefault(wt => wt.ID == selected.HIDEME_ID);
                    _CurrentWorkTicket = workTicket;
                    DesktopClient.SetInputText(_CurrentWorkTicket.ToString());
                    // The flag must be set before the call below so that WorkTicketProceedAsync
                    // skips its text matching.
                    _IsWTValidated = true;
                    await WorkTicketProceedAsync();
                }
                else
                {
                    // When the lookup is cancelled, the current field is cleared and focused again
                    // for typed entry.
                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                }
            }
            catch (Exception ex)
            {
                bPopMsg = true; strMsg = ex.Message;
            }
            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync("Error", strMsg);
            }
        }

        /// <summary>
        /// Builds the lookup's detail text in three lines: employee, start and end. The employee
        /// name comes from CurrentEmployee, not from the ticket. A date that is missing or cannot
        /// be parsed leaves only its label. Any exception returns the text built so far.
        /// </summary>
        public virtual string ComposeRawDetails(DelWorkTicketLookup details)
        {
            var raw = string.Empty;
            // Default text used when the start date is missing or cannot be parsed; it keeps the
            // line break so the end line still starts on its own line.
            string strStartDateTime = string.Format("Start Date: \n");
            string strEndDateTime = string.Format("End Date:");
            try
            {
                raw += string.Format("Employee: {0}\n", CurrentEmployee.EmployeeLastName + ", " + CurrentEmployee.EmployeeFirstName);
                if (!string.IsNullOrEmpty(details.StartDateTime))
                {
                    DateTime _startDT = DateTime.MinValue;
                    // When TryParse fails it leaves DateTime.MinValue, so the check below treats a
                    // failed parse the same as no date.
                    DateTime.TryParse(details.StartDateTime, out _startDT);
                    if (_startDT != DateTime.MinValue)
                    {
                        // Example: a start of "2/3 14:05"-style text that parses becomes "Start
                        // Date: " followed by the short date and short time in the current
                        // culture.
                        strStartDateTime = string.Format("Start Date: {0} {1}\n", _startDT.ToShortDateString(), _startDT.ToShortTimeString());
                    }
                }
                raw += strStartDateTime;
                if (!string.IsNullOrEmpty(details.EndDateTime))
                {
                    DateTime _endtDT = DateTime.MinValue;
                    DateTime.TryParse(details.EndDateTime, out _endtDT);
                    if (_endtDT != DateTime.MinValue)
                    {
                        // The extra spaces make "End Date:" the same width as "Start Date:" so the
                        // two values line up. This last line has no trailing newline.
                        strEndDateTime = string.Format("End Date:   {0} {1}", _endtDT.ToShortDateString(), _endtDT.ToShortTimeString());
                    }
                }
                raw += strEndDateTime;
            }
            catch (Exception ex)
            {
            }
            return raw;
        }

        #endregion "Field: WorkTicket"

        #region "Field: Activity"

        /// <summary>
        /// Checks the typed activity code with the binding service. An error description takes
        /// precedence over a false result. On success the code is written into the ticket, the
        /// ticket is posted, and focus moves to TotalHours.
        /// </summary>
        public override async Task ActivityCodeProceedAsync()
        {
            bool bPopMsg = false; string strMsg = string.Empty;
            try
            {
                DesktopClient.Announce(true);
                string strInputValue = DesktopClient.activeTextBox.Text.Trim();
                // No filter is passed because this service instance is used only to validate the
                // code.
                var _service = new ActivityCodeBindingService(null, "");
                ResponseSet valResult = await _service.ValidateActivityCode(strInputValue, "");
                if (!valResult.ErrorDescription.Equals(string.Empty))
                {
                    await DesktopClient.ShowMessageBoxAsync(Title, valResult.ErrorDescription);
                    // After either failure the field is cleared and focus stays on it, so the user
                    // can enter another code.
                    CurrentField.Value = string.Empty;
                }
                else if (!valResult.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", $"Invalid {DeviceSettings.CurrentUser.MFProfile.ActivityCodeFieldLabel}.");
                    CurrentField.Value = string.Empty;
                }
                else
                {
                    DesktopClient.PlaySuccess();
                    CurrentField.Value = strInputValue;
                    // The ticket is changed in memory first, because UpdateWorkTicketInfoAsync
                    // posts the whole _CurrentWorkTicket object.
                    _CurrentWorkTicket.ActivityCode = strInputValue;
                    // CurrentField is switched before the post, so the activation below focuses
                    // TotalHours.
                    CurrentField = GetField("TotalHours");
                    await UpdateWorkTicketInfoAsync();
                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntryReviewApplication.ActivityCodeProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true; strMsg = ex.Message;
            }
            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync($"{Title} Error", strMsg);
            }
        }

        /// <summary>
        /// Loads the activity codes that match the filter text while the screen is locked, and logs
        /// how long the load took. A chosen code then goes through ActivityCodeProceedAsync, the
        /// same path as typed input.
        /// </summary>
        public override async Task ActivityCodeLookupAsync()
        {
            bool bPopMsg = false; string strMsg = string.Empty;
            try
            {
                var sw = Stopwatch.StartNew();
                DesktopClient.LockScreen("Loading... Please wait", true);
                var _service = new ActivityCodeBindingService(DesktopClient.activeTextBox.FilterText.Trim(), "");
                var codesResult = await _service.GetActivityCodeLookupItems();
                DesktopClient.UnlockScreen(); sw.Stop();
                LogWriterClass.WriteLog("LaborEntryReviewApplication.ActivityCodeLookupAsync", string.Format("Time to load items: {0}ms", sw.ElapsedMilliseconds), "None");

                // A null field label becomes an empty lookup title.
                var selection = await DesktopClient.ShowLookupAsync(DeviceSettings.CurrentUser.MFProfile.ActivityCodeFieldLabel ?? "", null, codesResult.RecordList);
                if (selection != null)
                {
                    DesktopClient.SetInputText(selection.ActivityCode);
                    await ActivityCodeProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntryReviewApplication.ActivityCodeLookupAsync", string.Format("Error raised: {0}", ex.Message), "None");
                // The screen is unlocked again here so that a failed load does not leave it
                // locked.
                DesktopClient.UnlockScreen();
                bPopMsg = true; strMsg = ex.Message;
            }
            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync($"{Title} Error", strMsg);
            }
        }

        #endregion "Field: Activity"

        #region "Field: EmployeeDepartment"

        /// <summary>
        /// Same pattern as ActivityCodeProceedAsync, but validates a department through
        /// EmployeeBindingService and stores it as the ticket's DepartmentNumber.
        /// </summary>
        public override async Task DepartmentProceedAsync()
        {
            bool bPopMsg = false; string strMsg = string.Empty;
            try
            {
                DesktopClient.Announce(true);
                string strInputValue = DesktopClient.activeTextBox.Text.Trim();
                var _service = new EmployeeBindingService(null);
                ResponseSet valResult = await _service.ValidateDepartment(strInputValue);
                if (!valResult.ErrorDescription.Equals(string.Empty))
                {
                    await DesktopClient.ShowMessageBoxAsync(Title, valResult.ErrorDescription);
                    CurrentField.Value = string.Empty;
                }
                else if (!valResult.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Invalid employee department.");
                    CurrentField.Value = string.Empty;
                }
                else
                {
                    DesktopClient.PlaySuccess();
                    CurrentField.Value = strInputValue;
                    // Stored on the ticket before the post, since the post sends the whole object.
                    _CurrentWorkTicket.DepartmentNumber = strInputValue;
                    CurrentField = GetField("TotalHours");
                    await UpdateWorkTicketInfoAsync();
                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntryReviewApplication.EmployeeDeptProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true; strMsg = ex.Message;
            }
            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync($"{Title} Error", strMsg);
            }
        }

        /// <summary>
        /// Loads departments that match the filter text while the screen is locked. The chosen
        /// row's MiscellaneousCode is used as the department number and then validated through
        /// DepartmentProceedAsync.
        /// </summary>
        public override async Task DepartmentLookupAsync()
        {
            bool bPopMsg = false; string strMsg = string.Empty;
            try
            {
                var sw = Stopwatch.StartNew();
                DesktopClient.LockScreen("Loading... Please wait", true);
                var _service = new EmployeeBindingService(DesktopClient.activeTextBox.FilterText.Trim());
                var codesResult = await _service.GetDepartmentLookupItems();
                DesktopClient.UnlockScreen(); sw.Stop();
                LogWriterClass.WriteLog("LaborEntryReviewApplication.EmployeeDeptLookupAsync", string.Format("Time to load items: {0}ms", sw.ElapsedMilliseconds), "None");

                var selection = await DesktopClient.ShowLookupAsync("Employee department", null, codesResult.RecordList);
                if (selection != null)
                {
                    DesktopClient.SetInputText(selection.MiscellaneousCode);
                    await DepartmentProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntryReviewApplication.EmployeeDeptLookupAsync", string.Format("Error raised: {0}", ex.Message), "None");
                DesktopClient.UnlockScreen();
                bPopMsg = true; strMsg = ex.Message;
            }
            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync($"{Title} Error", strMsg);
            }
        }

        #endregion "Field: EmployeeDepartment"

        #region "Field: StatusCode"

        /// <summary>
        /// Same pattern as the other proceed methods, but validates a status code through
        /// StatusCodeBindingService and stores it as the ticket's StatusCode.
        /// </summary>
        public override async Task StatusProceedAsync()
        {
            bool bPopMsg = false; string strMsg = string.Empty;
            try
            {
                DesktopClient.Announce(true);
                string valInput = DesktopClient.activeTextBox.Text.Trim();
                var _service = new StatusCodeBindingService(null);
                // The lookup items are loaded on this service instance before ValidateStatusCode
                // runs on it; the result returned here is not used.
                await _service.GetStatusCodeLookupItems();
                ResponseSet valResult = await _service.ValidateStatusCode(valInput);
                if (!valResult.ErrorDescription.Equals(string.Empty))
                {
                    await DesktopClient.ShowMessageBoxAsync(Title, valResult.ErrorDescription);
                    CurrentField.Value = string.Empty;
                }
                else if (!valResult.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Invalid status code.");
                    CurrentField.Value = string.Empty;
                }
                else
                {
                    DesktopClient.PlaySuccess();
                    CurrentField.Value = valInput;
                    _CurrentWorkTicket.StatusCode = valInput;
                    CurrentField = GetField("TotalHours");
                    await UpdateWorkTicketInfoAsync();
                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntryReviewApplication.StatusProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true; strMsg = ex.Message;
            }
            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync($"{Title} Error", strMsg);
            }
        }

        /// <summary>
        /// Loads status codes matching the filter text while the screen is locked, then sends the
        /// chosen StatusCode through StatusProceedAsync for validation.
        /// </summary>
        public override async Task StatusLookupAsync()
        {
            bool bPopMsg = false; string strMsg = string.Empty;
            try
            {
                var sw = Stopwatch.StartNew();
                DesktopClient.LockScreen("Loading... Please wait", true);
                var _service = new StatusCodeBindingService(DesktopClient.activeTextBox.FilterText.Trim());
                Lookup<StatusCodeLookup> codesResult = await _service.GetStatusCodeLookupItems();
                DesktopClient.UnlockScreen(); sw.Stop();
                LogWriterClass.WriteLog("LaborEntryReviewApplication.StatusLookupAsync", string.Format("Time to load items: {0}ms", sw.ElapsedMilliseconds), "None");

                var selection = await DesktopClient.ShowLookupAsync("Status code", null, codesResult.RecordList);
                if (selection != null)
                {
                    DesktopClient.SetInputText(selection.StatusCode);
                    await StatusProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntryReviewApplication.StatusLookupAsync", string.Format("Error raised: {0}", ex.Message), "None");
                DesktopClient.UnlockScreen();
                bPopMsg = true; strMsg = ex.Message;
            }
            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync($"{Title} Error", strMsg);
            }
        }

        #endregion "Field: StatusCode"


        /// <summary>
        /// Empty input counts as zero. Text that cannot be parsed or is negative is rejected. For
        /// example, "-3" brings up the error message, while "12.5" is stored, shown using
        /// DigitPattern and posted with the ticket.
        /// </summary>
        public override async Task QuantityCompletedProceedAsync()
        {
            DesktopClient.Announce(true);
            bool bPopMsg = false; string strMsg = string.Empty;
            try
            {
                var _txtValue = DesktopClient.activeTextBox.Text.Trim();
                decimal _inputValue = 0;
                if (_txtValue.IsNullOrEmpty())
                {
                    // Empty text is written through ValueAsDecimal, and the parse below then reads
                    // the field's Value.
                    CurrentField.ValueAsDecimal = _inputValue;
                }
                else
                {
                    CurrentField.Value = _txtValue;
                }

                if (!decimal.TryParse(CurrentField.Value, out _inputValue) || _inputValue < 0)
                {
                    // The message shows the rejected text; the field is then cleared and focused
                    // again for another entry.
                    await DesktopClient.ShowMessageBoxAsync("Error", $"{ CurrentField.Value} is not a valid quantity.");
                    CurrentField.Value = "";
                    DesktopClient.ActivateInputFor(CurrentField);
                }
                else
                {
                    DesktopClient.PlaySuccess();
                    CurrentField.Value = _inputValue.ToString(DeviceSettings.DigitPattern);
                    // Stored on the ticket before the post, the same as the other edited values.
                    _CurrentWorkTicket.QtyCompleted = _inputValue;
                    CurrentField = GetField("TotalHours");
                    await UpdateWorkTicketInfoAsync();
                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntryReviewApplication.QuantityProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true; strMsg = ex.Message;
            }
            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync($"{Title} Error", strMsg);
            }
        }

        #endregion "Field entry validation"

        /// <summary>
        /// Defines the screen's fields in a fixed order: EmployeeNo, WorkTicket, ActivityCode,
        /// DepartmentNo, Status, Comment, QtyCompleted, StartDate, EndDate, TotalHours.
        /// LaborEntryReview_OnInputFieldChanged compares positions in this list, so changing the
        /// order changes its behavior. Whether a field can be edited comes from the profile, and
        /// each editable field's Enter and lookup actions lead to the matching proceed and lookup
        /// handlers.
        /// </summary>
        protected virtual void CreateInputFields()
        {
            Fields.Clear();

            // The list is replaced rather than appended to, so a reload after a delete starts with
            // a clean field set.
            Fields = new List<Field> {
            new Field {
                // Display-only field that GetWorkTicketsForReview fills with the employee's name.
                Name = "EmployeeNo",
                ReadOnly = true,
                Visible = true,
                Label = "Employee",
                Actions = new List<FieldAction>()
            },
            new Field
            {
                Name = "WorkTicket",
                Visible = false,
                Label = DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel,
                ReadOnly = false,
                Actions = new List<FieldAction>
                {
                    new FieldAction("Enter", Properties.Resources.Tool_Enter, WorkTicketProceed,""),
                    DesktopClient.CreateLookupAction(true, WorkTicketLookup),
                    new FieldAction("Keys", Properties.Resources.Tool_Keyboard, Show_Keyboard,""),
                }
            },
             new Field
            {
                Name = "ActivityCode",
                Visible = false,
                Label = DeviceSettings.CurrentUser.MFProfile.ActivityCodeFieldLabel,
                ReadOnly = !DeviceSettings.CurrentProfile.HasLaborEntryAllowEditActivityCode,
                Actions = new List<FieldAction>
                {
                    new FieldAction("Enter", Properties.Resources.Tool_Enter, ActivityCodeProceed,""),
                    DesktopClient.CreateLookupAction(true, ActivityCodeLookup),
                    new FieldAction("Keys", Properties.Resources.Tool_Keyboard, Show_Keyboard,""),
                },
                ContextActions  = new List<FieldAction>()
            },
            new Field(new EventHandler(ShowImage)){
                Name = "DepartmentNo",
                Visible = false,
                Label = "Dept Worked",
                ReadOnly = !DeviceSettings.CurrentProfile.HasLaborEntryAllowEditEmployeeDepartment,
                Actions = new List<FieldAction> {
                new FieldAction("Enter", Properties.Resources.Tool_Enter, EmployeeDeptProceed,""),
                DesktopClient.CreateLookupAction(true, EmployeeDeptLookup),
                new FieldAction("Keys", Properties.Resources.Tool_Keyboard, Show_Keyboard,""), },
                ContextActions = new List<FieldAction>()
            },
            new Field{
                Name = "Status",
                Visible = false,
                Label = "Status Code",
                ReadOnly = !DeviceSettings.CurrentProfile.HasLaborEntryAllowEditStatusCode,
                Actions = new List<FieldAction> {
                new FieldAction("Enter", Properties.Resources.Tool_Enter, StatusProceed,""),
                DesktopClient.CreateLookupAction(true, StatusLookup),
                new FieldAction("Keys", Properties.Resources.Tool_Keyboard, Show_Keyboard,""), },
            },
            new Field{
                Name = "Comment",
                ReadOnly = true,
                Visible = false,
                Label = "Comment",
                Actions = new List<FieldAction>(),
                ContextActions = new List<FieldAction>{
                    new FieldAction("Comment", DisplayComment, "See Comment"),
                },
            },
            new Field {
                Name = "QtyCompleted",
                ReadOnly = false,
                Visible = false,
                Label = "Qty Compl",
                MaxLength = 8,
                Actions = new List<FieldAction>
                {
                    new FieldAction("Enter", Properties.Resources.Tool_Enter, QuantityCompletedProceed,""),
                    new FieldAction("Keys", Properties.Resources.Tool_Keyboard, Show_Keyboard,""),
                }
            },
            new Field {
                Name = "StartDate",
                ReadOnly = true,
                Visible = false,
                Label = "Start Date",
                MaxLength = 8,
                Actions = new List<FieldAction>()
            },
            new Field {
                Name = "EndDate",
                ReadOnly = true,
                Visible = false,
                Label = "End Date",
                MaxLength = 8,
                Actions = new List<FieldAction>()
            },
            new Field {
                Name = "TotalHours",
                ReadOnly = true,
                Visible = false,
                Label = "Total Hours",
                Actions = new List<FieldAction>(),
                ContextActions = new List<FieldAction>{
                    new FieldAction("DeleteItem", Properties.Resources.DelItem_btn, DeleteRecord, "Delete Record"),
                },

            }

            };
            // Starts on the first field; GetWorkTicketsForReview moves focus to WorkTicket right
            // after this.
            CurrentField = Fields[0];
        }

        /// <summary>
        /// Shows end minus start for tickets with a track-out. For example, 08:00 to 16:30 gives "8
        /// hr. 30 min. 0 sec.", and a 26-hour span gives "1 d. 2 hr. 0 min. 0 sec.". Without a
        /// track-out the value is blanked. Dates that cannot be parsed go to the catch, where they
        /// are logged and shown.
        /// </summary>
        protected virtual async void ComputeTotalHours()
        {
            bool bPopMsg = false; string strMsg = string.Empty;
            try
            {
                // Cleared first so a ticket with no track-out does not keep the previous ticket's
                // total.
                GetField("TotalHours").Value = string.Empty;
                if (_CurrentWorkTicket.HasTrackOut)
                {
                    DateTime dtStart = DateTime.Parse(_CurrentWorkTicket.StartDateTime);
                    DateTime dtEnd = DateTime.Parse(_CurrentWorkTicket.EndDateTime);
                    double totalWorkHours = dtEnd.Subtract(dtStart).TotalHours;
                    _totalHoursWorked = TimeSpan.FromHours(totalWorkHours);
                    // The day part is shown only when the span is at least 24 hours; shorter spans
                    // show hours, minutes and seconds only.
                    if (_totalHoursWorked.Days > 0)
                    {
                        GetField("TotalHours").Value = string.Format("{0} d. {1} hr. {2} min. {3} sec.", _totalHoursWorked.Days, _totalHoursWorked.Hours, _totalHoursWorked.Minutes, _totalHoursWorked.Seconds);
                    }
                    else
                    {
                        GetField("TotalHours").Value = string.Format("{0} hr. {1} min. {2} sec.", _totalHoursWorked.Hours, _totalHoursWorked.Minutes, _totalHoursWorked.Seconds);
                    }
                    GetField("TotalHours").Visible = true;
                }
                // Focus moves to TotalHours whether or not a total was computed.
                CurrentField = GetField("TotalHours");
                DesktopClient.ActivateInputFor(CurrentField.Name, "");
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntryReviewApplication.ComputeTotalHours", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true; strMsg = ex.Message;
            }
            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync($"{Title} Error", strMsg);
            }
        }
        /// <summary>
        /// Synchronous wrapper for the Delete Record context action. It starts DeleteRecordAsync
        /// without waiting for it, and that method shows its own errors.
        /// </summary>
        protected void DeleteRecord()
        {
            DeleteRecordAsync();
        }
        /// <summary>
        /// Deletes the current ticket on the server while the screen is locked. A failure shows the
        /// server's reason and keeps the ticket on screen. Success reloads the list, which rebuilds
        /// the fields and reopens the lookup, or closes the application when nothing is left.
        /// </summary>
        protected virtual async Task DeleteRecordAsync()
        {
            bool bPopMsg = false; string strMsg = string.Empty;
            try
            {
                DesktopClient.LockScreen("Loading... Please wait", true);
                ResponseSet response = await _deleteService.DeleteWorkTicketRecord(_CurrentWorkTicket);
                DesktopClient.UnlockScreen();
                if (!response.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Server Error", $"{DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel} {_CurrentWorkTicket.ToString()} has not been removed.  The server returned:\n{response.ErrorDescription}");
                    return;
                }
                await DesktopClient.ShowMessageBoxAsync("Delete Complete", $"{DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel} {_CurrentWorkTicket.ToString()} has been removed.");
                // Reloading replaces _WorkTicketList and resets _CurrentWorkTicket, so the deleted
                // ticket is gone from the lookup.
                await GetWorkTicketsForReview();
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("TimeCardReviewApplication.DeleteRecordAsync", string.Format("Error raised: {0}", ex.Message), "None");
                DesktopClient.UnlockScreen();
                bPopMsg = true; strMsg = ex.Message;
            }
            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync($"{Title} Error", strMsg);
            }
        }
        /// <summary>
        /// Loads the tickets, then either closes the application when none are found, or rebuilds
        /// the screen and opens the lookup. It returns true in both cases.
        /// </summary>
        protected virtual async Task<bool> GetWorkTicketsForReview()
        {
            await GetWorkTicketForReviewAsync();
            // A null or empty list means there is nothing to review, which also covers a failed
            // load, since the loader then leaves the list empty.
            if (_WorkTicketList == null || !_WorkTicketList.Any())
            {
                await DesktopClient.ShowMessageBoxAsync("Review Empty", $"There are no {DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel}(s) for review.");
                DesktopClient.CloseCurrentApplication();
            }
            else
            {
                // Base initialization runs before the fields are created, so the new field list
                // and focus settings below are the ones that remain.
                base.Init("EmployeeNo", null);
                CreateInputFields();
                // When CurrentEmployee is empty, its ToString text is shown; otherwise the name is
                // shown as "Last, First".
                GetField("EmployeeNo").Value = CurrentEmployee.IsEmpty ? CurrentEmployee.ToString() : CurrentEmployee.EmployeeLastName + ", " + CurrentEmployee.EmployeeFirstName;
                CurrentField = GetField("WorkTicket");
                // Clearing the filter makes the lookup below list every loaded ticket.
                DesktopClient.activeTextBox.FilterText = string.Empty;
                // No ticket is selected until the user picks one in the lookup.
                _CurrentWorkTicket = null;
                AdjustVisibleFields(CurrentField);
                DesktopClient.ActivateInputFor(CurrentField);
                await WorkTicketLookupAsync();
            }
            return true;
        }
        /// <summary>
        /// Posts the whole _CurrentWorkTicket to the LaborEntry update endpoint, passing the
        /// company code and application module, while the screen is locked. A null response, an
        /// error description or a false result each shows a message and ends the method; nothing is
        /// retried or reloaded.
        /// </summary>
        protected virtual async Task UpdateWorkTicketInfoAsync()
        {
            bool bPopMsg = false; string strMsg = string.Empty;
            try
            {
                string strURLField = "LaborEntry/UpdateWorkTicketInfo";
                string strURL = strURLField + $"?companyCode={DeviceSettings.CurrentCompanyCode}&appModule={DeviceSettings.CurrentCompany.ApplicationModule}";
                DesktopClient.LockScreen("Loading... Please wait", true);
                ResponseSet response = await DesktopClient.PostJsonResponseSetAsync(strURL, _CurrentWorkTicket, "Updating Work Ticket info...", true, 45);
                // The screen is unlocked as soon as the post returns.
                DesktopClient.UnlockScreen();
                // A null response is treated as an internal error, separate from an error reported
                // by the server.
                if (response == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", $"Internal error has occured while updating {DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel}'s information.");
                    return;
                }
                // An error text from the server is shown as given and is checked before the
                // boolean result.
                if (!response.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", response.ErrorDescription);
                    return;
                }
                if (!response.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", response.ErrorDescription);
                    return;
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntryReviewApplication.UpdateWorkTicketInfoAsync", string.Format("Error raised: {0}", ex.Message), "None");
                DesktopClient.UnlockScreen();
                bPopMsg = true; strMsg = ex.Message;
            }
            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync($"{Title} Error", strMsg);
            }
        }
        /// <summary>
        /// Fetches the employee's tickets for the company, user and application module, asking for
        /// a gzip-compressed JSON reply. The list is created empty first, so a server error or an
        /// exception leaves it empty or holding whatever had been added, never null. Exceptions are
        /// only logged.
        /// </summary>
        protected async Task GetWorkTicketForReviewAsync()
        {
            _WorkTicketList = new List<DelWorkTicketLookup>();
            try
            {
                string strURL = $"Delete/DeleteLaborWorkTicketLookup?employeeNo={CurrentEmployee.EmployeeNumber}" +
                                $"&companyCode={DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()}" +
                                $"&userID={DeviceSettings.CurrentUser.UserCode}" +
                                $"&appModule={DeviceSettings.CurrentCompany.ApplicationModule}";
                var _result = await DesktopClient.GetJsonAsync<Lookup<DelWorkTicketLookup>>(strURL, $"Please wait. Retrieving {DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel}(s) for deletion...", true, 50, CompressionRequestMode.GzipJson);
                // A reported error is shown and the screen unlocked, leaving the list empty; the
                // caller then reports that there is nothing to review.
                if (!_result.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", _result.ErrorDescription);
                    DesktopClient.UnlockScreen();
                    return;
                }
                else
                {
                    _WorkTicketList.AddRange(_result.RecordList);
                }
                // Each record gets a new GUID so that lookup rows can be told apart and mapped
                // back in WorkTicketLookupAsync.
                _WorkTicketList.ForEach(wt => wt.ID = Guid.NewGuid().ToString());
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborEntryReviewApplication.ValidateEmployeeNumberAsync", string.Format("Error raised: {0}", ex.Message), "None");
            }
        }
        /// <summary>
        /// Synchronous entry point for the Comment field's context action; the task is discarded,
        /// not awaited.
        /// </summary>
        protected void DisplayComment()
        {
            _=DisplayCommentAsync();

        }
        /// <summary>
        /// Shows the current ticket's full comment in a message box, with null shown as empty.
        /// Exceptions are ignored.
        /// </summary>
        async Task DisplayCommentAsync()
        {
            try
            {
                await DesktopClient.ShowMessageBoxAsync("Comment", _CurrentWorkTicket.Comment.NullToEmptyString());
            }
            catch (Exception ex)
            { }
        }
        /// <summary>
        /// Reacts only when the user moves back to an earlier field, or stays on the same one;
        /// moving forward returns at once. For example, going from TotalHours back to WorkTicket is
        /// handled, while going from WorkTicket to ActivityCode is not.
        /// </summary>
        private void LaborEntryReview_OnInputFieldChanged(object sender, FieldChangedEventArgs e)
        {
            if (Fields.IndexOf(e.CurrentField) < Fields.IndexOf(e.RequestedField)) return;
            switch (e.RequestedField.Name)
            {
                // Going back to WorkTicket starts a new selection: one-by-one mode, later fields
                // hidden, the value cleared and focus on the input.
                case "WorkTicket":
                    CurrentField = GetField("WorkTicket");
                    DesktopClient.CurrentApplication.Mode = ApplicationMode.OneByOne;
                    AdjustVisibleFields("WorkTicket");
                    CurrentField.Value = "";
                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                    break;
            }
        }
        /// <summary>
        /// Removes both handlers that Init attached and turns off read-only focus. It never sets
        /// e.Cancel, so closing always goes ahead.
        /// </summary>
        public override void EvtetroApplicationClosing(object sender, CancelEventArgs e)
        {
            OnEvtetroApplicationClosing -= EvtetroApplicationClosing;
            OnInputFieldChanged -= LaborEntryReview_OnInputFieldChanged;
            DesktopClient.AllowReadonlyFieldFocus = false;
        }
    }
}
