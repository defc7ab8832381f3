/*
 * Lets a user choose an employee with a pending time-card record, view and edit its start and end
 * date and time, recompute hours worked, and then either save the change to the server or delete
 * the record. Init calls GetEmployeesForReview, which loads ReviewEmployeeRepository.Employees
 * through _service, builds the input fields and opens the employee lookup. EmployeeNoProceedAsync
 * or EmployeeNoLookupAsync then sets CurrentDeleteEmployee. Each date or time handler checks its
 * input, writes the value onto that record, calls ComputeTotalHours and, on success, calls
 * UpdateEmployeeDateTimeAsync. CurrentDeleteEmployee and _totalHoursWorked are state shared
 * between these calls, and the event handlers subscribed in Init are removed again in
 * EvtetroApplicationClosing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Evtetro.Common;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Repositories;
using Evtetro.WMS.Desktop.Services;
using Evtetro.WMS.Desktop.Services.ReviewItemsService;

namespace Evtetro.WMS.Desktop
{
	/// <summary>
	/// Every date, time and total handler dereferences CurrentDeleteEmployee, so those handlers
	/// assume an employee has already been chosen through EmployeeNoProceedAsync or
	/// EmployeeNoLookupAsync.
	/// </summary>
	public class TimeCardReviewApplication : EvtetroApplication
	{
		#region "Member variables"

		/// <summary>
		/// Supplies the list of employees that have pending time cards; GetEmployeesForReview is
		/// its only caller here.
		/// </summary>
		protected ReviewEmployeeService _service;
		/// <summary>
		/// Used only by DeleteRecordAsync to remove the selected employee's time-card record.
		/// </summary>
		protected DeleteService _deleteService;
		/// <summary>
		/// Written by ComputeTotalHours and read by DisplayTotalHours, so the computation must run
		/// before the display.
		/// </summary>
		protected TimeSpan _totalHoursWorked;

		#endregion

		#region "Constructor"

		/// <summary>
		/// Creates both services; the date and time fields are shown later by DisplayDateTime
		/// instead of through scan-each.
		/// </summary>
		public TimeCardReviewApplication()
			: base("Time Card Review", "TimeCardReview", ApplicationMode.OneByOne)
		{
			_service = new ReviewEmployeeService();
			_deleteService = new DeleteService();
			ShowsScanEach = false;
			Actions = new List<FieldAction>();
		}

		/// <summary>
		/// This constructor leaves _service and _deleteService unassigned, so a subclass using it
		/// must assign both before Init runs.
		/// </summary>
		public TimeCardReviewApplication(string title, string key, ApplicationMode mode)
			: base(title, key, mode)
		{
		}

		#endregion

		#region "Public methods"

		/// <summary>
		/// Build fields
		/// </summary>
		/// <param name="firstField">Current field name</param>
		/// <param name="firstFieldValue">Current field value</param>
		/// <returns></returns>
		public override async Task Init(string firstField = null, string firstFieldValue = null)
		{
		    // Fields are cleared first because GetEmployeesForReview rebuilds them; the handlers
		    // are attached only after the load finishes.
		    try
			{
				//clear input fields
				Fields.Clear();

				//await retrieval of data
				await GetEmployeesForReview();

				//set event handler
				OnInputFieldChanged += TimeCardReview_OnInputFieldChanged;

                // On application closing event handler
                OnEvtetroApplicationClosing += EvtetroApplicationClosing;

                // Lets the read-only TotalHours field take focus, which ComputeTotalHours does
                // after each computation; EvtetroApplicationClosing sets this back to false.
                DesktopClient.AllowReadonlyFieldFocus = true;
		    }
            catch (Exception ex)
            {
				// Any failure while loading is logged and shown, and then the application closes
				// instead of staying open with partial fields.
				Console.WriteLine(ex.Message);
				LogWriterClass.WriteLog("TimeCardReviewApplication.Init", $"Error raised: {ex.Message}");
				await DesktopClient.ShowMessageBoxAsync(Title + " Error", ex.Message);
				DesktopClient.CloseCurrentApplication();
			}
		}

		
		public override void DoPrint()
		{
			//Do nothing
		}

		/// <summary>
		/// Handles Sumit from Employee Number Text Box
		/// </summary>
		/// <returns></returns>
		public override async Task EmployeeNoProceedAsync()
		{
			DesktopClient.Announce(true);
			// The input is trimmed and upper-cased; if it equals the number of the employee
			// already selected, the repository search is skipped and only the display is
			// refreshed.
			var value = DesktopClient.activeTextBox.Text.Trim().ToUpper();

			if (CurrentDeleteEmployee == null || CurrentDeleteEmployee.EmployeeNumber != value)
			{
				// Constructing Employee can throw ArgumentException; the catch below reports that
				// as "Employee not found".
				try
				{
					//get the first or null existing employee
					var employee = new Employee(value, false);

					//check if employee already has pending time card
					var employees = ReviewEmployeeRepository.Employees.Where(i => i.EmployeeNumber.ToUpper() == employee.EmployeeNumber).ToList();

					// No exact match in the loaded list: the user is told and focus returns to the
					// employee field.
					if (employees.Count == 0)
					{
						await DesktopClient.ShowMessageBoxAsync("Error", string.Format("Employee {0} not found for review.\n  Enter another employee code or use the lookup function.", DesktopClient.activeTextBox.Text));
						DesktopClient.ActivateInputFor("EmployeeNo");
						return;
					}

					// One exact match is selected directly. Several matches, such as one employee
					// with more than one pending card, open a lookup so the user picks one record.
					if (employees.Count == 1)
						CurrentDeleteEmployee = employees[0];

					else
					{
						// The lookup is filtered with ContainsOrStartsWith over the whole
						// repository, so it can list rows outside the exact matches. Picking one
						// of those fails the ID match below and returns focus without a selection.
						var selected =
                            await
								DesktopClient.ShowLookupAsync("Employee Lookup", null,
									ReviewEmployeeRepository.Employees
										.ToList()
										.Where(s => s.EmployeeNumber.ToUpper().ContainsOrStartsWith(employee.EmployeeNumber.ToUpper()))
										.Select(s => new TimeCardRow<string, string, string, string>(s.EmployeeLastName + ", " + s.EmployeeFirstName,
											ComposeRawDetails(s),
											s.ID,
											s.EmployeeNumber))
										.ToSortedBindingList());
						 
						if (selected != null)
						{
							// Puts the chosen employee number back into the text box, so the
							// displayed text matches the selected record.
							DesktopClient.SetInputText(selected.HIDEME_EmployeeNo);
							var employeeLookup = employees.FirstOrDefault(i => i.ID == selected.ID);
							if (employeeLookup != null) CurrentDeleteEmployee = employeeLookup;
							else
							{
								DesktopClient.ActivateInputFor(CurrentField.Name);
								return;
							}
						}
						else
						{
							// A cancelled lookup keeps the previous selection and returns focus to
							// the current field.
							DesktopClient.ActivateInputFor(CurrentField.Name);
							return;
						}
					}
				}
				catch (ArgumentException)
				{
					await DesktopClient.ShowMessageBoxAsync("Error", "Employee not found.");
					DesktopClient.ActivateInputFor("EmployeeNo");
					return;
				}
			}
			
			//if we get this far, EmployeeNo is a valid entry
			DesktopClient.PlaySuccess();

			//set display
			CurrentField = GetField("EmployeeNo");
			// After selection the field shows "Last, First" instead of the number.
			CurrentField.Value = CurrentDeleteEmployee.EmployeeLastName + ", " + CurrentDeleteEmployee.EmployeeFirstName;

			//display and compute
			DisplayDateTime();
			// The result is ignored here: a record without a track-out still shows its dates, and
			// its total simply stays uncomputed.
			await ComputeTotalHours();

			//next field 
			CurrentField = GetField("TotalHours");
			// Focus moves to TotalHours, where the delete context action is available.
			DesktopClient.ActivateInputFor(CurrentField.Name);
		}

		/// <summary>
		/// Retrieve employee info
		/// </summary>
		/// <returns></returns>
		public override async Task EmployeeNoLookupAsync()
		{
			// Errors are captured in these locals and shown after the try block, the same pattern
			// the other handlers use.
			bool bPopMsg = false;
			string strMsg = string.Empty;
			
			try
			{
				var grouped = ReviewEmployeeRepository.Employees.ToList();
				// An empty filter lists every loaded employee; otherwise numbers are matched
				// case-insensitively with ContainsOrStartsWith.
				var filter = DesktopClient.activeTextBox.FilterText.Trim();

				if (!string.IsNullOrEmpty(filter))
				{
					grouped = ReviewEmployeeRepository.Employees.ToList().Where(i => i.EmployeeNumber.ToUpper().ContainsOrStartsWith(filter.ToUpper())).ToList();
				}

				// Each row carries the display name, the two-line date text from
				// ComposeRawDetails, the record ID used to resolve the selection, and the employee
				// number.
				var options = grouped.Select(s => new TimeCardRow<string, string, string, string>(s.EmployeeLastName + ", " + s.EmployeeFirstName,
					ComposeRawDetails(s),
					s.ID,
					s.EmployeeNumber));

				var selected =
                    await
						DesktopClient.ShowLookupAsync("Employee Lookup", null,
							options.ToSortedBindingList());

				if (selected != null)
				{
					//Empolyee is found.
					DesktopClient.SetInputText(selected.HIDEME_EmployeeNo);
					// The selection is resolved by ID. If no row matches, CurrentDeleteEmployee is
					// left as it was, and EmployeeNoProceedAsync searches again from the text set
					// above.
					var employeeLookup = grouped.FirstOrDefault(i => i.ID == selected.ID);
					if (employeeLookup != null) CurrentDeleteEmployee = employeeLookup;
					// Because CurrentDeleteEmployee now holds the chosen record,
					// EmployeeNoProceedAsync skips its search whenever the trimmed, upper-cased
					// text equals that record's number.
					await EmployeeNoProceedAsync();
				}
				else
				{
					DesktopClient.ActivateInputFor(CurrentField.Name);
				}
			}
			catch (Exception ex)
			{
				bPopMsg = true;
				strMsg = ex.Message;
			}

			if (bPopMsg)
			{
				await DesktopClient.ShowMessageBoxAsync("Error", strMsg);
			}
		}

		/// <summary>
		/// Handles Proceed from Start Date Text Box
		/// </summary>
		/// <returns></returns>
		public override async Task StartDateProceedAsync()
		{
			bool bPopMsg = false;
			string strMsg = string.Empty;
			
			try
			{
				// StringToShortDateFormatted returns DateTime.MinValue for input it rejects, and
				// that is the only failure check made here.
				var bitspectedinput = DesktopClient.activeTextBox.Text.Trim();

				//Convert the entered date to default date time format.
				DateTime returntime = bitspectedinput.StringToShortDateFormatted();

				//if its an entry, format should be shortdates
				if (returntime.Equals(DateTime.MinValue))
				{
					await DesktopClient.ShowMessageBoxAsync("Error", "Entered date is incorrect. Please enter date in MMDDYYYY format.");
					//clear text
					CurrentField.Value = string.Empty;
					return;
				}

				//if we get this far, it should be a valid entry
				CurrentField.Value = returntime.ToShortDateString();
				// Only StartDate is changed here; StartDateTime, used for display and for the
				// server update, is read back from the record afterwards.
				CurrentDeleteEmployee.StartDate = returntime;

				//display date and time
				DisplayDateTime();

                // The change is sent to the server only when ComputeTotalHours succeeds; otherwise
                // focus stays on this field for another entry.
                if ((await ComputeTotalHours()))
				{
					await UpdateEmployeeDateTimeAsync();
				}
                else
                    DesktopClient.ActivateInputFor(CurrentField);
			}
			catch (Exception ex)
			{
				LogWriterClass.WriteLog("TimeCardReviewApplication.StartDateProceedAsync", $"Error raised: {ex.Message}");
				bPopMsg = true;
				strMsg = ex.Message;
			}

			if (bPopMsg)
			{
				await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
			}
		}

		/// <summary>
		/// Handles Proceed from Start Time Text Box
		/// </summary>
		/// <returns></returns>
		public override async Task StartTimeProceedAsync()
		{
			bool bPopMsg = false;
			string strMsg = string.Empty;
			
			try
			{
				var bitspectedinput = DesktopClient.activeTextBox.Text.Trim();
				TimeSpan cardInTime;

				// Exactly four characters are required, so "830" is rejected; a four-character
				// value whose converted string does not parse as a TimeSpan is rejected next.
				if (bitspectedinput.Length != 4)
				{
					await DesktopClient.ShowMessageBoxAsync("Error", "Please enter time in HHMM format.");
					//clear text
					CurrentField.Value = string.Empty;
					return;
				}

                if (!TimeSpan.TryParse(bitspectedinput.ConvertStringToTimeFormat(), out cardInTime))
				{
					await DesktopClient.ShowMessageBoxAsync("Error", "Entered value is not recognized as a valid time.");
					//clear text
					CurrentField.Value = string.Empty;
					return;
				}

				//if we get this far, it should be a valid entry
				CurrentDeleteEmployee.StartTime = cardInTime;
                // The field shows the time read back from StartDateTime, which confirms the value
                // the record now holds.
                CurrentField.Value = CurrentDeleteEmployee.StartDateTime.StringToShortTime();

				//display date and time
				DisplayDateTime();

				if ((await ComputeTotalHours()))
				{
					await UpdateEmployeeDateTimeAsync();
				}
				else
					DesktopClient.ActivateInputFor(CurrentField);
			}
			catch (Exception ex)
			{
				LogWriterClass.WriteLog("TimeCardReviewApplication.StartTimeProceedAsync", $"Error raised: {ex.Message}");
				bPopMsg = true;
				strMsg = ex.Message;
			}
			
			if (bPopMsg)
			{
				await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
			}

		}

		/// <summary>
		/// Handles Proceed from End Date Text Box
		/// </summary>
		/// <returns></returns>
		public override async Task EndDateProceedAsync()
		{
			bool bPopMsg = false;
			string strMsg = string.Empty;
			
			try
			{
				var bitspectedinput = DesktopClient.activeTextBox.Text.Trim();

				//Convert the entered date to default date time format.
				DateTime returntime = bitspectedinput.StringToShortDateFormatted();

				//if its an entry, format should be shortdates
				if (returntime.Equals(DateTime.MinValue))
				{
					await DesktopClient.ShowMessageBoxAsync("Error", "Entered date is incorrect. Please enter date in MMDDYYYY format.");
					//clear text
					CurrentField.Value = string.Empty;
					return;
				}

				//check the date and time
				var timein = new DateTime(CurrentDeleteEmployee.StartDate.Year, CurrentDeleteEmployee.StartDate.Month, CurrentDeleteEmployee.StartDate.Day);
				var compare = timein.CompareTo(returntime);

				// An end date on an earlier day than the start is rejected and the field is
				// cleared.
				if (compare > 0)
				{
					await DesktopClient.ShowMessageBoxAsync("Error", string.Format("Entered END date <{0}> is earlier than START date <{1}>!", returntime, CurrentDeleteEmployee.StartDateTime));
					//clear text
					CurrentField.Value = string.Empty;
					return;
				}
				
				// When the end date is the same day, it is stored and focus moves to EndTime
				// without recomputing or saving, so the end time is checked against the start in
				// EndTimeProceedAsync first.
				if (compare == 0)
				{
					//Put the date at the output field if both dates are same, prompt for time
					CurrentField.Value = returntime.ToShortDateString();
					CurrentDeleteEmployee.EndDate = returntime;
					CurrentField = GetField("EndTime");
					DesktopClient.ActivateInputFor(CurrentField);
					return;
				}

				//ok, we got this far, hence it should be a valid entry
				CurrentField.Value = returntime.ToShortDateString();
				CurrentDeleteEmployee.EndDate = returntime;
				
				//display date and time
				DisplayDateTime();

				//compute hrs
				if ((await ComputeTotalHours()))
				{
					await UpdateEmployeeDateTimeAsync();
				}
				else
					DesktopClient.ActivateInputFor(CurrentField);
			}
			catch (Exception ex)
			{
				LogWriterClass.WriteLog("TimeCardReviewApplication.EndDateProceedAsync", $"Error raised: {ex.Message}");
				bPopMsg = true;
				strMsg = ex.Message;
			}
			
			if (bPopMsg)
			{
				await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
			}
		}

		/// <summary>
		/// Handles Proceed from END Time Text Box
		/// </summary>
		/// <returns></returns>
		public override async Task EndTimeProceedAsync()
		{
			bool bPopMsg = false;
			string strMsg = string.Empty;
			
			try
			{
				var bitspectedinput = DesktopClient.activeTextBox.Text.Trim();
				TimeSpan cardOutTime;

				// Uses the same four-character HHMM check as StartTimeProceedAsync.
				if (bitspectedinput.Length != 4)
				{
					await DesktopClient.ShowMessageBoxAsync("Error", "Please enter time in HHMM format.");
					//clear text
					CurrentField.Value = string.Empty;
					return;
				}

                if (!TimeSpan.TryParse(bitspectedinput.ConvertStringToTimeFormat(), out cardOutTime))
				{
					await DesktopClient.ShowMessageBoxAsync("Error", "Entered value is not recognized as a valid time.");
					//clear text
					CurrentField.Value = string.Empty;
					return;
				}

				// StartDateTime is a US-format string. A FormatException here is caught below and
				// shown in a message box.
				var timein = DateTime.Parse(CurrentDeleteEmployee.StartDateTime, new System.Globalization.CultureInfo("en-US"));
				// The end moment is built from EndDate's date plus the entered hours and minutes,
				// with seconds set to zero.
				var timeout = new DateTime(CurrentDeleteEmployee.EndDate.Year, CurrentDeleteEmployee.EndDate.Month, CurrentDeleteEmployee.EndDate.Day, cardOutTime.Hours, cardOutTime.Minutes, 0);

				// For example, a start of 03/05 22:00 with an end date of 03/05 and "2130" is
				// rejected; the same time with an end date of 03/06 passes.
				if (timein.CompareTo(timeout) > 0)
				{
					await DesktopClient.ShowMessageBoxAsync("Error", string.Format("Entered END time <{0}> is earlier than START time <{1}>!", timeout, timein));
					//clear text
					CurrentField.Value = string.Empty;
					return;
				}

				//if we get this far, it should be a valid entry
				CurrentDeleteEmployee.EndTime = cardOutTime;
                CurrentField.Value = CurrentDeleteEmployee.EndDateTime.StringToShortTime();

				//display date and time
				DisplayDateTime();

                if ((await ComputeTotalHours()))
                {
                    await UpdateEmployeeDateTimeAsync();
                }
                else
                    DesktopClient.ActivateInputFor(CurrentField);
			}
			catch (Exception ex)
			{
				LogWriterClass.WriteLog("TimeCardReviewApplication.EndTimeProceedAsync", $"Error raised: {ex.Message}");
				bPopMsg = true;
				strMsg = ex.Message;
			}
			
			if (bPopMsg)
			{
				await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
			}
		}
		
		/// <summary>
		/// Compose RAW details
		/// </summary>
		/// <param name="details">Data entity containing original data</param>
		/// <returns></returns>
		public string ComposeRawDetails(DelEmployeeLookup details)
		{
			// Builds the lookup's two-line text "Start Date: …\nEnd Date: …". An empty or
			// unparsable value leaves its label without a value, and an exception returns whatever
			// has been built so far.
			string strResult = string.Empty;
			string strStart = string.Format("Start Date: \n");
			string strEnd = string.Format("End Date:");

			try
			{
				if (!string.IsNullOrEmpty(details.StartDateTime))
				{
					var dStart = DateTime.MinValue;
					// A failed parse leaves dStart at DateTime.MinValue, so the default label is
					// kept.
					DateTime.TryParse(details.StartDateTime, new System.Globalization.CultureInfo("en-US"), System.Globalization.DateTimeStyles.None, out dStart);

					//start time
					if (dStart != DateTime.MinValue)
						strStart = string.Format("Start Date: {0} {1}\n", dStart.ToShortDateString(), dStart.ToShortTimeString());
				}

				//line 1
				strResult += strStart;

				//line 2
				if (!string.IsNullOrEmpty(details.EndDateTime))
				{
					var dEnd = DateTime.MinValue;
					DateTime.TryParse(details.EndDateTime, new System.Globalization.CultureInfo("en-US"), System.Globalization.DateTimeStyles.None, out dEnd);

					if (dEnd != DateTime.MinValue)
						strEnd = string.Format("End Date: {0} {1}", dEnd.ToShortDateString(), dEnd.ToShortTimeString());
				}

				//line 2
				strResult += strEnd;
			}
			catch (Exception)
			{
			}

			return strResult;
		}

		#endregion

		#region "Private methods"

		/// <summary>
		/// Field order matters: TimeCardReview_OnInputFieldChanged compares list positions to tell
		/// forward moves from backward ones.
		/// </summary>
		private void CreateInputFields()
		{
			Fields.Clear();

			// Only EmployeeNo starts visible, and DisplayDateTime reveals the rest. The MaxLength
			// values match the eight-digit MMDDYYYY dates and four-digit HHMM times, and the
			// employee lookup action depends on the user profile's AllowLookupEmployeeNumber.
			Fields = new List<Field>
			{
				new Field
				{
					Name = "EmployeeNo",
					ReadOnly = false,
					Visible = true,
					Label = "Employee",
					MaxLength = 10,
					NeedPadding0 = true,
					ReadString = "employee number",
					Actions = new List<FieldAction>
					{
						new FieldAction("Enter", Properties.Resources.Tool_Enter, EmployeeNoProceed),
						DesktopClient.CreateLookupAction(
							DeviceSettings.CurrentUser.MFProfile.AllowLookupEmployeeNumber,
							EmployeeNoLookup),
						new FieldAction("Keys", Properties.Resources.Tool_Keyboard, Show_Keyboard)
					}
				},
				new Field
				{
					Name = "StartDate",
					ReadOnly = false,
					Visible = false,
					Label = "Start Date",
					MaxLength = 8,
					Actions = new List<FieldAction>
					{
						new FieldAction("Enter", Properties.Resources.Tool_Enter, StartDateProceed),
						new FieldAction("Keys", Properties.Resources.Tool_Keyboard, Show_Keyboard)
					}
				},
				new Field
				{
					Name = "StartTime",
					ReadOnly = false,
					Visible = false,
					Label = "Start Time",
					MaxLength = 4,
					Actions = new List<FieldAction>
					{
						new FieldAction("Enter", Properties.Resources.Tool_Enter, StartTimeProceed),
						new FieldAction("Keys", Properties.Resources.Tool_Keyboard, Show_Keyboard)
					}
				},
				new Field
				{
					Name = "EndDate",
					ReadOnly = false,
					Visible = false,
					Label = "End Date",
					MaxLength = 8,
					Actions = new List<FieldAction>
					{
						new FieldAction("Enter", Properties.Resources.Tool_Enter, EndDateProceed),
						new FieldAction("Keys", Properties.Resources.Tool_Keyboard, Show_Keyboard)
					}
				},
				new Field
				{
					Name = "EndTime",
					ReadOnly = false,
					Visible = false,
					Label = "End Time",
					MaxLength = 4,
					Actions = new List<FieldAction>
					{
						new FieldAction("Enter", Properties.Resources.Tool_Enter, EndTimeProceed),
						new FieldAction("Keys", Properties.Resources.Tool_Keyboard, Show_Keyboard)
					}
				},
				new Field
				{
					Name = "TotalHours",
					ReadOnly = true,
					Visible = false,
					Label = "Total Hours",
					Actions = new List<FieldAction>(),
					ContextActions = new List<FieldAction> {new FieldAction("DeleteItem", Properties.Resources.DelItem_btn, DeleteRecord, "Delete Record")}
				}
			};
		   
			// The caller then sets CurrentField again by name.
			CurrentField = Fields[0];
		}

		//retrieve employees with time cards for review
		private async Task<bool> GetEmployeesForReview()
		{
			// The shared list is cleared first, so a reload after a delete starts from fresh
			// server data.
			ReviewEmployeeRepository.Employees.Clear();
			DesktopClient.LockScreen("Please wait. Retrieving employees for deletion...");

			var result = await _service.GetEmployeesAsync(true, ExtensionMethod.TransactionCode.TimeCard);

			// With no employees left to review, the user is told and the application closes.
			if (!result.Any())
			{
				await DesktopClient.ShowMessageBoxAsync("Review Empty", string.Format("There are no employees for review."));
				DesktopClient.CloseCurrentApplication();
			}
			else
			{
				// Base initialisation runs before the fields are rebuilt, and CreateInputFields
				// then replaces whatever fields it set.
				base.Init("EmployeeNo", " ");

				//load fields
				CreateInputFields();

				//assign first field
				CurrentField = GetField("EmployeeNo");
				CurrentField.Value = string.Empty;

				// Clearing the selection forces the next employee entry to search the repository.
				CurrentDeleteEmployee = null;

				// An empty filter makes the lookup that follows list every employee.
				DesktopClient.activeTextBox.FilterText = string.Empty;

				//set visible fields
				AdjustVisibleFields(CurrentField);

				//activate input
				DesktopClient.ActivateInputFor(CurrentField);

				//display popup lookup
				await EmployeeNoLookupAsync();
			}
			
			// Returns true on both paths; neither caller uses the result.
			return true;
		}


		private void DeleteRecord()
		{
			// Starts DeleteRecordAsync without awaiting it; that method catches and shows its own
			// errors.
			DeleteRecordAsync();
		}

		/// <summary>
		///  Compute time worked
		/// </summary>
		/// <returns></returns>
        protected virtual async Task<bool> ComputeTotalHours()
		{
			bool bPopMsg = false;
			string strMsg = string.Empty;
		    bool bResult = false;

			try
			{
                // Without a track-out, nothing is computed and false is returned, but focus still
                // moves to TotalHours.
                if (CurrentDeleteEmployee.HasTrackOut)
				{
					//finally, get total hours worked
					var totalHours = CurrentDeleteEmployee.EndDate.Subtract(CurrentDeleteEmployee.StartDate).TotalHours;
					// Stored before the sign check, so a negative span is kept here but never
					// displayed.
					_totalHoursWorked = TimeSpan.FromHours(totalHours);

					// An end before the start is rejected: the fields are re-laid out, focus goes
					// back to the current field, and false is returned.
					if(totalHours < 0)
					{
						await DesktopClient.ShowMessageBoxAsync("Error", "Negative Time is not allowed.");
						AdjustVisibleFields(CurrentField);
                        DesktopClient.ActivateInputFor(CurrentField);
                        return bResult;
					}

					//record attribute
					CurrentDeleteEmployee.HoursWorked = Convert.ToDecimal(totalHours);

					//display output
					DisplayTotalHours();

					//form validated
					bResult = true;
				}

				//next
                CurrentField = GetField("TotalHours");
                DesktopClient.ActivateInputFor(CurrentField.Name);
			}
			catch (Exception ex)
			{
				LogWriterClass.WriteLog("TimeCardReviewApplication.ComputeTotalHours", $"Error raised: {ex.Message}");
				bPopMsg = true;
				strMsg = ex.Message;
			}

			if (bPopMsg)
			{
				await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
			}
            return bResult;
		}

		/// <summary>
		/// For example, 26.5 hours has Days = 1 and shows "1 d. 2 hr. 30 min. 0 sec."; 8.5 hours
		/// shows "8 hr. 30 min. 0 sec.".
		/// </summary>
		protected virtual void DisplayTotalHours()
		{
			//display computed output in the HOURS textbox
			if (_totalHoursWorked.Days > 0)
				GetField("TotalHours").Value = string.Format("{0} d. {1} hr. {2} min. {3} sec.", _totalHoursWorked.Days ,_totalHoursWorked.Hours, _totalHoursWorked.Minutes, _totalHoursWorked.Seconds);

			else
                GetField("TotalHours").Value = string.Format("{0} hr. {1} min. {2} sec.", _totalHoursWorked.Hours, _totalHoursWorked.Minutes, _totalHoursWorked.Seconds);
		}

		protected virtual void DisplayDateTime()
		{
			//START
            GetField("StartDate").Value = CurrentDeleteEmployee.StartDateTime.StringToShortDate();
			GetField("StartDate").Visible = true;
            GetField("StartTime").Value = CurrentDeleteEmployee.StartDateTime.StringToShortTime();
			GetField("StartTime").Visible = true;
			//END
            GetField("EndDate").Value = CurrentDeleteEmployee.EndDateTime.StringToShortDate();
			GetField("EndDate").Visible = true;
            GetField("EndTime").Value = CurrentDeleteEmployee.EndDateTime.StringToShortTime();
			GetField("EndTime").Visible = true;
            // The end fields can be edited only when the record has a track-out, which matches the
            // condition ComputeTotalHours requires.
            GetField("EndDate").ReadOnly = GetField("EndTime").ReadOnly = !CurrentDeleteEmployee.HasTrackOut;
			//TOTAL
			GetField("TotalHours").Visible = true;
		}

		/// <summary>
		/// Delete record
		/// </summary>
		/// <returns></returns>
		protected virtual async Task DeleteRecordAsync()
		{
			bool bPopMsg = false;
			string strMsg = string.Empty;
			
			try
			{
				DesktopClient.LockScreen("Loading... Please wait");

				//call delete
				var result = await _deleteService.DeleteEmployeeRecord(CurrentDeleteEmployee, ExtensionMethod.TransactionCode.TimeCard);

				// On a server refusal, the screen is unlocked here and the record stays selected.
				if(!result.BooleanValue)
				{
					await DesktopClient.ShowMessageBoxAsync("Server Error", string.Format("Employee {0} has not been removed.  The server returned:\n{1}",CurrentDeleteEmployee.EmployeeNumber, result.ErrorDescription));
					DesktopClient.UnlockScreen();
					return;
				}

				await DesktopClient.ShowMessageBoxAsync("Delete Complete", string.Format("Employee {0} has been removed.", CurrentDeleteEmployee.EmployeeNumber));

				// The reload rebuilds the fields and reopens the lookup, or closes the application
				// if no employees remain.
				await GetEmployeesForReview();
			}
			catch(Exception ex)
			{
				LogWriterClass.WriteLog("TimeCardReviewApplication.DeleteRecordAsync", $"Error raised: {ex.Message}");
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
		/// Update Date/time on employee
		/// </summary>
		/// <returns></returns>
		protected virtual async Task UpdateEmployeeDateTimeAsync()
		{
			bool bPopMsg = false;
			string strMsg = string.Empty;
			
			try
			{
				DesktopClient.LockScreen("Loading... Please wait");

                // HoursWorked is the decimal set by ComputeTotalHours, so this update belongs only
                // after a successful computation; the values are placed into the query string by
                // string.Format.
                string url = string.Format("TimeCard/UpdateEmployeeDateTime?companyCode={0}&userID={1}&headerKey={2}&startDate={3}&endDate={4}&totalHours={5}", DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(), DeviceSettings.CurrentUser.UserCode, CurrentDeleteEmployee.HeaderKey, CurrentDeleteEmployee.StartDateTime, CurrentDeleteEmployee.EndDateTime, CurrentDeleteEmployee.HoursWorked);
				var response = await DesktopClient.GetJsonAsync<ResponseSet>(url, "Please wait. Updating date/time info...", timeout: 50);
				// A null response counts as a failure; the ?. keeps message building from
				// throwing, and the server text is then empty.
				if (response == null || !response.BooleanValue)
				{
					bPopMsg = true;
					strMsg = string.Format("Date/time info for employee {0} has not been updated.  The server returned:\n{1}", CurrentDeleteEmployee.EmployeeNumber, response?.ErrorDescription);
				}
			}
			catch (Exception ex)
			{
				LogWriterClass.WriteLog("TimeCardReviewApplication.UpdateEmployeeDateTimeAsync", $"Error raised: {ex.Message}");
				bPopMsg = true;
				strMsg = ex.Message;
			}
			
			if (bPopMsg)
			{
				await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
			}
		}

		private void TimeCardReview_OnInputFieldChanged(object sender, FieldChangedEventArgs e)
		{
			// Forward moves are ignored. For example, a move from EmployeeNo (index 0) to EndDate
			// (index 3) returns, while a move from TotalHours (index 5) back to EmployeeNo resets
			// the entry.
			if (Fields.IndexOf(e.CurrentField) < Fields.IndexOf(e.RequestedField))
			{
				return;
			}

			switch (e.RequestedField.Name)
			{
				case "EmployeeNo":
					CurrentField = GetField("EmployeeNo");
					AdjustVisibleFields("EmployeeNo");
					// Only the text is cleared; CurrentDeleteEmployee is kept, so entering the
					// same number again skips the search.
					CurrentField.Value = "";
					DesktopClient.ActivateInputFor(CurrentField.Name);
					break;
			}
		}

        public override void EvtetroApplicationClosing(object sender, CancelEventArgs e)
	    {
            // Removes both handlers attached in Init and restores the read-only focus setting for
            // other applications.
            OnEvtetroApplicationClosing -= EvtetroApplicationClosing;
            OnInputFieldChanged -= TimeCardReview_OnInputFieldChanged;
            DesktopClient.AllowReadonlyFieldFocus = false;
        }
	}
}
