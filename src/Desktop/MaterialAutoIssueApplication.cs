/*
 * Drives a step-by-step desktop screen that issues component material against a work ticket. The
 * user may first identify an employee, then picks a work ticket, a starting step, an ending step
 * and a parent quantity, and the server returns the components for that step range. Each
 * component's quantity is scaled to the parent quantity and converted to the component unit of
 * measure. If no component needs a bin, lot or serial, all of them are queued at once; otherwise
 * the screen walks through them one by one for bin, lot, serial and distribution-quantity entry.
 * Each finished component becomes one or more items in _PopulateList, which DoPopulate posts to
 * the server, while PostAsync separately submits through PostUrl. The handlers share _workTicket,
 * _ComponentList, _CurrentComponent, CurrentBinCode and QtyOH, so each Proceed method assumes the
 * earlier ones in the chain have already run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Evtetro.Common;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Properties;
using Evtetro.WMS.Desktop.Services;
using Evtetro.WMS.Desktop.Views;

namespace Evtetro.WMS.Desktop
{
	/// <summary>
	/// Each Proceed method reads the trimmed input text, validates it, writes it into CurrentField
	/// and then moves CurrentField to the next input. Most handlers wrap their work in try/catch,
	/// log the exception and show its message from the finally block, so a failure leaves the
	/// screen on the same field.
	/// </summary>
	public class MaterialAutoIssueApplication : EvtetroApplication
	{
		/// <summary>
		/// Set by WorkTicketProceedAsync. Step validation, the quantity checks, component scaling
		/// and CreatePopulateItem all read it, so those handlers throw, and report the exception,
		/// if it is still null.
		/// </summary>
		private WorkTicketDetail _workTicket;

		/// <summary>
		/// Input fields created in CreateInputFields; their order in the Fields list is the screen
		/// order, and CurrentField is moved between them as the flow advances.
		/// </summary>
		private Field employeeField;
		private Field workTicketField;
		private Field reqShpQtyField;
		private Field startingStepField;
		private Field endingStepField;
		private Field parentQtyField;
		private Field componentField;
		private Field compDescField;
		private Field compUOMField;
		private Field compQtyAvailField;
		private Field compQtyReqIssField;
		private Field binLocationField;
		private Field lotNumberField;
		private Field serialNumberField;
		private Field distQtyField;

		/// <summary>
		/// Quantity available in the current bin or lot, in the component's unit of measure and net
		/// of what this session has already distributed from it. DistQuantityProceedAsync rejects
		/// any quantity above it, and UpdateComponentDistribution lowers it after each
		/// distribution.
		/// </summary>
		public decimal QtyOH { get; private set; }

		/// <summary>
		/// Populate items queued for the server. The list is recreated on each parent-quantity
		/// entry, filled as components complete, and cleared by DoPopulate after it posts.
		/// </summary>
		private List<PopulatePartsUsageItem> _PopulateList;
		/// <summary>
		/// Components returned for the chosen step range. QuantityProceedAsync rewrites
		/// QuantityRequired to the amount needed for the entered parent quantity and converts
		/// WarehouseQuantityAvailable to component units.
		/// </summary>
		private List<WorkTicketStep> _ComponentList;
		/// <summary>
		/// Position of _CurrentComponent in _ComponentList during the one-by-one walk.
		/// QuantityProceedAsync sets it to -1, so the first MoveToNextComponent increments it to 0.
		/// </summary>
		private
		int _CurrentCompIndex;
		/// <summary>
		/// Component being issued. Nearly every helper below reads it, including the bin, lot and
		/// serial requests, the distribution sums and CreatePopulateItem, so it must be set before
		/// any of them runs.
		/// </summary>
		private WorkTicketStep _CurrentComponent;
		/// <summary>
		/// One-shot flag for DisplayComponentInfo. When true, the availability field shows
		/// warehouse quantity even for a multi-bin component, and DisplayComponentInfo resets it to
		/// false after use.
		/// </summary>
		private bool showWhseQtyAvail;

		/// <summary>
		/// Default screen title and key, in OneByOne mode.
		/// </summary>
		public MaterialAutoIssueApplication() : this("Material Auto Issue", "MaterialAutoIssue", ApplicationMode.OneByOne)
		{
		}

		public MaterialAutoIssueApplication(string title, string key, ApplicationMode mode) : base(title, key, mode)
		{
			// Starts with an empty action list; the per-field actions are attached to each Field
			// in CreateInputFields.
			Actions = new List<FieldAction>();
		}

		public override async Task Init(string firstField = null, string firstFieldValue = null)
		{
			await base.Init(firstField, firstFieldValue);
			// Zero-quantity lines start excluded. ToggleIssZeroQtyLines flips this flag, and
			// GetAllWTStepComponentsAsync sends it as useZeroQtyLines.
			this.UseZeroIssQtyLines = false;
			CreateInputFields();
			// PostUrl carries the parts-usage transaction code and the company code; PostAsync
			// calls it to submit the collected data.
			PostUrl = "Populate/ProceedManufacturingTransactions?tranCode=" + (int)ExtensionMethod.TransactionCode.PartsUsage + "&companyCode=" + DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString();
		}

		/// <summary>
		/// Validates the typed employee number for the parts-usage transaction and, on success,
		/// shows the employee in the field and moves on to the work ticket. A server error message
		/// returns focus to the same field and clears bIsValidating. A not-found result unlocks the
		/// screen and clears bIsValidating without reactivating input.
		/// </summary>
		public override async Task EmployeeNoProceedAsync()
		{
			bool bPopMsg = false;
			string strMsg = string.Empty;
			try
			{
				DesktopClient.Announce();
				string input = DesktopClient.activeTextBox.Text.Trim();
				EmployeeInquiryService employeeInquiryService = new EmployeeInquiryService();
				Lookup<Employee> employees = await employeeInquiryService.ValidateEmployeeNumber(input, ExtensionMethod.TransactionCode.PartsUsage);
				if (!employees.ErrorDescription.IsNullOrEmpty())
				{
					await DesktopClient.ShowMessageBoxAsync("Error", employees.ErrorDescription);
					DesktopClient.UnlockScreen();
					DesktopClient.ActivateInputFor(CurrentField);
					bIsValidating = false;
					return;
				}

				if (employees.RecordList.Count == 0)
				{
					await DesktopClient.ShowMessageBoxAsync("Error", "Employee not found.");
					DesktopClient.UnlockScreen();
					bIsValidating = false;
					return;
				}

				DesktopClient.PlaySuccess();

				CurrentEmployee = employees.RecordList.First();
				// The employee is shown as "Last, First" unless the record reports IsEmpty, in
				// which case its ToString form is shown. The record itself stays in
				// CurrentEmployee for CreatePopulateItem.
				CurrentField.Value = (CurrentEmployee.IsEmpty
					? CurrentEmployee.ToString()
					: CurrentEmployee.EmployeeLastName + ", " + CurrentEmployee.EmployeeFirstName);
				CurrentField = workTicketField;
				DesktopClient.ActivateInputFor(CurrentField);

			}
			catch (Exception err)
			{

				LogWriterClass.WriteLog("MaterialAutoIssueApplication.EmployeeNumberProceedAsync", $"Error raised: {err.Message}");
				bPopMsg = true;
				strMsg = err.Message;
			}

			finally
			{
				// bPopMsg is set only by the catch, so the finally shows a dialog only after an
				// exception, never after the early returns above.
				if (bPopMsg)
				{
					await DesktopClient.ShowMessageBoxAsync("" + Title + " Error", strMsg);
				}
			}
		}

		/// <summary>
		/// Loads the employees matching the filter text and shows them as name rows. The chosen
		/// employee number is fed back through EmployeeNoProceedAsync, so picked and typed numbers
		/// get the same validation.
		/// </summary>
		public override async Task EmployeeNoLookupAsync()
		{
			bool bPopMsg = false;
			string strMsg = string.Empty;
			try
			{
				// The stopwatch times only the server load. It is stopped, and the screen
				// unlocked, before the lookup dialog opens, so the logged time excludes the user's
				// selection.
				Stopwatch sw = Stopwatch.StartNew();

				DesktopClient.LockScreen("Loading... Please wait");

				//EmployeeLookup
				EmployeeBindingService _service = new EmployeeBindingService(DesktopClient.activeTextBox.FilterText.Trim());

				Lookup<Employee> employee = await _service.GetEmployeeLookup();

				DesktopClient.UnlockScreen();
				sw.Stop();
				LogWriterClass.WriteLog("MaterialAutoIssueApplication.EmployeeNumberLookupAsync", $"Time to load items: {sw.ElapsedMilliseconds}ms");

				// Each row pairs the display name with the raw employee number in
				// HIDEME_EmployeeNo; only that number is put back into the input box.
				var selectedItem = await DesktopClient.ShowLookupAsync("Employees", null, employee.RecordList.Select(i => new
				{
					Employee = i.IsEmpty ? i.ToString() : i.EmployeeLastName + ", " + i.EmployeeFirstName,
					HIDEME_EmployeeNo = i.ToString()
				}));
				if (selectedItem != null)
				{
					DesktopClient.SetInputText(selectedItem.HIDEME_EmployeeNo);
					await EmployeeNoProceedAsync();
				}

			}
			catch (Exception err)
			{
				LogWriterClass.WriteLog("MaterialAutoIssueApplication.EmployeeNumberLookupAsync", $"Error raised: {err.Message}");
				bPopMsg = true;
				strMsg = err.Message;
			}

			finally
			{
				if (bPopMsg)
				{
					await DesktopClient.ShowMessageBoxAsync("" + Title + " Error", strMsg);
				}
			}
		}

		/// <summary>
		/// Validates the work ticket for auto issue, keeps the first returned record in
		/// _workTicket, shows its ordered and completed quantities, and moves on to the starting
		/// step.
		/// </summary>
		public override async Task WorkTicketProceedAsync()
		{
			bool bPopMsg = false;
			string strMsg = string.Empty;
			try
			{
				DesktopClient.Announce();

				string input = DesktopClient.activeTextBox.Text.Trim();

				Lookup<WorkTicketDetail> workTicketList = await ValidateAutoIssueWorkTicketAsync(input);
				// A null response and an empty record list get the same "Invalid" message, and the
				// field is cleared so the user can retype.
				if (workTicketList == null || workTicketList.RecordList.Count == 0)
				{
					await DesktopClient.ShowMessageBoxAsync("Error", "Invalid " + DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + ".");
					CurrentField.Value = string.Empty;
					return;
				}

				if (!workTicketList.ErrorDescription.Equals(string.Empty))
				{
					await DesktopClient.ShowMessageBoxAsync(Title, workTicketList.ErrorDescription);
					CurrentField.Value = string.Empty;
					return;
				}

				DesktopClient.PlaySuccess();

				_workTicket = workTicketList.RecordList[0];

				CurrentField.Value = _workTicket.WTNumber;
				// Shows "ordered/completed" using the device digit pattern. For example, 10
				// ordered and 4 completed reads 10/4, and QuantityProceedAsync later uses the
				// difference, 6, as the quantity remaining.
				reqShpQtyField.Value = _workTicket.QuantityOrdered.ToString(DeviceSettings.DigitPattern) + "/" + _workTicket.QuantityCompleted.ToString(DeviceSettings.DigitPattern);
				reqShpQtyField.Visible = true;

				CurrentField = startingStepField;

				DesktopClient.ActivateInputFor(CurrentField);
			}
			catch (Exception err)
			{

				LogWriterClass.WriteLog("MaterialAutoIssueApplication.WorkTicketProceedAsync", $"Error raised: {err.Message}");
				bPopMsg = true;
				strMsg = err.Message;
			}

			finally
			{
				if (bPopMsg)
				{
					await DesktopClient.ShowMessageBoxAsync("" + Title + " Error", strMsg);
				}
			}
		}

		/// <summary>
		/// Opens the bound work-ticket lookup, filtered by the typed text and limited to the
		/// parts-usage transaction code. The queued pages are loaded while the screen is locked,
		/// before the dialog appears.
		/// </summary>
		public override async Task WorkTicketLookupAsync()
		{
			bool bPopMsg = false;
			string strMsg = string.Empty;
			try
			{
				Stopwatch sw = Stopwatch.StartNew();

				DesktopClient.LockScreen("Loading... Please wait");

				string strFilter = DesktopClient.activeTextBox.FilterText.Trim();

				WorkTicketBindingService _service = new WorkTicketBindingService(strFilter,
					(int)ExtensionMethod.TransactionCode.PartsUsage, "", true);
				await _service.LoadQueuedPages();
				DesktopClient.UnlockScreen();
				sw.Stop();
				LogWriterClass.WriteLog("MaterialAutoIssueApplication.WorkTicketLookup", $"Time to load items: {sw.ElapsedMilliseconds}ms");

				WorkTicketLookupMicro selectedItem = await DesktopClient.ShowBoundWorkTicketLookupAsync(DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel ?? "", _service);

				if (selectedItem != null)
				{
					// The chosen ticket number is written into the input and validated through
					// WorkTicketProceedAsync, just as if it had been typed.
					DesktopClient.SetInputText(selectedItem.WorkTicket);
					await WorkTicketProceedAsync();
				}
			}
			catch (Exception err)
			{
				LogWriterClass.WriteLog("MaterialAutoIssueApplication.WorkTicketLookup", $"Error raised: {err.Message}");
				bPopMsg = true;
				strMsg = err.Message;
			}

			finally
			{
				if (bPopMsg)
				{
					await DesktopClient.ShowMessageBoxAsync("" + Title + " Error", strMsg);
				}
			}
		}

		/// <summary>
		/// Lists every step of the current work ticket. It needs WorkTicketProceedAsync to have set
		/// _workTicket; otherwise the null access is caught and reported.
		/// </summary>
		public override async Task StartingStepLookupAsync()
		{
			bool bPopMsg = false;
			string strMsg = string.Empty;
			try
			{
				List<WorkTicketStep> WTSteps = _workTicket.WTStepList;
				var selectedItem = await DesktopClient.ShowLookupAsync(
				"Starting " + DeviceSettings.CurrentUser.MFProfile.StepFieldLabel, null,
				WTSteps.Select(i => new { Step = i.StepNo }));
				if (selectedItem != null)
				{
					DesktopClient.SetInputText(selectedItem.Step);
					await StartingStepProceedAsync();
				}
			}
			catch (Exception err)
			{
				LogWriterClass.WriteLog("MaterialAutoIssueApplication.StartingStepLookupAsync", $"Error raised: {err.Message}");
				bPopMsg = true;
				strMsg = err.Message;
			}

			finally
			{
				if (bPopMsg)
				{
					await DesktopClient.ShowMessageBoxAsync("" + Title + " Error", strMsg);
				}
			}
		}

		/// <summary>
		/// Accepts the starting step only if it appears in the work ticket's step list. The
		/// comparison is ordinal string equality on the trimmed text, so the input must match
		/// StepNo exactly as stored.
		/// </summary>
		public override async Task StartingStepProceedAsync()
		{
			bool bPopMsg = false;
			string strMsg = string.Empty;
			try
			{
				DesktopClient.Announce();

				var strInputValue = DesktopClient.activeTextBox.Text.Trim();

				if (!_workTicket.WTStepList.Any(st => st.StepNo.Equals(strInputValue)))
				{
					await DesktopClient.ShowMessageBoxAsync("Error", $"{DeviceSettings.CurrentUser.MFProfile.StepFieldLabel} {strInputValue} does not belong to WorkTicket {_workTicket.WTNumber}.");
					CurrentField.Value = string.Empty;
					return;
				}

				DesktopClient.PlaySuccess();

				CurrentField.Value = strInputValue;
				CurrentField = endingStepField;

				DesktopClient.ActivateInputFor(CurrentField);
			}
			catch (Exception err)
			{

				LogWriterClass.WriteLog("MaterialAutoIssueApplication.StartingStepProceedAsync", $"Error raised: {err.Message}");
				bPopMsg = true;
				strMsg = err.Message;
			}

			finally
			{
				if (bPopMsg)
				{
					await DesktopClient.ShowMessageBoxAsync("" + Title + " Error", strMsg);
				}
			}
		}


		/// <summary>
		/// Offers only steps whose number, read as an integer, is at least the starting step. For
		/// example, with a starting step of 20 and steps 10, 20 and 30, the lookup shows 20 and 30.
		/// </summary>
		public override async Task EndingStepLookupAsync()
		{
			bool bPopMsg = false;
			string strMsg = string.Empty;
			try
			{
				IEnumerable<WorkTicketStep> WTSteps = _workTicket.WTStepList.Where(st => st.StepNo.ToInt() >= startingStepField.ValueAsInt);
				var selectedItem = await DesktopClient.ShowLookupAsync(
				"Ending " + DeviceSettings.CurrentUser.MFProfile.StepFieldLabel, null,
				WTSteps.Select(i => new { Step = i.StepNo }));
				if (selectedItem != null)
				{
					DesktopClient.SetInputText(selectedItem.Step);
					await EndingStepProceedAsync();
				}
			}
			catch (Exception err)
			{
				LogWriterClass.WriteLog("MaterialAutoIssueApplication.EndingStepLookupAsync", $"Error raised: {err.Message}");
				bPopMsg = true;
				strMsg = err.Message;
			}

			finally
			{
				if (bPopMsg)
				{
					await DesktopClient.ShowMessageBoxAsync("" + Title + " Error", strMsg);
				}
			}
		}


		/// <summary>
		/// Applies the same membership check as the starting step, then rejects an ending step that
		/// is numerically below the starting step, so the range sent to GetAllWTStepComponentsAsync
		/// is in order.
		/// </summary>
		public override async Task EndingStepProceedAsync()
		{
			bool bPopMsg = false;
			string strMsg = string.Empty;
			try
			{
				DesktopClient.Announce();

				var strInputValue = DesktopClient.activeTextBox.Text.Trim();

				if (!_workTicket.WTStepList.Any(st => st.StepNo.Equals(strInputValue)))
				{
					await DesktopClient.ShowMessageBoxAsync("Error", $"{DeviceSettings.CurrentUser.MFProfile.StepFieldLabel} {strInputValue} does not belong to WorkTicket {_workTicket.WTNumber}.");
					CurrentField.Value = string.Empty;
					return;
				}

				// This check compares integer values, while the membership check above compares
				// strings.
				if (strInputValue.ToInt() < startingStepField.ValueAsInt)
				{
					await DesktopClient.ShowMessageBoxAsync("Error", $"{DeviceSettings.CurrentUser.MFProfile.StepFieldLabel} {strInputValue} cannot be less that Starting step {startingStepField.Value}.");
					CurrentField.Value = string.Empty;
					return;
				}

				DesktopClient.PlaySuccess();

				CurrentField.Value = strInputValue;
				CurrentField = parentQtyField;

				DesktopClient.ActivateInputFor(CurrentField);
			}
			catch (Exception err)
			{

				LogWriterClass.WriteLog("MaterialAutoIssueApplication.EndingStepProceedAsync", $"Error raised: {err.Message}");
				bPopMsg = true;
				strMsg = err.Message;
			}

			finally
			{
				if (bPopMsg)
				{
					await DesktopClient.ShowMessageBoxAsync("" + Title + " Error", strMsg);
				}
			}
		}

		/// <summary>
		/// Takes the parent quantity, checks it against the quantity still open on the work ticket,
		/// loads the components of the chosen step range and scales each one to that parent
		/// quantity. If no component needs bin, lot or serial entry, all components are queued and
		/// posted in one pass; otherwise the screen walks through the components one at a time.
		/// </summary>
		public override async Task QuantityProceedAsync()
		{
			DesktopClient.Announce();
			bool bPopMsg = false;
			string strMsg = string.Empty;
			try
			{
				CurrentField.Value = DesktopClient.activeTextBox.Text.Trim();

				decimal _quantity = decimal.One;
				// Remaining parent quantity is ordered minus completed; for example, 10 ordered
				// and 4 completed leaves 6.
				decimal _quantityLeft = _workTicket.QuantityOrdered - _workTicket.QuantityCompleted;

				// Formatting happens before the parse, so the parse reads the formatted text
				// rather than the raw input.
				CurrentField.FormatText(DeviceSettings.CurrentCompany.NumberOfDecimalPlacesInQty);

				if (!decimal.TryParse(CurrentField.Value.ToString(), out _quantity))
				{
					await DesktopClient.ShowMessageBoxAsync("Error", "Not a valid quantity.");
					DesktopClient.ActivateInputFor(parentQtyField);
					return;
				}

				if (_quantity <= decimal.Zero)
				{
					await DesktopClient.ShowMessageBoxAsync("Error", "Negative/Zero Quantity is not allowed.");
					DesktopClient.ActivateInputFor(parentQtyField);
					return;
				}

				// Above the remaining quantity, the profile decides the outcome. With
				// HasPartsUsageAllowExceedQuantityRequired the user may confirm and continue;
				// otherwise the quantity is refused. For example, with 6 remaining, entering 8
				// either asks for confirmation or returns to the quantity field.
				if (_quantity > _quantityLeft)
				{
					if (DeviceSettings.CurrentProfile.HasPartsUsageAllowExceedQuantityRequired)
					{
						if (await DesktopClient.ShowMessageBoxAsync(Title, $"Quantity {_quantity.ToString(DeviceSettings.DigitPattern)} exceeds quantity remaining {_quantityLeft.ToString(DeviceSettings.DigitPattern)}. Continue?", true) == DialogResult.No)
						{
							DesktopClient.ActivateInputFor(parentQtyField);
							return;
						}
					}
					else
					{
						await DesktopClient.ShowMessageBoxAsync(Title, $"Quantity {_quantity.ToString(DeviceSettings.DigitPattern)} exceeds quantity remaining {_quantityLeft.ToString(DeviceSettings.DigitPattern)}.");
						DesktopClient.ActivateInputFor(parentQtyField);
						return;
					}
				}

				CurrentField.Value = _quantity.ToString();
				// ParentQuantity is stored on the work ticket because the per-component scaling
				// below multiplies by it.
				_workTicket.ParentQuantity = _quantity;

				Lookup<WorkTicketStep> components = await GetAllWTStepComponentsAsync();

				// Three failure shapes are handled in turn: no response, a server error
				// description, and an empty component list. Each one shows a message and clears
				// the quantity field.
				if (components == null)
				{
					await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while retrieivng components of " + DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + " steps.");
					CurrentField.Value = string.Empty;
					return;
				}

				if (!components.ErrorDescription.IsNullOrEmpty())
				{
					await DesktopClient.ShowMessageBoxAsync("Error", components.ErrorDescription);
					CurrentField.Value = string.Empty;
					return;
				}

				if (components.RecordList.Count == 0)
				{
					await DesktopClient.ShowMessageBoxAsync("Error", "There are no components found for " + DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + " " + _workTicket.WTNumber + ".");
					CurrentField.Value = string.Empty;
					return;
				}

				DesktopClient.PlaySuccess();

				// Each component's share is QuantityRequired / QuantityOrdered * ParentQuantity,
				// rounded to the company's quantity decimals and capped at what is still unissued.
				// For example, 20 required for 10 ordered with a parent quantity of 3 gives 6; if
				// 16 are already issued, only 4 are left, so 4 becomes the new QuantityRequired. A
				// zero QuantityOrdered makes the division throw, and the outer catch reports it.
				components.RecordList.ForEach(comp =>
				{
					decimal componentQtyLeft = comp.QuantityRequired - comp.QuantityIssued;
					decimal componentQtyToObtainPerParentQty = decimal.Round(comp.QuantityRequired / _workTicket.QuantityOrdered * _workTicket.ParentQuantity, DeviceSettings.CurrentCompany.NumberOfDecimalPlacesInQty);
					// Warehouse availability is divided by the unit-of-measure conversion factor,
					// the same factor UpdateComponentDistribution multiplies by to get
					// standard-UOM quantities. For example, 24 with a factor of 12 becomes 2,
					// which can then be compared with QuantityRequired.
					decimal whseQtyAvail = comp.WarehouseQuantityAvailable / comp.UnitOfMeasureConvFactor;
					if (componentQtyToObtainPerParentQty <= componentQtyLeft)
					{
						comp.QuantityRequired = componentQtyToObtainPerParentQty;
					}
					else
					{
						comp.QuantityRequired = componentQtyLeft;
					}

					comp.WarehouseQuantityAvailable = whseQtyAvail;
				});

				// Each component gets a fresh, empty distribution list, so distributed-quantity
				// sums start from zero for this parent quantity.
				_ComponentList = components.RecordList;
				_ComponentList.ForEach(c => c.StepDistribution = new List<WorkTicketStepDist>());

				_PopulateList = new List<PopulatePartsUsageItem>();

				// If any component is multi-bin or has valuation 5 (lot) or 6 (serial), every
				// component goes through the interactive walk. Only when none does is the list
				// built and posted without further input.
				if (_ComponentList.Any(c => c.IsMultiBinEnabled) || _ComponentList.Any(c => c.Valuation.Equals("5")) || _ComponentList.Any(c => c.Valuation.Equals("6")))
				{
					_CurrentCompIndex = -1;
					await MoveToNextComponent();
					return;
				}
				else
				{
					await BuildNonDistPopulateListAsync();
				}
			}
			catch (Exception err)
			{
				LogWriterClass.WriteLog("MaterialAutoIssuesApplication.QuantityProceed", $"Error raised: {err.Message}");
				bPopMsg = true;
				strMsg = err.Message;
			}

			finally
			{
				if (bPopMsg)
				{
					await DesktopClient.ShowMessageBoxAsync("" + Title + " Error", strMsg);
				}
			}
		}

		/// <summary>
		/// Shows the bins holding the current component. Each bin's quantity is converted to
		/// component units and reduced by what this session has already distributed from it for the
		/// same warehouse and item, and bins left at zero or less are dropped. For example, 120 on
		/// hand with factor 12 and 4 already distributed shows 6.
		/// </summary>
		public override async Task BinLookupAsync()
		{
			bool bPopMsg = false;
			string strMsg = string.Empty;
			try
			{
				// The filter text is read before the request and applied locally to the returned
				// bins through ContainsOrStartsWith.
				string strFilter = DesktopClient.activeTextBox.FilterText.Trim();
				Lookup<BinLookupMicro> responseBinList = await GetBinLookupAsync();

				if (responseBinList == null)
				{
					await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while loading Bin numbers.");
					CurrentField.Value = string.Empty;
					AdjustVisibleFields(CurrentField);
					DesktopClient.ActivateInputFor(CurrentField);
					return;
				}

				if (responseBinList.ErrorDescription != null && !responseBinList.ErrorDescription.IsNullOrEmpty())
				{
					await DesktopClient.ShowMessageBoxAsync("Error", responseBinList.ErrorDescription);
					CurrentField.Value = string.Empty;
					AdjustVisibleFields(CurrentField);
					DesktopClient.ActivateInputFor(CurrentField);
					return;
				}

				responseBinList.RecordList.ForEach(bin => bin.QtyOnHand = bin.QtyOnHand / _CurrentComponent.UnitOfMeasureConvFactor - GetComponentBinDistQty(bin.BinID));
				responseBinList.RecordList.RemoveAll(bin => bin.QtyOnHand <= decimal.Zero);

				var binLookupList = responseBinList.RecordList
				.Select(s => new { Bin = s.BinID, Quantity = $"Qty Avail: {s.QtyOnHand.ToString(DeviceSettings.DigitPattern)}" })
					.Where(i => i.Bin.ContainsOrStartsWith(strFilter));
				var selectedItem = await DesktopClient.ShowLookupAsync("Bin Lookup", null, binLookupList.ToSortedBindingList());

				if (selectedItem != null)
				{
					DesktopClient.SetInputText(selectedItem.Bin);
					await BinProceedAsync();
				}

			}
			catch (Exception err)
			{
				LogWriterClass.WriteLog("MaterialAutoIssueApplication.BinLookupAsync", $"Error raised: {err.Message}");
				bPopMsg = true;
				strMsg = err.Message;
			}

			finally
			{
				if (bPopMsg)
				{
					await DesktopClient.ShowMessageBoxAsync("" + Title + " Error", strMsg);
				}
			}
		}

		/// <summary>
		/// Validates the typed bin for the current component with pallets skipped, computes QtyOH
		/// for that bin, and picks the next input by valuation. A validation error that mentions a
		/// pallet is replaced by a message saying the component exists only in a pallet.
		/// </summary>
		public override async Task BinProceedAsync()
		{
			DesktopClient.Announce();
			bool bPopMsg = false;
			string strMsg = string.Empty;
			try
			{
				string strInputValue = DesktopClient.GetInputText().Trim();
				ResponseSet responseQty = await GetValidateBinResponseAsync(strInputValue, true);

				if (responseQty == null)
				{
					await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating Bin location.");
					CurrentField.Value = string.Empty;
					AdjustVisibleFields(CurrentField);
					DesktopClient.ActivateInputFor(CurrentField);
					return;
				}

				if (!responseQty.ErrorDescription.IsNullOrEmpty())
				{
					await DesktopClient.ShowMessageBoxAsync("Error", responseQty.ErrorDescription.Contains("pallet") ? "You cannot auto issue component " + _CurrentComponent.ItemCode + " from Bin " + strInputValue + " because this component exists in pallet only." : responseQty.ErrorDescription);
					CurrentField.Value = string.Empty;
					AdjustVisibleFields(CurrentField);
					DesktopClient.ActivateInputFor(CurrentField);
					return;
				}

				DesktopClient.PlaySuccess();


				// CurrentBinCode must be set before the sum below and before any lot or serial
				// request, since those read it for multi-bin components.
				CurrentBinCode = CurrentField.Value = strInputValue;
				// The net bin quantity is stored in three places: QtyOH for the dist-quantity
				// check, CurrentBinQuantityAvailable for DisplayComponentInfo, and the
				// availability field. For example, 120 at factor 12 with 4 already distributed
				// from this bin gives 6.
				QtyOH = _CurrentComponent.CurrentBinQuantityAvailable = compQtyAvailField.ValueAsDecimal = responseQty.DecimalValue / _CurrentComponent.UnitOfMeasureConvFactor - GetComponentBinDistQty(CurrentBinCode);
				if (QtyOH <= decimal.Zero)
				{
					await DesktopClient.ShowMessageBoxAsync("Error", "Bin " + CurrentBinCode + " does not have sufficient quantity of item " + _CurrentComponent.ItemCode + ".");
					CurrentField.Value = string.Empty;
					AdjustVisibleFields(CurrentField);
					DesktopClient.ActivateInputFor(CurrentField);
					return;
				}

				// SetInputAfterBin only changes CurrentField; the focus call after it shows the
				// chosen input.
				await SetInputAfterBin();
				DesktopClient.ActivateInputFor(CurrentField);

			}
			catch (Exception err)
			{
				LogWriterClass.WriteLog("MaterialAutoIssueApplication.BinProceedAsync", $"Error raised: {err.Message}");
				bPopMsg = true;
				strMsg = err.Message;
			}

			finally
			{
				if (bPopMsg)
				{
					await DesktopClient.ShowMessageBoxAsync("" + Title + " Error", strMsg);
				}
			}
		}

		/// <summary>
		/// Validates the lot for the current component, including the bin when the component is
		/// multi-bin. It sets QtyOH to the lot's quantity in component units minus what this
		/// session already took from it, then moves to the dist-quantity field.
		/// </summary>
		public override async Task LotProceedAsync()
		{
			DesktopClient.Announce();
			bool bPopMsg = false;
			string strMsg = string.Empty;
			try
			{
				CurrentField.Value = DesktopClient.activeTextBox.Text.Trim();

				ResponseSet response = await GetValidateLotSerialResponseAsync(DesktopClient.activeTextBox.Text.Trim());
				// On a missing response or a server error, the method returns with the lot text
				// still in the field and the focus unchanged.
				if (response == null)
				{
					await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating Lot number.");
					return;
				}

				if (response.ErrorDescription != null && !response.ErrorDescription.IsNullOrEmpty())
				{
					await DesktopClient.ShowMessageBoxAsync("Error", response.ErrorDescription);
					return;
				}

				DesktopClient.PlaySuccess();

				// The subtraction uses GetComponentLotSerialDistQty, which for a multi-bin
				// component counts only distributions from the current bin with this lot.
				QtyOH = compQtyAvailField.ValueAsDecimal = response.DecimalValue / _CurrentComponent.UnitOfMeasureConvFactor - GetComponentLotSerialDistQty(CurrentField.Value);
				if (QtyOH <= decimal.Zero)
				{
					await DesktopClient.ShowMessageBoxAsync("Error", "Item " + _CurrentComponent.ItemCode + " does not have sufficient quantity of Lot " + CurrentField.Value + ".");
					CurrentField.Value = string.Empty;
					return;
				}

				CurrentField = distQtyField;
				DesktopClient.ActivateInputFor(CurrentField);


			}
			catch (Exception err)
			{
				LogWriterClass.WriteLog("MaterialIssuesApplication.LotProceed", $"Error raised: {err.Message}");
				bPopMsg = true;
				strMsg = err.Message;
			}

			finally
			{
				if (bPopMsg)
				{
					await DesktopClient.ShowMessageBoxAsync("" + Title + " Error", strMsg);
				}
			}
		}

		/// <summary>
		/// One lookup serves both the lot and serial fields: a valuation containing 5 lists lots,
		/// and anything else lists serial numbers. Each list is reduced by the quantities already
		/// distributed and stripped of entries with nothing left. The selection is then passed to
		/// LotProceedAsync or SerialProceedAsync.
		/// </summary>
		public override async Task LotSerialLookupAsync()
		{
			bool bPopMsg = false;
			string strMsg = string.Empty;
			try
			{
				var strFilter = DesktopClient.activeTextBox.FilterText.Trim();

				Lookup<LotSnLookup> responseSerial = await GetLotSerialLookupAsync();

				if (responseSerial == null)
				{
					if (_CurrentComponent.Valuation.Contains("5"))
					{
						await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while loading Lot numbers.");
					}
					else
					{
						await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while loading Serial numbers.");
					}

					CurrentField.Value = string.Empty;
					return;
				}

				if (responseSerial.ErrorDescription != null && !responseSerial.ErrorDescription.IsNullOrEmpty())
				{
					await DesktopClient.ShowMessageBoxAsync("Error", responseSerial.ErrorDescription);
					CurrentField.Value = string.Empty;
					return;
				}

				if (_CurrentComponent.Valuation.Contains("5"))
				{
					// Lot quantities are divided by the UOM factor before the distributed lot
					// quantity is subtracted, matching how LotProceedAsync computes QtyOH.
					responseSerial.RecordList.ForEach(lot => lot.QtyOnHand = lot.QtyOnHand / _CurrentComponent.UnitOfMeasureConvFactor - GetComponentLotSerialDistQty(lot.LotSerialNo));
					responseSerial.RecordList.RemoveAll(lot => lot.QtyOnHand <= decimal.Zero);
					var items = responseSerial.RecordList.Select(s => new { LotNo = s.LotSerialNo, Quantity = $"Qty Avail: {s.QtyOnHand.ToString(DeviceSettings.DigitPattern)}" })
						.Where(i => i.LotNo.ContainsOrStartsWith(strFilter));

					var latSelectedItem = await DesktopClient.ShowLookupAsync("Lot Lookup", null, items.ToSortedBindingList());
					if (latSelectedItem == null)
					{
						DesktopClient.ActivateInputFor(CurrentField.Name);
						CurrentField.Value = string.Empty;
						return;
					}

					DesktopClient.SetInputText(latSelectedItem.LotNo.Trim());
					await LotProceedAsync();
					return;
				}

				// Serial quantities are reduced by the distributed quantity for that serial
				// without a UOM conversion, so a serial whose quantity is fully used by
				// distributions drops out of the list.
				responseSerial.RecordList.ForEach(serial => serial.QtyOnHand -= GetComponentLotSerialDistQty(serial.LotSerialNo));
				responseSerial.RecordList.RemoveAll(serial => serial.QtyOnHand <= decimal.Zero);
				var serialItems = responseSerial.RecordList.Select(s => new { SerialNo = s.LotSerialNo, Quantity = $"Qty Avail: {s.QtyOnHand.ToString(DeviceSettings.DigitPattern)}" })
					.Where(i => i.SerialNo.ContainsOrStartsWith(strFilter));
				var serialSelectedItem = await DesktopClient.ShowLookupAsync("Serial Lookup", null, serialItems.ToSortedBindingList());
				if (serialSelectedItem == null)
				{
					DesktopClient.ActivateInputFor(CurrentField.Name);
					return;
				}

				DesktopClient.SetInputText(serialSelectedItem.SerialNo.Trim());
				await SerialProceedAsync();

			}
			catch (Exception err)
			{
				LogWriterClass.WriteLog("MaterialAutoIssuesApplication.LotSerialLookup", $"Error raised: {err.Message}");
				bPopMsg = true;
				strMsg = err.Message;
			}

			finally
			{
				if (bPopMsg)
				{
					await DesktopClient.ShowMessageBoxAsync("" + Title + " Error", strMsg);
				}
			}
		}

		/// <summary>
		/// Validates a scanned serial and refuses one already issued, whether the server reports
		/// "duplicated" or an existing distribution in this session uses it. Otherwise it
		/// distributes exactly one unit of it. If that completes the component, its distribution
		/// lines are queued by DistQuantity and the walk moves on; if not, the serial field is
		/// cleared for the next scan.
		/// </summary>
		public override async Task SerialProceedAsync()
		{
			DesktopClient.Announce();
			bool bPopMsg = false;
			string strMsg = string.Empty;
			try
			{
				CurrentField.Value = DesktopClient.activeTextBox.Text.Trim();
				string serial = DesktopClient.GetInputText().Trim();

				ResponseSet response = await GetValidateLotSerialResponseAsync(serial);
				if (response == null)
				{
					await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating Serial number.");
					CurrentField.Value = string.Empty;
					return;
				}

				if (response.ErrorDescription != null && !response.ErrorDescription.IsNullOrEmpty())
				{
					if (response.ErrorDescription.Contains("duplicated"))
					{
						await DesktopClient.ShowMessageBoxAsync("Error", "Serial is already issued!");
					}
					else
					{
						await DesktopClient.ShowMessageBoxAsync("Error", response.ErrorDescription);
					}

					CurrentField.Value = string.Empty;
					return;
				}

				int iExistSerNumCount = 0;
				// The duplicate scan covers every component's StepDistribution, not just the
				// current one, so the same serial cannot be used twice across components.
				_ComponentList.ForEach(comp => iExistSerNumCount += comp.StepDistribution.Count(c => c.LotSerialNo == serial));

				if (iExistSerNumCount > 0)
				{
					await DesktopClient.ShowMessageBoxAsync("Error", "Serial is already issued!");
					CurrentField.Value = string.Empty;
					return;
				}

				DesktopClient.PlaySuccess();

				UpdateComponentDistribution(decimal.One, serial);

				if (IsComponentCompleted())
				{
					_CurrentComponent.StepDistribution.ForEach(c => _PopulateList.Add(CreatePopulateItem(c.DistQuantity, c.BinLocation, c.LotSerialNo)));
					await MoveToNextComponent();
					return;
				}

				DisplayComponentInfo();
				CurrentField.Value = string.Empty;
				DesktopClient.ActivateInputFor(CurrentField);

			}
			catch (Exception err)
			{
				LogWriterClass.WriteLog("MaterialAutoIssuesApplication.SerialProceed", $"Error raised: {err.Message}");
				bPopMsg = true;
				strMsg = err.Message;
			}

			finally
			{
				if (bPopMsg)
				{
					await DesktopClient.ShowMessageBoxAsync("" + Title + " Error", strMsg);
				}
			}
		}

		/// <summary>
		/// Asks for confirmation, then calls PostUrl to submit the collected data. A false
		/// BooleanValue shows the server's message, a positive Int32Value hands over to
		/// CheckTranStatus, and zero or less means there was nothing to submit. Unless the user
		/// declines, every outcome ends with an empty work-ticket field, including a null response,
		/// which shows no message.
		/// </summary>
		public override async Task PostAsync()
		{
			if (await DesktopClient.ShowMessageBoxAsync("Confirmation", "Do you want to submit the data you have collected to the server?", true) == DialogResult.No)
			{
				DesktopClient.ActivateInputFor(CurrentField.Name);
				CurrentField.Value = string.Empty;
				DesktopClient.SetInputText(string.Empty);
				return;
			}

			ResponseSet responsePost = await DesktopClient.GetJsonAsync<ResponseSet>(PostUrl, "", true, compress: CompressionRequestMode.Gzip);

			if (responsePost != null)
			{
				if (!responsePost.BooleanValue)
				{
					await DesktopClient.ShowMessageBoxAsync("Server Error", $"The server returned this message while trying to submit your collected data:\n{responsePost.ErrorDescription}");
					DesktopClient.ActivateInputFor(CurrentField.Name);
				}
				else
				{
					if (responsePost.Int32Value > 0)
					{
						await CheckTranStatus(ExtensionMethod.TransactionCode.PartsUsage, $"Collected data was sent to be imported. Press OK to continue or Results to see order status.");
					}
					else
					{
						await DesktopClient.ShowMessageBoxAsync("No Data", "You must specify " + DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + " before submitting to the server.");
					}
				}
			}

			AdjustVisibleFields("WorkTicket");
			DesktopClient.ActivateInputFor("WorkTicket");
			CurrentField.Value = string.Empty;
			DesktopClient.SetInputText(string.Empty);
		}

		/// <summary>
		/// Builds each input field with its actions and puts them in Fields in screen order. The
		/// employee field is created visible and the rest hidden. When the profile does not prompt
		/// for an employee, the employee field is dropped and the screen starts on the work ticket.
		/// </summary>
		private void CreateInputFields()
		{
			employeeField = new Field
			{
				Name = "EmployeeNum",
				ReadOnly = false,
				Visible = true,
				Label = "Employee",
				Actions = new List<FieldAction> { new FieldAction("Enter", Resources.Tool_Enter, EmployeeNoProceed),
					DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupEmployeeNumber, EmployeeNoLookup),
					new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)}
			};
			employeeField.Visible = true;
			// The work-ticket field carries the submit action, shown according to
			// HasMaterialAutoIssueEnableSendButton, and the zero-quantity-lines toggle, which the
			// step and quantity fields also carry.
			workTicketField = new Field(ShowImage) { Name = "WorkTicket", Visible = false, Label = DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel, ReadOnly = false, Actions = new List<FieldAction> { new FieldAction("Enter", Resources.Tool_Enter, WorkTicketProceed),
				DesktopClient.CreateLookupAction(true, WorkTicketLookup),
				DesktopClient.CreateSubmitAction(Post, DeviceSettings.CurrentProfile.HasMaterialAutoIssueEnableSendButton),
				DesktopClient.CreateUseZeroIssQtyLinesAction(DeviceSettings.CurrentProfile.HasMaterialAutoIssueZeroQtyLines,ToggleIssZeroQtyLines),
				new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)} };
			reqShpQtyField = new Field { Name = "ReqShpQty", Visible = false, ReadOnly = true, Label = "Qty Req/Shp", Actions = new List<FieldAction> { } };
			startingStepField = new Field { Name = "StartingStep", Visible = false, ReadOnly = false, Label = "Starting " + DeviceSettings.CurrentUser.MFProfile.StepFieldLabel, NeedPadding0 = true, MaxLength = 6, Actions = new List<FieldAction> { new FieldAction("Enter", Resources.Tool_Enter, StartingStepProceed),
				DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupBinNumber, StartingStepLookup),
				DesktopClient.CreateUseZeroIssQtyLinesAction(DeviceSettings.CurrentProfile.HasMaterialAutoIssueZeroQtyLines,ToggleIssZeroQtyLines),
				new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)}
			};
			endingStepField = new Field { Name = "EndingStep", Visible = false, ReadOnly = false, Label = "Ending " + DeviceSettings.CurrentUser.MFProfile.StepFieldLabel, NeedPadding0 = true,MaxLength=6, Actions = new List<FieldAction> { new FieldAction("Enter", Resources.Tool_Enter, EndingStepProceed),
				DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupBinNumber, EndingStepLookup),
				DesktopClient.CreateUseZeroIssQtyLinesAction(DeviceSettings.CurrentProfile.HasMaterialAutoIssueZeroQtyLines,ToggleIssZeroQtyLines),
				new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)}
			};
			parentQtyField = new Field { Name = "Quantity", Visible = false, ReadOnly = false, Label = "Quantity", NumericOnly = true, Actions = new List<FieldAction> { new FieldAction("Enter", Resources.Tool_Enter, QuantityProceed),
				new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard),
				DesktopClient.CreateUseZeroIssQtyLinesAction(DeviceSettings.CurrentProfile.HasMaterialAutoIssueZeroQtyLines,ToggleIssZeroQtyLines) } };
			componentField = new Field { Name = "Component", Visible = false, ReadOnly = true, Label = "Item", Actions = new List<FieldAction> { } };
			compDescField = new Field { Name = "ComponentDesc", Visible = false, ReadOnly = true, Actions = new List<FieldAction> { } };
			compUOMField = new Field { Name = "ComponentUOM", Visible = false, ReadOnly = true, Label = "UOM", Actions = new List<FieldAction> { } };
			compQtyReqIssField = new Field { Name = "CompQtyReqIss", Visible = false, ReadOnly = true, Label = "Qty Req/Iss", Actions = new List<FieldAction> { } };
			compQtyAvailField = new Field { Name = "CompQtyAvail", Visible = false, ReadOnly = true, Label = "Qty Available", Actions = new List<FieldAction> { } };
			binLocationField = new Field { Name = "Bin", Visible = false, ReadOnly = false, Label = "Bin", Actions = new List<FieldAction> { new FieldAction("Enter", Resources.Tool_Enter, BinProceed),
				DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupBinNumber, BinLookup),
				new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)}
			};
			// The lot and serial fields share LotSerialLookup, which chooses the lot list or the
			// serial list from the current component's valuation.
			lotNumberField = new Field { Name = "LotNumber", Visible = false, ReadOnly = false, Label = "Lot Number", Actions = new List<FieldAction> { new FieldAction("Enter", Resources.Tool_Enter, LotProceed),
				DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupLotNumber, LotSerialLookup),
				new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)}
			};
			distQtyField = new Field { Name = "DistQuantity", Visible = false, ReadOnly = false, Label = "Dist Qty", NumericOnly = true, Actions = new List<FieldAction> { new FieldAction("Enter", Resources.Tool_Enter, DistQuantityProceed),
				new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)} };
			serialNumberField = new Field { Name = "SerialNumber", Visible = false, ReadOnly = false, Label = "Serial Number", Actions = new List<FieldAction> { new FieldAction("Enter", Resources.Tool_Enter, SerialProceed),
				DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupSerialNumber, LotSerialLookup),
				new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)}
			};

			Fields = new List<Field> { employeeField, workTicketField, reqShpQtyField, startingStepField, endingStepField, parentQtyField, componentField, compDescField,
				compUOMField, compQtyReqIssField, compQtyAvailField, binLocationField, lotNumberField, distQtyField, serialNumberField};

			// Without the employee prompt, the employee field is removed and Fields[0] becomes the
			// work-ticket field. CreatePopulateItem then writes an empty employee number while
			// CurrentEmployee is null.
			if (!DeviceSettings.CurrentProfile.HasMaterialAutoIssuePromptEmployee)
			{
				Fields.Remove(Fields[0]);
			}

			// Making Fields[0] visible matters when it is the work-ticket field, which was created
			// hidden.
			CurrentField = Fields[0];
			CurrentField.Visible = true;
		}

		/// <summary>
		/// Flips whether zero-quantity lines are requested, mirrors the state in the client and
		/// refocuses. It affects the component list only on the next GetAllWTStepComponentsAsync
		/// call, which happens at the next parent-quantity entry.
		/// </summary>
		private void ToggleIssZeroQtyLines()
		{
			this.UseZeroIssQtyLines = !this.UseZeroIssQtyLines;
			DesktopClient.SetIssZeroqQtyLines(this.UseZeroIssQtyLines);
			DesktopClient.ActivateInputFor(CurrentField);

		}

		/// <summary>
		/// Synchronous action target for the dist-quantity field. The returned task is not awaited,
		/// and DistQuantityProceedAsync catches and reports its own exceptions.
		/// </summary>
		private void DistQuantityProceed() { DistQuantityProceedAsync(); }

		/// <summary>
		/// Records one distribution for the current bin or lot after checking that the quantity is
		/// positive, within QtyOH and within the component's QuantityLeft. For example, with QtyOH
		/// 6 and 4 left, entering 5 passes the QtyOH check and is refused by the QuantityLeft
		/// check. A completed component has its lines queued in standard units and the walk moves
		/// on; otherwise the user returns to the lot field (valuation 5) or the bin field for
		/// another distribution.
		/// </summary>
		private async Task DistQuantityProceedAsync()
		{
			DesktopClient.Announce();
			bool bPopMsg = false;
			string strMsg = string.Empty;
			try
			{
				decimal _quantity = decimal.One;
				CurrentField.Value = DesktopClient.activeTextBox.Text.Trim();
				CurrentField.FormatText(DeviceSettings.CurrentCompany.NumberOfDecimalPlacesInQty);

				if (!decimal.TryParse(CurrentField.Value.ToString(), out _quantity))
				{
					await DesktopClient.ShowMessageBoxAsync("Error", "Not a valid quantity.");
					DesktopClient.ActivateInputFor(distQtyField);
					return;
				}

				if (_quantity <= decimal.Zero)
				{
					await DesktopClient.ShowMessageBoxAsync("Error", "Negative/Zero Quantity is not allowed.");
					DesktopClient.ActivateInputFor(distQtyField);
					return;
				}

				if (_quantity > QtyOH)
				{
					await DesktopClient.ShowMessageBoxAsync(Title, $"Quantity {_quantity.ToString(DeviceSettings.DigitPattern)} exceeds quantity available {QtyOH.ToString(DeviceSettings.DigitPattern)}.");
					DesktopClient.ActivateInputFor(distQtyField);
					return;
				}

				if (_quantity > _CurrentComponent.QuantityLeft)
				{
					await DesktopClient.ShowMessageBoxAsync(Title, $"Quantity {_quantity.ToString(DeviceSettings.DigitPattern)} exceeds quantity left to pick {_CurrentComponent.QuantityLeft.ToString(DeviceSettings.DigitPattern)}.");
					DesktopClient.ActivateInputFor(distQtyField);
					return;
				}

				DesktopClient.PlaySuccess();

				// Valuations below 5 are distributed without a lot; otherwise the lot field's
				// value is used. Convert.ToInt32 throws on a non-numeric valuation, and the catch
				// reports it.
				UpdateComponentDistribution(_quantity, (Convert.ToInt32(_CurrentComponent.Valuation) < 5 ? "" : lotNumberField.Value));

				if (IsComponentCompleted())
				{
					_CurrentComponent.StepDistribution.ForEach(c => _PopulateList.Add(CreatePopulateItem(c.DistQuantityStandardUom, c.BinLocation, c.LotSerialNo)));
					await MoveToNextComponent();
					return;
				}

				if (_CurrentComponent.Valuation.Equals("5"))
				{
					CurrentField = lotNumberField;
				}
				else
				{
					// Setting the flag makes the DisplayComponentInfo call below show warehouse
					// availability instead of the previous bin's quantity.
					showWhseQtyAvail = true;
					CurrentField = binLocationField;
				}

				AdjustVisibleFields(CurrentField);
				CurrentField.Value = string.Empty;

				DesktopClient.ActivateInputFor(CurrentField);

				DisplayComponentInfo();

			}
			catch (Exception err)
			{
				LogWriterClass.WriteLog("MaterialAutoIssuesApplication.DistQuantityProceed", $"Error raised: {err.Message}");
				bPopMsg = true;
				strMsg = err.Message;
			}

			finally
			{
				if (bPopMsg)
				{
					await DesktopClient.ShowMessageBoxAsync("" + Title + " Error", strMsg);
				}
			}
		}

		/// <summary>
		/// Appends one distribution line to the current component and deducts its quantity from the
		/// shared availability figures. The bin is recorded only for multi-bin components, and the
		/// standard-UOM quantity is qty times the conversion factor; for example, 2 at factor 12
		/// gives 24. Exceptions are only logged, so the caller continues as if the line had been
		/// added.
		/// </summary>
		private void UpdateComponentDistribution(decimal qty, string lotSerial)
		{
			try
			{
				_CurrentComponent.StepDistribution.Add(new WorkTicketStepDist
				{
					BinLocation = _CurrentComponent.IsMultiBinEnabled ? CurrentBinCode : string.Empty,
					LotSerialNo = lotSerial,
					DistQuantity = qty,
					DistQuantityStandardUom = qty * _CurrentComponent.UnitOfMeasureConvFactor,
				});

				// Every component row with the same warehouse and item is reduced, not only the
				// current one, so a later step that needs the same item sees the stock already
				// taken.
				_ComponentList.Where(c => c.WarehouseCode == _CurrentComponent.WarehouseCode && c.ItemCode == _CurrentComponent.ItemCode).ToList().ForEach(comp => comp.WarehouseQuantityAvailable -= qty);
				// QtyOH and, for multi-bin components, the bin's availability shrink by the same
				// amount, so a second distribution from the same bin or lot is checked against
				// what is left.
				QtyOH -= qty;
				if (_CurrentComponent.IsMultiBinEnabled)
				{
					_CurrentComponent.CurrentBinQuantityAvailable -= qty;
				}
			}
			catch (Exception e)
			{
				LogWriterClass.WriteLog("MaterialAutoIssuesApplication.UpdateComponentDistribution", $"Error raised: {e.Message}");
				return;
			}
		}

		/// <summary>
		/// Handles the case where no component needs bins, lots or serials. It checks each
		/// component in order against warehouse availability, adds its QuantityRequired to
		/// QuantityIssued and queues it in standard units. The list is posted through DoPopulate
		/// only if every component passed; the first shortfall shows a message and stops without
		/// posting. Either way, the screen returns to an empty work-ticket field.
		/// </summary>
		private async Task BuildNonDistPopulateListAsync()
		{
			bool bPopMsg = false;
			string strMsg = string.Empty;
			try
			{
				bool processList = false;
				foreach (WorkTicketStep component in _ComponentList)
				{
					_CurrentComponent = component;
					if (IsComponentHasWhseQtyAvailable())
					{
						decimal _quantity = _CurrentComponent.QuantityRequired;

						// QuantityLeft minus the requested quantity must not go negative, so a
						// QuantityRequired larger than what is still open on the component stops
						// the whole issue.
						if (_CurrentComponent.QuantityLeft - _quantity < decimal.Zero)
						{
							await DesktopClient.ShowMessageBoxAsync(Title, $"Quantity {_quantity.ToString(DeviceSettings.DigitPattern)} exceeds quantity left to pick {_CurrentComponent.QuantityLeft.ToString(DeviceSettings.DigitPattern)}.");
							processList = false;
							break;
						}

						component.QuantityIssued += _quantity;
						// This deduction matches on item code only, so rows of the same item are
						// reduced regardless of warehouse.
						_ComponentList.Where(c => c.ItemCode == component.ItemCode).ToList().ForEach(comp => comp.WarehouseQuantityAvailable -= _quantity);
						// The queued quantity is converted to standard units; for example, 4 at
						// factor 12 is queued as 48.
						_quantity *= component.UnitOfMeasureConvFactor;
						_PopulateList.Add(CreatePopulateItem(_quantity));
						processList = true;
					}
					else
					{
						await DesktopClient.ShowMessageBoxAsync("Error", $"There is not enough Quantity available of Component {_CurrentComponent.ItemCode}. Parent item {_workTicket.ParentItemCode} requires {_CurrentComponent.QuantityRequired} quantity of component {_CurrentComponent.ItemCode} but there is only {_CurrentComponent.WarehouseQuantityAvailable} available. Auto issue is canceled.");
						processList = false;
						break;
					}
				}

				if (processList)
				{
					await DoPopulate();
				}

				CurrentField = workTicketField;
				CurrentField.Value = string.Empty;
				AdjustVisibleFields(CurrentField);
				DesktopClient.ActivateInputFor(CurrentField);
			}
			catch (Exception err)
			{
				LogWriterClass.WriteLog("MaterialAutoIssuesApplication.BuildNonDistPopulateListAsync", $"Error raised: {err.Message}");
				bPopMsg = true;
				strMsg = err.Message;
			}

			finally
			{
				if (bPopMsg)
				{
					await DesktopClient.ShowMessageBoxAsync("" + Title + " Error", strMsg);
				}
			}
		}

		/// <summary>
		/// True when the component's remaining quantity fits within warehouse availability. Both
		/// are in component units after QuantityProceedAsync's conversion, and a remaining quantity
		/// equal to availability counts as enough.
		/// </summary>
		private bool IsComponentHasWhseQtyAvailable()
		{
			return _CurrentComponent.QuantityLeft <= _CurrentComponent.WarehouseQuantityAvailable;
		}

		/// <summary>
		/// A component counts as done once QuantityLeft reaches zero or below; callers check this
		/// right after adding a distribution.
		/// </summary>
		private bool IsComponentCompleted()
		{
			return _CurrentComponent.QuantityLeft <= decimal.Zero;
		}

		/// <summary>
		/// Sums the DistQuantity already recorded against the given bin across all components with
		/// the current warehouse and item, in component units. It returns zero while there is no
		/// component list or current component. For example, two steps that each took 2 from bin A
		/// give 4 for bin A.
		/// </summary>
		private decimal GetComponentBinDistQty(string binLocation)
		{
			decimal iBinDistQty = default(decimal);
			if (_ComponentList != null && _CurrentComponent != null && _CurrentComponent.StepDistribution != null)
			{
				_ComponentList.ForEach(comp =>
				{
					if (comp.StepDistribution != null && comp.WarehouseCode == _CurrentComponent.WarehouseCode && comp.ItemCode == _CurrentComponent.ItemCode)
					{
						iBinDistQty += comp.StepDistribution.Where(c => c.BinLocation == binLocation).Sum(c => c.DistQuantity);
					}
				});
			}

			return iBinDistQty;
		}

		/// <summary>
		/// Sums the distributed quantity for a lot or serial across components with the current
		/// warehouse and item. For multi-bin components, only lines in CurrentBinCode count, so the
		/// same lot in another bin is not subtracted.
		/// </summary>
		private decimal GetComponentLotSerialDistQty(string lotSerialNo)
		{
			decimal iLotDistQty = default(decimal);
			if (_ComponentList != null && _CurrentComponent != null && _CurrentComponent.StepDistribution != null)
			{
				_ComponentList.ForEach(comp =>
				{
					if (comp.StepDistribution != null && comp.WarehouseCode == _CurrentComponent.WarehouseCode && comp.ItemCode == _CurrentComponent.ItemCode)
					{
						if (comp.IsMultiBinEnabled)
						{
							iLotDistQty += comp.StepDistribution.Where(c => c.BinLocation == CurrentBinCode.NullToEmptyString() && c.LotSerialNo == lotSerialNo).Sum(c => c.DistQuantity);
						}
						else
						{
							iLotDistQty += comp.StepDistribution.Where(c => c.LotSerialNo == lotSerialNo).Sum(c => c.DistQuantity);
						}
					}
				});
			}

			return iLotDistQty;
		}


		/// <summary>
		/// Issues the whole remaining quantity of a multi-bin component without a lot or serial
		/// from the profile's default bin, without asking the user. It validates the bin, skipping
		/// pallets as BinProceedAsync does, and computes QtyOH net of earlier distributions. If the
		/// remaining quantity fits, it records one distribution, queues the lines in standard units
		/// and moves on. Exceptions are swallowed without logging.
		/// </summary>
		private async Task UseComponentFromDefaultBinAsync()
		{
			try
			{
				string strDefaultBin = DeviceSettings.CurrentUser.MFProfile.MaterialCompletionDefaultBin.Trim();
				ResponseSet responseQty = await GetValidateBinResponseAsync(strDefaultBin, true);
				if (responseQty == null)
				{
					await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating default Bin " + strDefaultBin + ".");
					CurrentField.Value = string.Empty;
					AdjustVisibleFields(CurrentField);
					DesktopClient.ActivateInputFor(CurrentField);
					return;
				}

				if (!responseQty.ErrorDescription.IsNullOrEmpty())
				{
					await DesktopClient.ShowMessageBoxAsync("Error", responseQty.ErrorDescription.Contains("pallet") ? "You cannot auto issue component " + _CurrentComponent.ItemCode + " from Bin " + strDefaultBin + " because this component exists in pallet only." : responseQty.ErrorDescription);
					CurrentField.Value = string.Empty;
					AdjustVisibleFields(CurrentField);
					DesktopClient.ActivateInputFor(CurrentField);
					return;
				}

				CurrentBinCode = CurrentField.Value = strDefaultBin;
				QtyOH = compQtyAvailField.ValueAsDecimal = responseQty.DecimalValue / _CurrentComponent.UnitOfMeasureConvFactor - GetComponentBinDistQty(CurrentBinCode);

				// For example, if 4 are still needed and QtyOH is 6, all 4 are issued; with QtyOH
				// 3, the method shows the shortfall, puts focus on the dist-quantity input and
				// stops.
				decimal _quantity = _CurrentComponent.QuantityLeft;

				if (_quantity > QtyOH)
				{
					await DesktopClient.ShowMessageBoxAsync(Title, $"Quantity {_quantity.ToString(DeviceSettings.DigitPattern)} exceeds quantity available {QtyOH.ToString(DeviceSettings.DigitPattern)}.");
					DesktopClient.ActivateInputFor(distQtyField);
					return;
				}

				UpdateComponentDistribution(_quantity, string.Empty);

				if (IsComponentCompleted())
				{
					_CurrentComponent.StepDistribution.ForEach(c => _PopulateList.Add(CreatePopulateItem(c.DistQuantityStandardUom, c.BinLocation, c.LotSerialNo)));
				}

				await MoveToNextComponent();
			}
			catch (Exception)
			{
			}
		}


		/// <summary>
		/// Advances the walk to the next unfinished component and sets up its input, recursing past
		/// components that need no input. Past the last component, it posts _PopulateList through
		/// DoPopulate and resets to the work-ticket field. Components without a bin, lot or serial
		/// are queued automatically when warehouse stock covers them; a shortfall sends the user
		/// back to the quantity field and ends the walk without posting.
		/// </summary>
		private async Task MoveToNextComponent()
		{

			_CurrentCompIndex++;
			// The index -1 from QuantityProceedAsync becomes 0 on the first call; once it passes
			// Count - 1, every component has been handled.
			if (_CurrentCompIndex > _ComponentList.Count - 1)
			{
				await DoPopulate();
				CurrentField = workTicketField;
				CurrentField.Value = string.Empty;
				AdjustVisibleFields(CurrentField);
				DesktopClient.ActivateInputFor(CurrentField);
				return;
			}
			else
			{
				_CurrentComponent = _ComponentList[_CurrentCompIndex];
				// Components whose remaining quantity is already zero or less are skipped, for
				// example when the cap in QuantityProceedAsync left nothing to issue.
				if (IsComponentCompleted())
				{
					await MoveToNextComponent();
					return;
				}
				else
				{
					showWhseQtyAvail = true;
					if (_CurrentComponent.IsMultiBinEnabled)
					{
						DisplayComponentInfo();
						CurrentField = binLocationField;
						// With no default bin configured, the user chooses a bin. With one
						// configured, lot and serial components run it through BinProceedAsync as
						// if typed, so they still stop at the lot or serial field, while other
						// components are issued from it entirely by
						// UseComponentFromDefaultBinAsync.
						if (DeviceSettings.CurrentUser.MFProfile.MaterialCompletionDefaultBin.IsNullOrEmpty())
						{
							AdjustVisibleFields(CurrentField);
							CurrentField.Value = string.Empty;
						}
						else
						{
							if (_CurrentComponent.Valuation.Equals("5") || _CurrentComponent.Valuation.Equals("6"))
							{
								DesktopClient.ActivateInputFor(CurrentField);
								DesktopClient.activeTextBox.Text = CurrentField.Value = DeviceSettings.CurrentUser.MFProfile.MaterialCompletionDefaultBin.Trim();
								await BinProceedAsync();
								return;
							}

							await UseComponentFromDefaultBinAsync();
							return;
						}
					}
					else if (_CurrentComponent.Valuation.Equals("5"))
					{
						DisplayComponentInfo();
						CurrentField = lotNumberField;
						AdjustVisibleFields(CurrentField);
						CurrentField.Value = string.Empty;
					}
					else if (_CurrentComponent.Valuation.Equals("6"))
					{
						DisplayComponentInfo();
						// The lot and dist-quantity fields are hidden for serial components,
						// because SerialProceedAsync issues each serial as one unit with no
						// quantity entry.
						lotNumberField.Visible = false;
						distQtyField.Visible = false;
						CurrentField = serialNumberField;
						AdjustVisibleFields(CurrentField);
						CurrentField.Value = string.Empty;
					}
					else if (IsComponentHasWhseQtyAvailable())
					{
						// The component is queued at its full QuantityRequired in standard units,
						// and no distribution line is added for it. For example, 3 required at
						// factor 12 is queued as 36.
						_PopulateList.Add(CreatePopulateItem(_CurrentComponent.QuantityRequired * _CurrentComponent.UnitOfMeasureConvFactor));
						await MoveToNextComponent();
						return;
					}
					else
					{
						CurrentField = parentQtyField;
						AdjustVisibleFields(CurrentField);
						CurrentField.Value = string.Empty;
						DesktopClient.ActivateInputFor(CurrentField);
						await DesktopClient.ShowMessageBoxAsync("Error", $"There is not enough Quantity available of Component {_CurrentComponent.ItemCode}. Parent item {_workTicket.ParentItemCode} requires {_CurrentComponent.QuantityRequired} quantity of component {_CurrentComponent.ItemCode} but there is only {_CurrentComponent.WarehouseQuantityAvailable} available. Auto issue is canceled.");
						return;
					}


					// Reached only by the branches that stop for user input (bin without a
					// default, lot, serial) to focus the chosen field.
					DesktopClient.ActivateInputFor(CurrentField);
				}
			}
		}

		/// <summary>
		/// Chooses the field that follows a valid bin from the component's valuation: neither 5 nor
		/// 6 goes to dist quantity, 5 to the lot field and 6 to the serial field. It uses Contains
		/// where other methods use Equals, and the later checks overwrite the earlier ones.
		/// </summary>
		private async Task SetInputAfterBin()
		{
			bool bPopMsg = false;
			string strMsg = string.Empty;
			try
			{
				if (!_CurrentComponent.Valuation.Contains("5") && !_CurrentComponent.Valuation.Contains("6"))
				{
					CurrentField = distQtyField;
				}
				if (_CurrentComponent.Valuation.Contains("5"))
				{
					CurrentField = lotNumberField;
				}
				if (_CurrentComponent.Valuation.Contains("6"))
				{
					CurrentField = serialNumberField;
				}
			}
			catch (Exception err)
			{
				LogWriterClass.WriteLog("MaterialAutoIssueApplication.SetInputAfterBin", $"Error raised: {err.Message}");
				bPopMsg = true;
				strMsg = err.Message;
			}

			finally
			{
				if (bPopMsg)
				{
					await DesktopClient.ShowMessageBoxAsync("" + Title + " Error", strMsg);
				}
			}

		}

		/// <summary>
		/// Posts _PopulateList and clears it afterwards. On a server error the user may retry,
		/// which recurses; declining falls through to the clear, so the queued items are dropped.
		/// Exceptions are swallowed silently.
		/// </summary>
		private async Task DoPopulate()
		{
			try
			{
				ResponseSet responsePopulate = await PopulateMaterialAutoIssueAsync();
				if (!responsePopulate.ErrorDescription.IsNullOrEmpty())
				{
					if (await DesktopClient.ShowMessageBoxAsync("Error", "Server returned this message: " + responsePopulate.ErrorDescription + "\nWould you like to try again ?", true) == DialogResult.Yes)
					{
						await DoPopulate();
						return;
					}
				}

				_PopulateList.Clear();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Shows the current component's item, description, UOM, required quantity,
		/// TotalDistQuantity and availability, and makes those fields visible. For a multi-bin
		/// component, availability is the current bin's quantity unless showWhseQtyAvail is set. In
		/// that case, and for all other components, it is warehouse availability. The flag is
		/// cleared afterwards.
		/// </summary>
		private void DisplayComponentInfo()
		{
			componentField.Value = _CurrentComponent.ItemCode;
			compDescField.Value = _CurrentComponent.ItemCodeDesc;
			compUOMField.Value = _CurrentComponent.UnitOfMeasure;
			compQtyReqIssField.Value = string.Format("{0}/{1}", _CurrentComponent.QuantityRequired.ToString(DeviceSettings.DigitPattern),
				_CurrentComponent.TotalDistQuantity.ToString(DeviceSettings.DigitPattern));
			compQtyAvailField.ValueAsDecimal = !showWhseQtyAvail && _CurrentComponent.IsMultiBinEnabled ?
			_CurrentComponent.CurrentBinQuantityAvailable : _CurrentComponent.WarehouseQuantityAvailable;

			componentField.Visible = true;
			compDescField.Visible = true;
			compUOMField.Visible = true;
			compQtyReqIssField.Visible = true;
			compQtyAvailField.Visible = true;
			showWhseQtyAvail = false;
		}


		/// <summary>
		/// Asks the server to validate a bin for the current warehouse and item, passing
		/// skipPallet; the warehouse, item and bin are URL-escaped. If the request throws, the
		/// exception is logged and a new, empty ResponseSet is returned instead of null.
		/// </summary>
		private async Task<ResponseSet> GetValidateBinResponseAsync(string binCode, bool skipPallet)
		{
			ResponseSet oResponse = new ResponseSet();
			try
			{
				oResponse = await DesktopClient.GetJsonAsync<ResponseSet>(string.Format
					("PartsUsage/ValidateBin?warehouseCode={0}&itemCode={1}&binCode={2}&skipPallet={3}&companyCode={4}",
				ExtensionMethod.ToUrlFriendly(_CurrentComponent.WarehouseCode),
				ExtensionMethod.ToUrlFriendly(_CurrentComponent.ItemCode),
				ExtensionMethod.ToUrlFriendly(binCode), skipPallet,
				DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()), "Please wait. Validating Bin...", true, compress: CompressionRequestMode.Gzip);
			}
			catch (Exception e)
			{
				LogWriterClass.WriteLog("MaterialAutoIssueApplication.GetValidateBinResponseAsync", $"Error raised: {e.Message}");
			}

			return oResponse;
		}

		/// <summary>
		/// Requests the bins for the current warehouse and item. The work ticket and line key are
		/// sent empty, isReturnTransaction is false, and pallets are allowed only when the profile
		/// permits them and UseMultiBin is set. If the request throws, the default result with an
		/// empty record list is returned.
		/// </summary>
		private async Task<Lookup<BinLookupMicro>> GetBinLookupAsync()
		{
			Lookup<BinLookupMicro> oResponse = new Lookup<BinLookupMicro>() { RecordList = new List<BinLookupMicro>() };
			try
			{
				oResponse = await DesktopClient.GetJsonAsync<Lookup<BinLookupMicro>>(string.Format
					("PartsUsage/BinLookup?companyCode={0}&warehouseCode={1}&itemCode={2}&workTicket={3}&lineKey={4}&appModule={5}&isReturnTransaction={6}&allowPallets={7}",
				DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(),
				ExtensionMethod.ToUrlFriendly(_CurrentComponent.WarehouseCode),
				ExtensionMethod.ToUrlFriendly(_CurrentComponent.ItemCode),
				string.Empty,
				string.Empty,
				DeviceSettings.CurrentCompany.ApplicationModule,
				false,
				DeviceSettings.CurrentProfile.HasPartsUsageAllowUsePallets && UseMultiBin), "Please wait. Loading Bin locations...", true, compress: CompressionRequestMode.Gzip);
			}
			catch (Exception e)
			{
				LogWriterClass.WriteLog("MaterialAutoIssueApplication.GetBinLookupAsync", $"Error raised: {e.Message}");
			}

			return oResponse;
		}

		/// <summary>
		/// Requests the components of the current work ticket between the starting and ending step
		/// values, along with the zero-quantity-lines flag; the step values are sent as entered. If
		/// the request throws, a Lookup with default fields is returned.
		/// </summary>
		private async Task<Lookup<WorkTicketStep>> GetAllWTStepComponentsAsync()
		{
			Lookup<WorkTicketStep> oResponse = new Lookup<WorkTicketStep>();
			try
			{
				oResponse = await DesktopClient.GetJsonAsync<Lookup<WorkTicketStep>>(string.Format
					("PartsUsage/GetAllWTStepComponents?workTicketNo={0}&startingStep={1}&endingStep={2}&appModule={3}&useZeroQtyLines={4}&companyCode={5}",
				_workTicket.WTNumber,
				startingStepField.Value, endingStepField.Value,
				DeviceSettings.CurrentCompany.ApplicationModule,
				UseZeroIssQtyLines, DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()), "Please wait. Loading components...", true, compress: CompressionRequestMode.Gzip);
			}
			catch (Exception e)
			{
				LogWriterClass.WriteLog("MaterialAutoIssuesApplication.GetAllWTStepComponentsAsync", $"Error raised: {e.Message}");
			}

			return oResponse;
		}

		/// <summary>
		/// Builds one populate item for the current component and step. A WorkTicketLookup built
		/// from the work ticket number and application module supplies the sales order number. The
		/// quantity, bin and lot or serial come from the caller, a null bin or lot becomes empty,
		/// and AccumulateQty is false. The employee number is empty when no employee has been
		/// identified.
		/// </summary>
		private PopulatePartsUsageItem CreatePopulateItem(decimal qty, string binLocation = "", string lotSerialNo = "")
		{
			WorkTicketLookup _selectedItem = new WorkTicketLookup(_workTicket.WTNumber, false, DeviceSettings.CurrentCompany.ApplicationModule)
			{
				WTStep = _CurrentComponent.StepNo
			};

			return new PopulatePartsUsageItem
			{
				MasUserID = DeviceSettings.CurrentUser.UserCode,
				DeviceID = DeviceSettings.DeviceId,
				WarehouseCode = _CurrentComponent.WarehouseCode,
				ItemCode = _CurrentComponent.ItemCode,
				LineKey = _CurrentComponent.LineKey,
				Valuation = _CurrentComponent.Valuation,
				UOM = StandardUOM,
				Qty = qty,
				BinLocation = binLocation.NullToEmptyString(),
				Lotsn = lotSerialNo.NullToEmptyString(),
				CompanyCode = DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(),
				AccumulateQty = false,
				SONumber = _selectedItem.SalesOrderNo.NullToEmptyString(),
				WTNumber = _selectedItem.WTNumber,
				WTStep = _selectedItem.WTStep,
				EmployeeNumber = CurrentEmployee == null ? string.Empty : CurrentEmployee.ToString()
			};
		}

		/// <summary>
		/// Validates a lot or serial for the current warehouse and item. The bin is included only
		/// for multi-bin components, and the pallet number is sent empty. Valuation 5 gets the lot
		/// wording for the wait message, and any other valuation the serial wording. If the request
		/// throws, it is logged and an empty ResponseSet is returned.
		/// </summary>
		private async Task<ResponseSet> GetValidateLotSerialResponseAsync(string lotSerialNo)
		{
			ResponseSet oResponse = new ResponseSet();
			try
			{
				string strUrl = string.Empty;
				string strLoadingMessage = string.Empty;

				strUrl = string.Format
					("PartsUsage/ValidateLotSerial?warehouseCode={0}&itemCode={1}&binCode={2}&lotSerialNo={3}&palletNo={4}&companyCode={5}",
					ExtensionMethod.ToUrlFriendly(_CurrentComponent.WarehouseCode),
					ExtensionMethod.ToUrlFriendly(_CurrentComponent.ItemCode),
					_CurrentComponent.IsMultiBinEnabled ? CurrentBinCode.NullToEmptyString() : string.Empty,
					ExtensionMethod.ToUrlFriendly(lotSerialNo),
					string.Empty,
					DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString());

				if (_CurrentComponent.Valuation.Equals("5"))
				{
					strLoadingMessage = "Please wait. Validating Lot number...";
				}
				else
				{
					strLoadingMessage = "Please wait. Validating Serial number...";
				}

				oResponse = await DesktopClient.GetJsonAsync<ResponseSet>(strUrl, strLoadingMessage, true, compress: CompressionRequestMode.Gzip);
			}
			catch (Exception e)
			{
				LogWriterClass.WriteLog("MaterialAutoIssuesApplication.GetValidateLotSerialResponseAsync", $"Error raised: {e.Message}");
			}

			return oResponse;
		}

		/// <summary>
		/// Lists lots or serials for the current warehouse and item in the same way, sending the
		/// bin only for multi-bin components. If the request throws, the default result with an
		/// empty record list is returned.
		/// </summary>
		private async Task<Lookup<LotSnLookup>> GetLotSerialLookupAsync()
		{
			Lookup<LotSnLookup> oResponse = new Lookup<LotSnLookup>() { RecordList = new List<LotSnLookup>() };
			try
			{
				string strUrl = string.Empty;
				string strLoadingMessage = string.Empty;

				strUrl = string.Format("PartsUsage/LotSnLookup?warehouseCode={0}&itemCode={1}&binCode={2}&palletNo={3}&companyCode={4}",
					ExtensionMethod.ToUrlFriendly(_CurrentComponent.WarehouseCode),
					ExtensionMethod.ToUrlFriendly(_CurrentComponent.ItemCode),
					_CurrentComponent.IsMultiBinEnabled ? CurrentBinCode.NullToEmptyString() : string.Empty,
					string.Empty,
					DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString());

				if (_CurrentComponent.Valuation.Equals("5"))
				{
					strLoadingMessage = "Please wait. Loading Lot numbers...";
				}
				else
				{
					strLoadingMessage = "Please wait. Loading Serial numbers...";
				}

				oResponse = await DesktopClient.GetJsonAsync<Lookup<LotSnLookup>>(strUrl, strLoadingMessage, true, compress: CompressionRequestMode.Gzip);
			}
			catch (Exception e)
			{
				LogWriterClass.WriteLog("MaterialAutoIssuesApplication.GetLotSerialLookupAsync", $"Error raised: {e.Message}");
			}

			return oResponse;
		}

		/// <summary>
		/// Posts _PopulateList to the server. If the request throws, it is logged and its message
		/// is copied into ErrorDescription, so DoPopulate treats it like a server error and offers
		/// a retry.
		/// </summary>
		private async Task<ResponseSet> PopulateMaterialAutoIssueAsync()
		{
			ResponseSet oResult = new ResponseSet();
			try
			{
				oResult = await DesktopClient.PostJsonResponseSetAsync(string.Format
					("PartsUsage/PopulateMaterialAutoIssueComponents?companyCode={0}&appModule={1}", DeviceSettings.CurrentCompanyCode, DeviceSettings.CurrentCompany.ApplicationModule),
					_PopulateList, "Writing collected data..", true, 45, CompressionRequestMode.None);
			}
			catch (Exception e)
			{
				LogWriterClass.WriteLog("MaterialAutoIssuesApplication.PopulateMaterialAutoIssueAsync", $"Error raised: {e.Message}");
				oResult.ErrorDescription = e.Message;
			}

			return oResult;
		}
	}
}
