/*
 * Runs a time-punch screen: the user enters or picks an employee number, the server validates it,
 * and the screen then shows a start time and offers Track In or Track Out, depending on whether
 * the employee already has a start date on record. Init builds the three input fields, attaches
 * the field-change and closing handlers, and sets the URL that PostAsync later sends. The closing
 * handler detaches them again. EmployeeNoProceedAsync stores the validated employee in _Employee,
 * which PrepareTrackIn and PrepareTrackOut read, so a track action only works after a successful
 * lookup. After a tracking record is created, the screen returns to the employee field for the
 * next person.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Globalization;
using System.Diagnostics;
using Evtetro.Common;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Services;
using Evtetro.WMS.Desktop.Properties;
namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// Screen logic for creating time-card start and end records one employee at a time, built on
    /// the shared application base and its DesktopClient.
    /// </summary>
    public class TimeEntryApplication : EvtetroApplication
    {
        #region Variables
        /// <summary>
        /// Null until EmployeeNoProceedAsync gets at least one record from the server; the track
        /// actions read its number, department and start date.
        /// </summary>
        protected Employee _Employee;
        #endregion

        #region Constructor


        /// <summary>
        /// Constructor
        /// </summary>
        public TimeEntryApplication() : this("Time Entry", "TimeEntry", ApplicationMode.OneByOne)
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="title">App Title</param>
        /// <param name="key">Code</param>
        /// <param name="mode">App Mode</param>
        public TimeEntryApplication(string title, string key, ApplicationMode mode) : base(title, key, mode)
        {
            // Starts with an empty action list; the working buttons belong to the individual
            // fields built in CreateInputFields.
            Actions = new List<FieldAction>();
        }

        #endregion

        #region Init

        /// <summary>
        /// Init
        /// </summary>
        /// <param name="firstField"></param>
        /// <param name="firstFieldValue"></param>
        /// <returns></returns>
        public override async Task Init(string firstField = null, string firstFieldValue = null)
        {
            // The base initialization runs first; fields, handlers and the post URL are set up
            // only after it completes.
            await base.Init(firstField, firstFieldValue);

            CreateInputFields();
            // Both handlers are removed again in EvtetroApplicationClosing, so each Init/close
            // pair attaches and detaches exactly one copy.
            OnInputFieldChanged += TimeCard_OnInputFieldChanged;
            OnEvtetroApplicationClosing += EvtetroApplicationClosing;
            // PostUrl is not used here; PostAsync sends it as a GET when the user confirms
            // submission.
            PostUrl = $"Populate/ProceedManufacturingTransactions?tranCode=75&companyCode={DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()}";

            // EndTime is read-only, yet EmployeeNoProceedAsync activates it so the Track action
            // can be pressed; this flag allows that focus and is reset on closing.
            DesktopClient.AllowReadonlyFieldFocus = true;

            // The value is upper-cased before comparing, so "y" and "Y" both match, and a null
            // setting counts as not set; when set, the screen reports the conflict and closes
            // itself.
            if (DeviceSettings.CurrentCompany.SetInOutTimeFromDirectTime.NullToEmptyString().ToUpper().Equals("Y"))
            {
                await DesktopClient.ShowMessageBoxAsync("Error", "Please disable 'Set Punch In/Out from Work Ticket' in Production Management Options before using Time Entry.", false, false, false);
                await Task.Run(() => DesktopClient.CloseCurrentApplication());
            }
        }

        #endregion

        #region Actions

        /// <summary>
        /// Get Employee Info
        /// </summary>
        /// <returns></returns>
        public override async Task EmployeeNoProceedAsync()
        {
            // Exceptions are logged in the catch and reported in one message box after the try
            // block, using the stored message.
            bool bPopMsg = false; string strMsg = string.Empty;
            try
            {
                DesktopClient.Announce(true);
                var employeeNo = DesktopClient.activeTextBox.Text.Trim();

                // ValidateEmployeeNumberAsync catches request errors itself, so a failed call
                // shows up here through the checks below rather than as an exception.
                var _lookup = await ValidateEmployeeNumberAsync(employeeNo);
                // A server error message takes priority over the record check; clearing the field
                // leaves the user ready to type the number again.
                if (!string.IsNullOrEmpty(_lookup.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", _lookup.ErrorDescription, false, false, false);
                    CurrentField.Value = string.Empty;
                    return;
                }

                if (_lookup.RecordList == null || _lookup.RecordList.Count == 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Employee not found.", false, false, false);
                    CurrentField.Value = string.Empty;
                    return;
                }

                DesktopClient.PlaySuccess();
                // If the server returns several employees, only the first one is used.
                _Employee = _lookup.RecordList.First();
                // Employees flagged IsEmpty are shown through ToString; the others as "Last,
                // First", for example "Smith, Ann".
                CurrentField.Value = (_Employee.IsEmpty) ? _Employee.ToString() : $"{_Employee.EmployeeLastName}, {_Employee.EmployeeFirstName}";
                CurrentField = GetField("EndTime");
                // The track actions are cleared before one is added, so repeated lookups never
                // leave both Track In and Track Out on EndTime.
                CurrentField.ContextActions.Clear();

                // No start date means the employee is not punched in: StartTime shows the current
                // time, EndTime stays blank and the action is Track In. Otherwise StartTime shows
                // the stored start, EndTime the current time, and the action is Track Out.
                if (_Employee.StartDate.IsNullOrEmpty())
                {
                    // The en-US culture fixes the text format to month/day/year with a 12-hour
                    // clock and AM/PM, whatever the machine's own culture is.
                    GetField("StartTime").Value = DateTime.Now.ToString(new CultureInfo("en-US"));
                    CurrentField.Value = string.Empty;
                    CurrentField.ContextActions.Add(new FieldAction("TrackInOut", PrepareTrackIn, "Track In"));
                }
                else
                {
                    GetField("StartTime").Value = _Employee.StartDate;
                    CurrentField.Value = DateTime.Now.ToString(new CultureInfo("en-US"));
                    CurrentField.ContextActions.Add(new FieldAction("TrackInOut", PrepareTrackOut, "Track Out"));
                }

                // StartTime and EndTime are created hidden and become visible only once an
                // employee is known.
                GetField("EmployeeName").Visible = true;
                GetField("StartTime").Visible = true;
                CurrentField.Visible = true;

                DesktopClient.ActivateInputFor(CurrentField);

            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("TimeEntryApplication.EmployeeNoProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true; strMsg = ex.Message;
            }
            if (bPopMsg) await DesktopClient.ShowMessageBoxAsync($"{Title} Error", strMsg, false, false, false);
        }
        /// <summary>
        /// Open Employee No Lookup Window
        /// </summary>
        /// <returns></returns>
        public override async Task EmployeeNoLookupAsync()
        {
            bool bPopMsg = false; string strMsg = string.Empty;
            try
            {
                var stopwatch = Stopwatch.StartNew();
                // The screen stays locked while the whole employee list is fetched; the elapsed
                // time is logged after it unlocks.
                DesktopClient.LockScreen("Loading... Please wait", true);

                // Whatever the user has typed as filter text narrows the list the service returns.
                var employeeLookupService = new EmployeeBindingService(DesktopClient.activeTextBox.FilterText.Trim());
                var empLookup = await employeeLookupService.GetEmployeeLookup();

                DesktopClient.UnlockScreen();
                stopwatch.Stop();
                LogWriterClass.WriteLog("TimeEntryApplication.EmployeeNumberLookupAsync", string.Format("Time to load items: {0}ms", stopwatch.ElapsedMilliseconds), "None");

                // Each row shows the display name and carries the employee number from ToString in
                // the hidden column, which is what gets typed back into the input.
                EmployeeRow<string, string> value = await DesktopClient.ShowLookupAsync<EmployeeRow<string, string>>("Employees", null, from i in empLookup.RecordList select new EmployeeRow<string, string>((i.IsEmpty) ? i.ToString() : $"{i.EmployeeLastName}, {i.EmployeeFirstName}", i.ToString()));
                // A null result means the lookup was cancelled and nothing changes; otherwise the
                // normal validation path runs on the picked number.
                if (value != null)
                {
                    DesktopClient.SetInputText(value.HIDEME_EmployeeNo);
                    await EmployeeNoProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("TimeEntryApplication.EmployeeNoLookupAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true; strMsg = ex.Message;
            }
            if (bPopMsg) await DesktopClient.ShowMessageBoxAsync($"{Title} Error", strMsg, false, false, false);
        }
        /// <summary>
        /// Post
        /// </summary>
        /// <returns></returns>
        public override async Task PostAsync()
        {
            // Answering No clears the current field and input box and sends nothing.
            DialogResult result = await DesktopClient.ShowMessageBoxAsync("Confirmation", "Do you want to submit the tracking data you have collected to the server?", true, false, false);
            if (result == DialogResult.No)
            {
                DesktopClient.ActivateInputFor(CurrentField.Name, "");
                CurrentField.Value = string.Empty;
                DesktopClient.SetInputText(string.Empty);
                return;
            }
            // A null response skips all messages but still falls through to the reset below.
            ResponseSet Response = await DesktopClient.GetJsonAsync<ResponseSet>(PostUrl, "", true, 50, CompressionRequestMode.Both);
            if (Response != null)
            {
                // A false BooleanValue shows the server's text. A positive Int32Value leads to the
                // transaction status check. Any other true response tells the user to track first.
                if (!Response.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Server Error", string.Format("The server returned this message while trying to submit your collected data:\n{0}", Response.ErrorDescription), false, false, false);
                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                }
                else if (Response.Int32Value > 0)
                {
                    await CheckTranStatus(ExtensionMethod.TransactionCode.TimeCard, string.Format("Collected data was sent to be imported. Press OK to continue or Results to see order status."));
                }
                else
                {
                    await DesktopClient.ShowMessageBoxAsync("No Data", "You must specify Tracking before submitting to the server.", false, false, false);
                }
            }
            // Every path that sends the request ends back on an emptied EmployeeNo field, whatever
            // the response was.
            AdjustVisibleFields("EmployeeNo");
            DesktopClient.ActivateInputFor("EmployeeNo", "");
            CurrentField.Value = string.Empty;
            DesktopClient.SetInputText(string.Empty);
        }
        /// <summary>
        /// Open Review
        /// </summary>
        /// <returns></returns>
        public override async Task OpenReviewAsync()
        {
            bool bPopMsg = false; string strMsg = string.Empty;
            try
            {
                // The field and text box are emptied before the review screen is launched.
                CurrentField.Value = "";
                DesktopClient.activeTextBox.Text = "";
                DesktopClient.RunApplication("TimeEntryReview", "", "");
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("TimeEntryApplication.OpenReviewAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true; strMsg = ex.Message;
            }
            if (bPopMsg) await DesktopClient.ShowMessageBoxAsync($"{Title} Error", strMsg, false, false, false);
        }
        #endregion
        #region Helpers
        /// <summary>
        /// CreateInputFields
        /// </summary>
        private void CreateInputFields()
        {
            // The list order EmployeeNo, StartTime, EndTime matters: TimeCard_OnInputFieldChanged
            // compares positions in this list to tell backward moves from forward ones.
            Fields = new List<Field>
            {
                new Field()
                {
                    Name ="EmployeeNo", ReadOnly = false, Visible = true, Label = "Employee", ReadString = "employee number",
                    Actions = new List<FieldAction>()
                    {
                        new FieldAction("Enter", Resources.Tool_Enter, EmployeeNoProceed),

                        DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupEmployeeNumber, EmployeeNoLookup),
                        DesktopClient.CreateSubmitAction(Post, DeviceSettings.CurrentProfile.HasTimeCardEnableSendButton, "Send"),
                        new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard, ""),
                    },
                    ContextActions = new List<FieldAction>()
                    {
                        new FieldAction("Review", Resources.Review_btn, OpenReview)
                    }
                },
                new Field()
                {
                    Name ="StartTime", ReadOnly = true, Visible = false, Label = "Start Time",
                    Actions = new List<FieldAction>(){}
                },
                new Field()
                {
                    Name = "EndTime", ReadOnly = true, Visible = false, Label = "End Time",
                    Actions = new List<FieldAction>(){}
                }
            };
            // Without review permission, every field loses its Review context action. Only
            // EmployeeNo has one here.
            if (!DeviceSettings.CurrentProfile.HasTimeCardAllowReview)
            {
                Fields.ForEach((f) => { f.ContextActions.RemoveAll((a) => a.Name.Equals("Review")); });
            }
            // Input always begins on the employee number field.
            CurrentField = Fields[0];
        }
        /// <summary>
        /// Validate Employee Number
        /// </summary>
        /// <param name="employeeNo"></param>
        /// <returns></returns>
        private async Task<Lookup<Employee>> ValidateEmployeeNumberAsync(string employeeNo)
        {
            // If the request throws, the caller gets this newly constructed Lookup with its
            // default values instead of an exception.
            Lookup<Employee> oResult = new Lookup<Employee>();
            try
            {
                string strURL = $"TimeCard/ValidateEmployeeNumber?employeeNo={employeeNo}&companyCode={DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()}&userID={DeviceSettings.CurrentUser.UserCode}&appModule={DeviceSettings.CurrentCompany.ApplicationModule}";
                oResult = await DesktopClient.GetJsonAsync<Lookup<Employee>>(strURL, "Please wait. Validating  employee...", true, 50, CompressionRequestMode.Both);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("TimeEntryApplication.ValidateEmployeeNumberAsync", string.Format("Error raised: {0}", ex.Message), "None");
            }
            return oResult;
        }
        /// <summary>
        /// Prepare to Track In
        /// </summary>
        private void PrepareTrackIn()
        {
            // Track In uses the StartTime field's value, which was taken when the employee was
            // looked up, not when the button is pressed. There is no end date and auto-send is
            // off.
            PopulateTimeCardRecord populateRecord = new PopulateTimeCardRecord()
            {
                MasUserID = DeviceSettings.CurrentUser.UserCode,
                DeviceID = DeviceSettings.DeviceId,
                EmployeeNumber = _Employee.EmployeeNumber,
                DepartmentNumber = _Employee.DepartmentNumber,
                StartDate = GetField("StartTime").Value,
                EndDate = string.Empty,
                EnableAutoSend = false

            };
            // DoTracking is async void, so this method returns before the server call finishes.
            DoTracking(populateRecord);
        }
        /// <summary>
        /// Prepare to track Out
        /// </summary>
        private void PrepareTrackOut()
        {
            // Track Out closes the stored start date with the time of the button press. Auto-send
            // follows the profile setting.
            PopulateTimeCardRecord addtCardRecord = new PopulateTimeCardRecord()
            {
                MasUserID = DeviceSettings.CurrentUser.UserCode,
                DeviceID = DeviceSettings.DeviceId,
                EmployeeNumber = _Employee.EmployeeNumber,
                DepartmentNumber = _Employee.DepartmentNumber,
                StartDate = _Employee.StartDate,
                EndDate = DateTime.Now.ToString(new CultureInfo("en-US")),
                EnableAutoSend = DeviceSettings.CurrentProfile.HasTimeCardAutoSend

            };
            DoTracking(addtCardRecord);
        }
        /// <summary>
        /// Do tracking
        /// </summary>
        /// <param name="populateRecord"></param>
        private async void DoTracking(PopulateTimeCardRecord populateRecord)
        {
            try
            {
                string strURL = $"TimeCard/PostPopulateTimeCardTransaction?companyCode={DeviceSettings.CurrentCompanyCode}";
                ResponseSet Response = await DesktopClient.PostJsonResponseSetAsync(strURL, populateRecord, "Please wait while creating tracking record...", true, 90, CompressionRequestMode.None);
                // A null response is reported as a communication error, and focus stays on the
                // current field so the user can retry.
                if (Response == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "There was a communication error to the server.  Please try again.", false, false, false);
                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                }
                else if (!Response.BooleanValue && !string.IsNullOrEmpty(Response.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", Response.ErrorDescription, false, false, false);
                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                }
                else
                {
                    DesktopClient.PlaySuccess();
                    // On success the screen goes back to EmployeeNo, adjusts field visibility
                    // around it and clears it for the next employee.
                    CurrentField = GetField("EmployeeNo");
                    AdjustVisibleFields(CurrentField);
                    CurrentField.Value = "";
                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// TimeCard_OnInputFieldChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimeCard_OnInputFieldChanged(object sender, FieldChangedEventArgs e)
        {
            // Moves forward in the field list are ignored. For example, going from EndTime (index
            // 2) back to EmployeeNo (index 0) passes this check and resets the screen. A move
            // between equal positions also passes, but only EmployeeNo has a case below.
            int currentIndex = Fields.IndexOf(e.CurrentField);
            int requestedIndex = Fields.IndexOf(e.RequestedField);

            if (currentIndex < requestedIndex)
            {
                return;
            }
            switch (e.RequestedField.Name)
            {
                case "EmployeeNo":
                    CurrentField = GetField("EmployeeNo");
                    AdjustVisibleFields("EmployeeNo");
                    CurrentField.Value = "";
                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                    break;
            }
        }
        /// <summary>
        /// EvtetroApplicationClosing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void EvtetroApplicationClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The handlers attached in Init are detached, and the read-only focus flag is turned
            // back off for other applications.
            OnEvtetroApplicationClosing -= EvtetroApplicationClosing;
            OnInputFieldChanged -= TimeCard_OnInputFieldChanged;
            DesktopClient.AllowReadonlyFieldFocus = false;
        }
        #endregion
    }
}
