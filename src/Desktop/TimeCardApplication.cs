/*
 * Records clock-in and clock-out times for employees. Init builds an employee-number field and two
 * read-only time fields, hooks field-change and closing handlers, and sets PostUrl. It refuses to
 * run when the company sets payroll time from direct time. Entering or looking up an employee
 * validates the number against the server and fills Start Time and End Time from the returned
 * record. It then offers a Track In or Track Out context action, which posts a
 * PopulateTimeCardRecord through DoTracking and returns to the employee field. PostAsync submits
 * collected data, OpenReviewAsync opens the review flow, and closing unhooks what Init added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Globalization;
using ImageCircle.Forms.Plugin.Abstractions;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Properties;
using Evtetro.WMS.Desktop.Services;
using ExtensionMethod = Evtetro.WMS.Desktop.ExtensionMethod;
using Evtetro.Common;
using System.Diagnostics;
using Newtonsoft.Json;

namespace Evtetro.WMS.Desktop
{
    public class TimeCardApplication : EvtetroApplication
    {
        /// <summary>
        /// Employee returned by the last successful validation; PrepareTrackIn and PrepareTrackOut
        /// read it, so they rely on EmployeeNoProceedAsync having set it first.
        /// </summary>
        protected Employee _Employee;

        /// <summary>
        /// Parameterless constructor for dynamic lookups.
        /// </summary>
        public TimeCardApplication()
            : this("Time Card", "TimeCard", ApplicationMode.OneByOne)
        {
        }

        /// <summary>
        /// Actions starts empty; the buttons are attached per field in CreateInputFields.
        /// </summary>
        public TimeCardApplication(string title, string key, ApplicationMode mode)
            : base(title, key, mode)
        {
            this.Actions = new List<FieldAction>();
        }

        public override async Task Init(string firstField = null, string firstFieldValue = null)
        {
            await base.Init(firstField, firstFieldValue);
            CreateInputFields();

            // Both handlers are detached again in EvtetroApplicationClosing.
            this.OnInputFieldChanged += this.TimeCard_OnInputFieldChanged;
            this.OnEvtetroApplicationClosing += EvtetroApplicationClosing;

            // tranCode=75 is sent with the company's ERP code, or an empty string when that code
            // is null.
            PostUrl = $"Populate/ProceedManufacturingTransactions?tranCode=75&companyCode={ExtensionMethod.NullToEmptyString(DeviceSettings.CurrentCompany.ERPCode)}";

            // Lets the read-only time fields take focus; set back to false on closing.
            DesktopClient.AllowReadonlyFieldFocus = true;

            //check company indicator 
            if(ExtensionMethod.NullToEmptyString(DeviceSettings.CurrentCompany.SetInOutTimeFromDirectTime).ToUpper().Equals("Y"))
            {
                // Reached when the setting, uppercased, equals 'Y'; a null setting reads as empty
                // and does not match. After the message is dismissed, the close is started on a
                // Task.Run worker and Init returns normally.
                await DesktopClient.ShowMessageBoxAsync("Error", "Please disable 'Set Payroll Time From Direct Time' in Manufacturing options before using Time Card.");

                await Task.Run(() =>
                {
                    DesktopClient.CloseCurrentApplication();
                });
            }
        }

       

        /// <summary>
        /// Validates the text in the active box, then either resets the entry on error or shows the
        /// employee's name and the start and end times.
        /// </summary>
        public override async Task EmployeeNoProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                DesktopClient.Announce(true);
                var voEmpNumber = DesktopClient.activeTextBox.Text.Trim();
                var voEmployee = await ValidateEmployeeNumberAsync(voEmpNumber);

                // Server-reported errors are checked first, then a response with no records is
                // treated as an unknown employee; both blank the entry field and leave _Employee
                // unchanged.
                if (voEmployee.ErrorDescription.IsNullOrEmpty() == false)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", voEmployee.ErrorDescription);

                    CurrentField.Value = string.Empty;
                    return;
                }

                //check employee number
                if (voEmployee.RecordList == null || voEmployee.RecordList.Count == 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Employee not found.");

                    CurrentField.Value = string.Empty;
                    return;
                }

                DesktopClient.PlaySuccess();

                // Only the first record is used if several come back.
                _Employee = voEmployee.RecordList.First();

                //show and populate employee name
                CurrentField.Value = _Employee.EmployeeLastName + ", " + _Employee.EmployeeFirstName;

                // The name was just written into the employee field. From here CurrentField is
                // EndTime, and its context actions are cleared so repeated entries never stack
                // more than one TrackInOut action.
                CurrentField = GetField("EndTime");
                CurrentField.ContextActions.Clear();

                //set start and end time
                if (_Employee.StartDate.IsNullOrEmpty())
                {
                    // An empty StartDate means no open clock-in: Start Time becomes now in en-US
                    // format, End Time stays blank and the action is Track In. Otherwise Start
                    // Time is the server's StartDate, End Time is now, and the action is Track
                    // Out.
                    GetField("StartTime").Value = DateTime.Now.ToString(new CultureInfo("en-US").DateTimeFormat);

                    CurrentField.Value = string.Empty;

                    CurrentField.ContextActions.Add(new FieldAction("TrackInOut", PrepareTrackIn, "Track In"));
                }
                else
                {
                    GetField("StartTime").Value = _Employee.StartDate;
                    CurrentField.Value = DateTime.Now.ToString(new CultureInfo("en-US").DateTimeFormat);

                    CurrentField.ContextActions.Add(new FieldAction("TrackInOut", PrepareTrackOut, "Track Out"));
                }

                //show the fields                    
                GetField("EmployeeName").Visible = true;
                GetField("StartTime").Visible = true;
                CurrentField.Visible = true;
                
                DesktopClient.ActivateInputFor(CurrentField);
            }
            catch (Exception ex)
            {
                // The exception is logged, and its message is shown after the catch in a box
                // titled with the application title.
                Evtetro.Common.LogWriterClass.WriteLog("TimeCardApplication.EmployeeNoProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");

                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg == true)
            {
                await DesktopClient.ShowMessageBoxAsync($"{this.Title} Error", strMsg);
            }
        }

        /// <summary>
        /// Locks the screen while the employee list loads, logs the load time in milliseconds, and
        /// feeds the chosen entry into EmployeeNoProceedAsync for the same validation as typed
        /// input.
        /// </summary>
        public override async Task EmployeeNoLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                #region PerfTest
                Stopwatch timer = Stopwatch.StartNew();
                #endregion
                
                DesktopClient.LockScreen("Loading... Please wait");
                // The trimmed FilterText of the active box is passed to the binding service.
                var svcRefrence = new EmployeeBindingService(DesktopClient.activeTextBox.FilterText.Trim());
                var result = await svcRefrence.GetEmployeeLookup();

                DesktopClient.UnlockScreen();

                #region PerfTest
                timer.Stop();
                LogWriterClass.WriteLog("TimeCardApplication.EmployeeNumberLookupAsync", string.Format("Time to load items: {0}ms", timer.ElapsedMilliseconds), "None");
                #endregion

                // Each row shows 'Last, First'; HIDEME_EmployeeNo holds the employee's ToString()
                // text, which is put in the input box for validation.
                var loookupresult = await DesktopClient.ShowLookupAsync("Employees", null, result.RecordList.Select(i => new { EmployeeName = i.EmployeeLastName + ", " + i.EmployeeFirstName, HIDEME_EmployeeNo = i.ToString() }));
                // A cancelled lookup returns null and leaves the entry as it was.
                if (loookupresult != null)
                {
                    DesktopClient.SetInputText(loookupresult.HIDEME_EmployeeNo);
                    await EmployeeNoProceedAsync();
                }
            }
            catch (Exception ex)
            {
                Evtetro.Common.LogWriterClass.WriteLog("TimeCardApplication.EmployeeNoLookupAsync", string.Format("Error raised: {0}", ex.Message), "None");

                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg == true)
            {
                await DesktopClient.ShowMessageBoxAsync($"{this.Title} Error", strMsg);
            }
        }

        /// <summary>
        /// Asks for confirmation first; No clears the current field and returns without calling the
        /// server.
        /// </summary>
        public override async Task PostAsync()
        {
            var doClear = await DesktopClient.ShowMessageBoxAsync("Confirmation", "Do you want to submit the tracking data you have collected to the server?", true);

            if (doClear == DialogResult.No)
            {
                DesktopClient.ActivateInputFor(CurrentField.Name,"");
                CurrentField.Value = string.Empty;
                DesktopClient.SetInputText(string.Empty);

                return;
            }
            // Posts to the PostUrl built in Init. A false BooleanValue shows the server's message;
            // a positive Int32Value hands off to CheckTranStatus with the TimeCard code; zero
            // means nothing was collected.
            var voResult = await DesktopClient.GetJsonAsync<ResponseSet>(this.PostUrl, lockScreen: true);

            if (voResult is null == false)
            {
                if (voResult.BooleanValue == false)
                {
                    await DesktopClient.ShowMessageBoxAsync("Server Error", $"The server returned this message while trying to submit your collected data:\n{voResult.ErrorDescription}");
                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                }
                else
                {
                    if (voResult.Int32Value > 0)
                    {
                        await CheckTranStatus(ExtensionMethod.TransactionCode.TimeCard, $"Collected data was sent to be imported. Press OK to continue or Results to see order status.");
                    }
                    else
                    {
                        await DesktopClient.ShowMessageBoxAsync("No Data", $"You must specify Tracking before submitting to the server.");
                    }
                }
            }

            // Every path that reached the server, a null result included, ends back on a cleared
            // EmployeeNo field.
            this.AdjustVisibleFields("EmployeeNo");
            DesktopClient.ActivateInputFor("EmployeeNo","");
            CurrentField.Value = string.Empty;
            DesktopClient.SetInputText(string.Empty);
        }

        /// <summary>
        /// Clears the entry before switching to the TimeCardReview flow; failures are logged and
        /// shown.
        /// </summary>
        public override async Task OpenReviewAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                CurrentField.Value = "";
                DesktopClient.activeTextBox.Text = "";

                DesktopClient.RunApplication(ExtensionMethod.ApplicationFlow.TimeCardReview, "","");
            }
            catch (Exception ex)
            {
                Evtetro.Common.LogWriterClass.WriteLog("TimeCard - OpenReviewAsync", string.Format("Error raised: {0}", ex.Message), "None");

                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg == true)
            {
                await DesktopClient.ShowMessageBoxAsync($"{this.Title} Error", strMsg);
            }
        }

        /// <summary>
        /// EmployeeNo is the only editable and initially visible field; Start Time and End Time
        /// stay hidden and read-only until an employee is validated.
        /// </summary>
        private void CreateInputFields()
        {
            Fields = new List<Field>
            {
                new Field
                {
                    Name = "EmployeeNo",
                    ReadOnly = false,
                    Visible = true,
                    Label = "Employee",
                    ReadString = "employee number",
                    Actions = new List<FieldAction>
                    {
                        new FieldAction("Enter", Resources.Tool_Enter, this.EmployeeNoProceed, string.Empty),

                        //add lookup button if profile has access to employee number lookup
                        DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupEmployeeNumber, 
                            this.EmployeeNoLookup),

                        DesktopClient.CreateSubmitAction(this.Post, DeviceSettings.CurrentProfile.HasTimeCardEnableSendButton),

                        new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard, string.Empty)
                    },
                    ContextActions = new List<FieldAction>
                    {
                        new FieldAction("Review", Resources.Review_btn, this.OpenReview, string.Empty),
                    }
                },
                new Field
                {
                    Name = "StartTime",
                    ReadOnly = true,
                    Visible = false,
                    Label = "Start Time",
                    Actions = new List<FieldAction>()
                },
                 new Field
                {
                    Name = "EndTime",
                    ReadOnly = true,
                    Visible = false,
                    Label = "End Time",
                    Actions = new List<FieldAction>()
                }


                };

            // Without review permission the Review context action is removed from every field.
            // CurrentField then starts at EmployeeNo.
            if (!DeviceSettings.CurrentProfile.HasTimeCardAllowReview)
            {
                Fields.ForEach(f =>
                {
                    f.ContextActions.RemoveAll(a => a.Name.Equals("Review"));
                  });
            }

            CurrentField = Fields[0];
        }

        /// <summary>
        /// Builds the validation URL from the employee number, company ERP code, user code and
        /// application module. Any exception is logged and the freshly constructed Lookup is
        /// returned instead, so callers do not receive the exception.
        /// </summary>
        private async Task<Lookup<Employee>> ValidateEmployeeNumberAsync(string employeeNo)
        {
            Lookup<Employee> oResult = new Lookup<Employee>();

            try
            {
                oResult = await DesktopClient.GetJsonAsync<Lookup<Employee>>($"{ExtensionMethod.ApplicationFlow.TimeCard}/ValidateEmployeeNumber?employeeNo={employeeNo}&companyCode={DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()}&userID={DeviceSettings.CurrentUser.UserCode}&appModule={ DeviceSettings.CurrentCompany.ApplicationModule}", "Please wait. Validating  employee...", true);
            }
            catch (Exception ex)
            {
                Evtetro.Common.LogWriterClass.WriteLog("TimeCardApplication.ValidateEmployeeNumberAsync", string.Format("Error raised: {0}", ex.Message), "None");
            }

            return oResult;
        }

        /// <summary>
        /// Track In sends the Start Time shown when the employee was entered, not the time of the
        /// button press, with an empty end date and auto-send off.
        /// </summary>
        private void PrepareTrackIn()
        {
            var voPopulate = new PopulateTimeCardRecord()
            {
                MasUserID = DeviceSettings.CurrentUser.UserCode,
                DeviceID = DeviceSettings.DeviceId,
                EmployeeNumber = _Employee.EmployeeNumber,
                DepartmentNumber = _Employee.DepartmentNumber,
                StartDate = GetField("StartTime").Value,
                EndDate = string.Empty,
                EnableAutoSend = false
            };
            
            this.DoTracking(voPopulate);
        }
        
        /// <summary>
        /// Track Out keeps the server's start date and stamps the end date at the moment of the
        /// press in en-US format; auto-send follows the profile's HasTimeCardAutoSend.
        /// </summary>
        private void PrepareTrackOut()
        {
            var voPopulate = new PopulateTimeCardRecord()
            {
                MasUserID = DeviceSettings.CurrentUser.UserCode,
                DeviceID = DeviceSettings.DeviceId,
                EmployeeNumber = _Employee.EmployeeNumber,
                DepartmentNumber = _Employee.DepartmentNumber,
                StartDate = _Employee.StartDate,
                EndDate = DateTime.Now.ToString(new CultureInfo("en-US").DateTimeFormat),                
                EnableAutoSend = DeviceSettings.CurrentProfile.HasTimeCardAutoSend
            };

            this.DoTracking(voPopulate);
        }
        
        /// <summary>
        /// async void, so callers cannot await it. A null result, or a false BooleanValue with a
        /// description, shows an error and refocuses the current field. Success plays a sound and
        /// returns to a cleared EmployeeNo field. Exceptions are caught and dropped without a
        /// message.
        /// </summary>
        private async void DoTracking(PopulateTimeCardRecord populateRecord)
        {
            try
            {
                                
                // Posts the record to the TimeCard route with the current company code.
                var result = await DesktopClient.PostJsonResponseSetAsync($"{ExtensionMethod.ApplicationFlow.TimeCard}/PostPopulateTimeCardTransaction?companyCode={DeviceSettings.CurrentCompanyCode}",
                                                                             populateRecord, "Please wait while creating tracking record...");

                //API ultimately recurred error
                if (result == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "There was a communication error to the server.  Please try again.");
                    DesktopClient.ActivateInputFor(CurrentField.Name,"");
                    return;
                }

                if (result.BooleanValue == false && !string.IsNullOrEmpty(result.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", result.ErrorDescription);
                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                    return;
                }

                DesktopClient.PlaySuccess();

                CurrentField = GetField("EmployeeNo");
                this.AdjustVisibleFields(CurrentField);
                CurrentField.Value = "";
                DesktopClient.ActivateInputFor(CurrentField.Name,"");                
            }
            catch (Exception)
            {            
            }
          
        }

        /// <summary>
        /// Acts only when the requested field sits at or before the current one in Fields. For
        /// example, EndTime (index 2) to EmployeeNo (index 0) gives 2 &gt;= 0 and resets the entry,
        /// while moving forward is ignored. Only EmployeeNo is handled.
        /// </summary>
        private void TimeCard_OnInputFieldChanged(object sender, FieldChangedEventArgs e)
        {
            if (Fields.IndexOf(e.CurrentField) >= Fields.IndexOf(e.RequestedField))
            {
                switch (e.RequestedField.Name)
                {
                    case "EmployeeNo":

                        CurrentField = GetField("EmployeeNo");
                        AdjustVisibleFields("EmployeeNo");
                        CurrentField.Value = "";                        
                        DesktopClient.ActivateInputFor(CurrentField.Name,"");
                        break;
                }
            }
        }
        /// <summary>
        /// Undoes Init: detaches both handlers and turns read-only field focus off again.
        /// </summary>
        public override void EvtetroApplicationClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.OnEvtetroApplicationClosing -= EvtetroApplicationClosing;
            this.OnInputFieldChanged -= this.TimeCard_OnInputFieldChanged;
            DesktopClient.AllowReadonlyFieldFocus = false;
        }
    }
}
