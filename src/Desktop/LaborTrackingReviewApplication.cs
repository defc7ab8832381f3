/*
 * Drives a screen for reviewing an employee's existing labor tracking records one at a time.
 * CreateInputFields builds the field list with only the employee field visible. Entering or
 * picking a work ticket matches it against the in-memory _WorkTicketList, stores the match in
 * _CurrentWorkTicket, fills and reveals the remaining fields and switches the application to
 * showing all fields. Work center and activity code edits are checked through binding services,
 * written onto _CurrentWorkTicket and passed on through UpdateWorkTicketInfoAsync. _IsWTValidated
 * is shared by the lookup and the proceed method so that a lookup choice skips the text match.
 * Each handler logs its exceptions and shows the message after the try block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtetro.Common;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Services;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// Review variant of LaborEntryReviewApplication that overrides the field layout, the work
    /// ticket, work center and activity code handlers and the detail text shown in the work ticket
    /// lookup.
    /// </summary>
    public class LaborTrackingReviewApplication:LaborEntryReviewApplication
    {
        /// <summary>
        /// Starts in OneByOne mode; WorkTicketProceedAsync switches the mode to All once a record
        /// has been loaded.
        /// </summary>
        public LaborTrackingReviewApplication()
            : base("Labor Tracking Review", "LaborTrackingReview", ApplicationMode.OneByOne)
        {
        }

        /// <summary>
        /// Builds the review screen's fields in display order. Each editable field gets Enter,
        /// lookup and keyboard actions, except QtyCompleted, which has no lookup. CurrentField is
        /// then set to the first entry.
        /// </summary>
        protected override void CreateInputFields()
        {
            // Clears the existing list object before a new one is assigned, so any other reference
            // still holding the old list sees it empty rather than stale.
            Fields.Clear();

            Fields = new List<Field>
                     {
                         new Field
                         {
                             // The only field that starts visible; it has no actions. Every later
                             // field starts hidden and is shown by WorkTicketProceedAsync from the
                             // loaded record. The ReadOnly flags below come from profile
                             // permissions, and Status's flag is recomputed when a ticket loads.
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
                                           new FieldAction("Enter", Properties.Resources.Tool_Enter, WorkTicketProceed),
                                           DesktopClient.CreateLookupAction(true, WorkTicketLookup),
                                           new FieldAction("Keys", Properties.Resources.Tool_Keyboard, Show_Keyboard)
                                       }
                         },
                         new Field
                         {
                             Name = "WorkCenter",
                             Visible = false,
                             Label = "Work Center",
                             ReadOnly = !DeviceSettings.CurrentProfile.HasLaborEntryAllowEditWorkCenter,
                             Actions = new List<FieldAction>
                                       {
                                           new FieldAction("Enter", Properties.Resources.Tool_Enter, WorkCenterProceed),
                                           DesktopClient.CreateLookupAction(true, WorkCenterLookup),
                                           new FieldAction("Keys", Properties.Resources.Tool_Keyboard, Show_Keyboard)
                                       },
                                       ContextActions = new List<FieldAction>(),
                         },
                         new Field
                         {
                             Name = "ActivityCode",
                             Visible = false,
                             Label = DeviceSettings.CurrentUser.MFProfile.ActivityCodeFieldLabel,
                             ReadOnly = !DeviceSettings.CurrentProfile.HasLaborEntryAllowEditActivityCode,
                             Actions = new List<FieldAction>
                                       {
                                           new FieldAction("Enter", Properties.Resources.Tool_Enter, ActivityCodeProceed),
                                           DesktopClient.CreateLookupAction(true, ActivityCodeLookup),
                                           new FieldAction("Keys", Properties.Resources.Tool_Keyboard, Show_Keyboard)
                                       },
                                       ContextActions = new List<FieldAction>(),
                         },
                         new Field(ShowImage)
                         {
                             Name = "DepartmentNo",
                             Visible = false,
                             Label = "Dept Worked",
                             ReadOnly = !DeviceSettings.CurrentProfile.HasLaborEntryAllowEditEmployeeDepartment,
                             Actions = new List<FieldAction>
                                       {
                                           new FieldAction("Enter", Properties.Resources.Tool_Enter, EmployeeDeptProceed),
                                           DesktopClient.CreateLookupAction(true, EmployeeDeptLookup),
                                           new FieldAction("Keys", Properties.Resources.Tool_Keyboard, Show_Keyboard) 
                                       },
                                       ContextActions = new List<FieldAction>(),
                         },
                         new Field
                         {
                             Name = "Status",
                             Visible = false,
                             Label = "Status Code",
                             ReadOnly = !DeviceSettings.CurrentProfile.HasLaborEntryAllowEditStatusCode,
                             Actions = new List<FieldAction>
                                       {
                                          new FieldAction("Enter", Properties.Resources.Tool_Enter, StatusProceed),
                                          DesktopClient.CreateLookupAction(true, StatusLookup),
                                          new FieldAction("Keys", Properties.Resources.Tool_Keyboard, Show_Keyboard)
                                       },
                         },
                         new Field
                         {
                             Name = "Comment",
                             ReadOnly = true,
                             Visible = false,
                             Label = "Comment",
                             Actions = new List<FieldAction>(),
                             ContextActions = new List<FieldAction>()
                                              {
                                                  new FieldAction("Comment", DisplayComment, "See Comment")
                                              },
                         },
                         new Field
                         {
                             Name = "QtyCompleted",
                             ReadOnly = false,
                             Visible = false,
                             Label = "Qty Compl",
                             MaxLength = 8,
                             Actions = new List<FieldAction>
                                       {
                                           new FieldAction("Enter", Properties.Resources.Tool_Enter, QuantityCompletedProceed),
                                           new FieldAction("Keys", Properties.Resources.Tool_Keyboard, Show_Keyboard)
                                       },
                         },
                         new Field
                         {
                             Name = "StartDate",
                             ReadOnly = true,
                             Visible = false,
                             Label = "Start Date",
                             MaxLength = 8,
                             Actions = new List<FieldAction>()
                         },
                         new Field
                         {
                             Name = "EndDate",
                             ReadOnly = true,
                             Visible = false,
                             Label = "End Date",
                             MaxLength = 8,
                             Actions = new List<FieldAction>()
                         },
                         new Field
                         {
                             Name = "TotalHours",
                             ReadOnly = true,
                             Visible = false,
                             Label = "Total Hours",
                             Actions = new List<FieldAction>(),
                             ContextActions = new List<FieldAction>()
                                              {
                                                  new FieldAction("DeleteItem", Properties.Resources.DelItem_btn,DeleteRecord, "Delete Record")
                                              },
                         }
                     };

            // Input starts on the employee field, the first entry in the list.
            CurrentField = Fields[0];
        }

        /// <summary>
        /// Added to validate if work ticket was entered directly so it will not show same work ticket when it was selected from lookup afterwards
        /// </summary>
        public override async Task WorkTicketProceedAsync()
        {
            // The message is captured in the catch block and shown after it, so that the await
            // happens outside the handler.
            bool bPopMessage = false;
            String strMessage = string.Empty;
            
            try
            {
                DesktopClient.Announce(true);

                // A false flag means the ticket text was typed and must be matched against
                // _WorkTicketList. A true flag means WorkTicketLookupAsync has already placed the
                // chosen record in _CurrentWorkTicket, so matching is skipped.
                if(!_IsWTValidated){
                    String enteredWT = DesktopClient.activeTextBox.Text.Trim().ToUpper();

                    // The typed text, trimmed and uppercased, is parsed into number and step. The
                    // list values are uppercased for the comparison, so the list's casing does not
                    // affect the match.
                    DataAccess.WorkTicketLookup wt = new DataAccess.WorkTicketLookup(enteredWT, true, DeviceSettings.CurrentCompany.ApplicationModule);
                    List<DelWorkTicketLookup> wtList = _WorkTicketList.Where(wt_match => wt_match.WTNumber.ToUpper() == wt.WTNumber && wt_match.WTStep.ToUpper() == wt.WTStep).ToList();

                    // No record with that number and step is under review, so _CurrentWorkTicket
                    // is left unchanged, the error names the profile's work ticket label, and
                    // input returns to the WorkTicket field.
                    if (wtList.Count == 0)
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error",
                                                                string.Format("{0} {1} not found for review.\n  Enter another {0} or use the lookup function.",
                                                                              DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel, DesktopClient.activeTextBox.Text ));

                        DesktopClient.ActivateInputFor("WorkTicket");
                        return;
                    }
                    else if (wtList.Count == 1)
                    {
                        // Exactly one match identifies the record directly.
                        _CurrentWorkTicket = wtList[0];
                    }
                    else
                    {
                        // Several records share this number and step, so the choice is left to the
                        // lookup. A selection there sets _IsWTValidated and calls back into this
                        // method. The method returns so the fields are filled only once.
                        await WorkTicketLookupAsync();
                        return;
                    }
                }

                DesktopClient.PlaySuccess();
                // Resets the flag so the next typed entry is matched again instead of reusing the
                // previous lookup choice.
                _IsWTValidated = false;
                CurrentField.Value = _CurrentWorkTicket.ToString();
                GetField("WorkCenter").Value = _CurrentWorkTicket.WorkCenter.NullToEmptyString();

                GetField("WorkCenter").Visible = true;
                GetField("ActivityCode").Value = _CurrentWorkTicket.ActivityCode.NullToEmptyString();
                GetField("ActivityCode").Visible = true;
                GetField("DepartmentNo").Value = _CurrentWorkTicket.DepartmentNumber.NullToEmptyString();
                GetField("DepartmentNo").Visible = true;
                GetField("Status").Value = _CurrentWorkTicket.StatusCode.NullToEmptyString();
                GetField("Status").Visible = true;
                // Status is editable only when the record has a track out and the profile allows
                // status edits. For example, a record without a track out stays read-only even
                // when the permission is granted.
                GetField("Status").ReadOnly = !_CurrentWorkTicket.HasTrackOut || !DeviceSettings.CurrentProfile.HasLaborEntryAllowEditStatusCode;
                GetField("Comment").Value = _CurrentWorkTicket.Comment.NullToEmptyString();
                // Visibility follows the profile, but the comment is always read-only here. It can
                // be read through the field's "See Comment" context action.
                GetField("Comment").Visible = DeviceSettings.CurrentProfile.HasLaborEntryAllowEditComment;
                GetField("Comment").ReadOnly = true;
                GetField("StartDate").Value = _CurrentWorkTicket.StartDateTime.NullToEmptyString();
                GetField("StartDate").Visible = true;
                // A record that has not been tracked out shows a blank end date and quantity
                // instead of its stored values.
                GetField("EndDate").Value = _CurrentWorkTicket.HasTrackOut ? _CurrentWorkTicket.EndDateTime.NullToEmptyString() : String.Empty;
                GetField("EndDate").Visible = true;
                // The quantity is formatted with the device's DigitPattern.
                GetField("QtyCompleted").Value = _CurrentWorkTicket.HasTrackOut ? _CurrentWorkTicket.QtyCompleted.ToString(DeviceSettings.DigitPattern) : String.Empty;
                GetField("QtyCompleted").Visible = DeviceSettings.CurrentProfile.HasLaborEntryAllowTrackQtyCompleted;
                // Visibility comes from the profile, while editability depends only on whether the
                // record has a track out.
                GetField("QtyCompleted").ReadOnly = !_CurrentWorkTicket.HasTrackOut;
                // Runs once StartDate and EndDate hold this record's values.
                ComputeTotalHours();
                DesktopClient.SkipFieldFocus = false;
                // Switching to All mode after every field is filled shows the whole record at once
                // instead of one field at a time.
                DesktopClient.CurrentApplication.Mode = ApplicationMode.All;
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborTrackingReviewApplication.WorkTicketProceedAsync",
                                        string.Format("Error raised: {0}", ex.Message), "None");
                bPopMessage = true;
                strMessage = ex.Message;
            }

            if (bPopMessage)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMessage);
            }
        }

        /// <summary>
        /// Shows lookup for worktickets.
        /// </summary>
        public override async Task WorkTicketLookupAsync()
        {
            // Same deferred message-box pattern as WorkTicketProceedAsync.
            bool bPopMsg = false;
            String strMsg = String.Empty;
            try
            {
                var filter = DesktopClient.activeTextBox.FilterText.Trim();
                // An empty filter shows every record under review.
                var refinedWTList = _WorkTicketList;
                if (!String.IsNullOrEmpty(filter))
                {
                    // The key is number, hyphen, step; for example, WTNumber "W100" with WTStep
                    // "20" gives "W100-20". Only the filter is uppercased; the key keeps its
                    // stored casing.
                    refinedWTList = _WorkTicketList.Where(s => (s.WTNumber + "-" + s.WTStep).ContainsOrStartsWith(filter.ToUpper())).ToList();
                }

                // Each row shows the ticket key and ComposeRawDetails text. HIDEME_ID carries the
                // record ID so a selection can be mapped back to the original record.
                var resultList = refinedWTList.Select(w => new
                                                                {
                                                                    Wt = w.WTNumber + "-" + w.WTStep, 
                                                                    RawDetails = ComposeRawDetails(w),
                                                                    HIDEME_ID = w.ID
                                                                });

                var selected = await DesktopClient.ShowLookupAsync("WorkTicket Lookup", null, resultList.ToSortedBindingList());

                if (selected != null)
                {
                    // Maps the chosen row back by ID. If several records share an ID, the first
                    // one in _WorkTicketList wins.
                    _CurrentWorkTicket = _WorkTicketList.FirstOrDefault(wt => wt.ID == selected.HIDEME_ID);
                    DesktopClient.SetInputText(_CurrentWorkTicket.ToString());
                    // Must be set before WorkTicketProceedAsync runs. Otherwise the proceed method
                    // would match the text again, and a ticket with several records would reopen
                    // this lookup instead of loading the chosen one.
                    _IsWTValidated = true;
                    await WorkTicketProceedAsync();
                }
                else
                {
                    // Cancelling leaves _CurrentWorkTicket unchanged and puts input back on the
                    // current field.
                    DesktopClient.ActivateInputFor(CurrentField.Name);
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborTrackingReviewApplication.WorkTicketLookupAsync",
                                        string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync("Error", strMsg);
            }
        }
        /// <summary>
        /// WorkCenterProceedAsync
        /// </summary>
        public override async Task WorkCenterProceedAsync()
        {
            // Same deferred message-box pattern as the other handlers.
            bool bPopMessage = false;
            String strMessage = String.Empty;

            try
            {
                DesktopClient.Announce(true);
               
                var strInputValue = DesktopClient.activeTextBox.Text.Trim();
                var WorkCenterService = new WorkCenterBindingService();

                // Two failure paths follow. A non-empty ErrorDescription reports a problem from
                // the service, and a false BooleanValue means the center is not valid. Either one
                // clears the field and returns before the ticket is touched.
                ResponseSet response = await WorkCenterService.ValidateWorkCenter(strInputValue);

                if (!response.ErrorDescription.Equals(string.Empty))
                {
                    await DesktopClient.ShowMessageBoxAsync(Title, response.ErrorDescription);
                    CurrentField.Value = string.Empty;
                    return;
                }

                if (!response.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Invalid Work Center.");
                    CurrentField.Value = string.Empty;
                    return;
                }

                DesktopClient.PlaySuccess();
                CurrentField.Value = strInputValue;
                // Only a validated center reaches the ticket, and it is set before the activity
                // code is cleared below.
                _CurrentWorkTicket.WorkCenter = strInputValue;

                // The activity code is validated against the work center (see
                // ActivityCodeProceedAsync), so a new work center blanks the activity code on the
                // screen and on the ticket and moves input there, forcing a code valid for the new
                // center.
                CurrentField = GetField("ActivityCode");
                CurrentField.Value = _CurrentWorkTicket.ActivityCode = String.Empty;

                // Runs after both the new work center and the blanked activity code are on
                // _CurrentWorkTicket.
                await UpdateWorkTicketInfoAsync();
                // CurrentField now names ActivityCode, so input moves to the activity code field
                // rather than staying on work center.
                DesktopClient.ActivateInputFor(CurrentField.Name);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborTrackingReviewApplication - WorkCenterProceedAsync",
                                        string.Format("Error raised: {0}", ex.Message), "None");
                
                bPopMessage = true;
                strMessage = ex.Message;
            }
            if (bPopMessage)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMessage);
            }
        }
        public override async Task WorkCenterLookupAsync()
        {
            bool bPopMsg = false;
            String strMsg = String.Empty;
            try
            {
                // The timing covers only the service call, and the time is logged before the
                // lookup dialog opens.
                var stopwatch = System.Diagnostics.Stopwatch.StartNew();

                DesktopClient.LockScreen("Loading... Please wait", true);

                // The text typed so far goes to the service as the lookup filter.
                var WorkCenterService = new WorkCenterBindingService(DesktopClient.activeTextBox.FilterText.Trim());

                var lookupResponse = await WorkCenterService.GetWorkCenterLookup();

                DesktopClient.UnlockScreen();
                
                stopwatch.Stop();

                LogWriterClass.WriteLog("LaborTrackingReviewApplication.WorkCenterLookupAsync",
                                        string.Format("Time to load items: {0}ms", stopwatch.ElapsedMilliseconds),
                                        "None");

                var selected = await DesktopClient.ShowLookupAsync<WorkCenterLookup>("Work Centers", null, lookupResponse.RecordList);

                if (selected != null)
                {
                    // The chosen center goes into the input box and through
                    // WorkCenterProceedAsync, so a lookup choice is validated and applied exactly
                    // like typed text.
                    DesktopClient.SetInputText(selected.WorkCenter);
                    await WorkCenterProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborTrackingReviewApplication.ActivityCodeLookupAsync",
                                        string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
            }
        }

        #region ActivityCode

        /// <summary>
        /// ActivityCodeProceedAsync
        /// </summary>
        public override async Task ActivityCodeProceedAsync()
        {
            // Same deferred message-box pattern as the other handlers.
            bool bPopMessage = false;
            String strMessage = String.Empty;
            try
            {
                DesktopClient.Announce(true);

                var strInputValue = DesktopClient.activeTextBox.Text.Trim();

                var activityCodeService = new ActivityCodeBindingService();

                // The code is validated together with the ticket's current work center, so a code
                // accepted for one center can be rejected for another. This is why a work center
                // change blanks the activity code.
                ResponseSet response = await activityCodeService.ValidateActivityCode(strInputValue,
                                                                                      _CurrentWorkTicket.WorkCenter);

                if (!response.ErrorDescription.Equals(string.Empty))
                {
                    await DesktopClient.ShowMessageBoxAsync(Title, response.ErrorDescription);
                    CurrentField.Value = string.Empty;
                    return;
                }

                if (!response.BooleanValue)
                {
                    // The error uses the profile's activity code label rather than a fixed name.
                    await DesktopClient.ShowMessageBoxAsync("Error", "Invalid " + DeviceSettings.CurrentUser.MFProfile.ActivityCodeFieldLabel + ".");
                    CurrentField.Value = string.Empty;
                    return;
                }

                DesktopClient.PlaySuccess();
                CurrentField.Value = strInputValue;
                // Only a validated code is written onto the ticket.
                _CurrentWorkTicket.ActivityCode = strInputValue;
               
                CurrentField = GetField("TotalHours"); // advance to last field .
                
                // The update runs after the code is stored and before input moves to TotalHours,
                // whose context action offers record deletion.
                await UpdateWorkTicketInfoAsync();
                DesktopClient.ActivateInputFor(CurrentField.Name);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("LaborTrackingReviewApplication.ActivityCodeProceedAsync",
                                        string.Format("Error raised: {0}", ex.Message),
                                        "None");
                bPopMessage = true;
                strMessage = ex.Message;
            }

            if (bPopMessage)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMessage);
            }
        }

        /// <summary>
        /// ActivityCodeLookupAsync
        /// </summary>
        public override async Task ActivityCodeLookupAsync()
        {
            bool bPopMsg = false;
            String strMsg = String.Empty;
            try
            {
                var stopwatch = System.Diagnostics.Stopwatch.StartNew();

                DesktopClient.LockScreen("Loading... Please wait", true);

                // The lookup is filtered both by the typed text and by the ticket's current work
                // center, so it lists only codes for that center.
                var activityCodeService = new ActivityCodeBindingService(DesktopClient.activeTextBox.FilterText.Trim(),_CurrentWorkTicket.WorkCenter);

                var lookupResponse = await activityCodeService.GetActivityCodeLookupItems();

                DesktopClient.UnlockScreen();
                
                stopwatch.Stop();

                LogWriterClass.WriteLog("LaborTrackingReviewApplication.ActivityCodeLookupAsync",
                                        string.Format("Time to load items: {0}ms", stopwatch.ElapsedMilliseconds),
                                        "None");

                // A null profile label gives the lookup an empty title.
                var selected = await DesktopClient.ShowLookupAsync<ActivityCodeLookup>(DeviceSettings.CurrentUser.MFProfile.ActivityCodeFieldLabel??"", null, lookupResponse.RecordList);

                if (selected != null)
                {
                    // The chosen code goes through ActivityCodeProceedAsync, the same validation
                    // path as typed input.
                    DesktopClient.SetInputText(selected.ActivityCode);
                    await ActivityCodeProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog(
                    "LaborTrackingReviewApplication.ActivityCodeLookupAsync",
                                        string.Format("Error raised: {0}", ex.Message), "None");

                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
            }
        }
        #endregion
        /// <summary>
        /// Builds the detail text shown for each row of the work ticket lookup. It has an employee
        /// line, a start line and an end line with no trailing newline.
        /// </summary>
        public override string ComposeRawDetails(DelWorkTicketLookup details)
        {
            String composed = String.Empty;
            // The default lines carry only the label. They remain when a date is missing or cannot
            // be parsed.
            String startLine = String.Format("Start Date: \n");
            String endLine = String.Format("End Date:");

            try
            {
                // When CurrentEmployee.IsEmpty is true the line uses its ToString(); otherwise it
                // shows "LastName, FirstName".
                composed += String.Format("Employee: {0}\n", CurrentEmployee.IsEmpty? CurrentEmployee.ToString() : CurrentEmployee.EmployeeLastName + ", " + CurrentEmployee.EmployeeFirstName);
                if (!string.IsNullOrEmpty(details.StartDateTime))
                {
                    DateTime startTime = DateTime.MinValue;
                    // TryParse uses the current culture. On failure it leaves MinValue, which
                    // keeps the label-only default line.
                    DateTime.TryParse(details.StartDateTime, out startTime);
                    if (startTime != DateTime.MinValue)
                    {
                        startLine = string.Format("Start Date: {0} {1}\n", startTime.ToShortDateString(),
                                                  startTime.ToShortTimeString());
                    }
                }
                
                composed += startLine;

                if (!string.IsNullOrEmpty(details.EndDateTime))
                {
                    DateTime endTime = DateTime.MinValue;
                    DateTime.TryParse(details.EndDateTime, out endTime);
                    if (endTime != DateTime.MinValue)
                    {
                        // The three spaces after "End Date:" make its prefix 12 characters, the
                        // same as "Start Date: ", so both dates line up.
                        endLine = string.Format("End Date:   {0} {1}", endTime.ToShortDateString(),
                                                endTime.ToShortTimeString());
                    }
                }

                composed += endLine;

            }
            catch (Exception)
            {

            }
            // If an exception is thrown, the empty catch lets the method return whatever lines
            // were added before it.
            return composed;
        }
    }
}
