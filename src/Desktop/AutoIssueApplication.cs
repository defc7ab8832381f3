/*
 * Drives a field-by-field screen that auto-issues work-ticket component material: an optional
 * employee, a work ticket, a starting step, an ending step and a parent quantity are validated in
 * that order, and each Proceed method moves CurrentField on. QuantityProceedAsync loads the
 * components for the step range and scales each one to the parent quantity. It then issues them
 * all at once, or walks them through MoveToNextComponent to collect bin, lot, serial and quantity
 * entries. Finished components become lines in _PopulateList, which DoPopulate sends, and
 * PostAsync asks the server to process what was written.
 */
using Evtetro.WMS.Desktop.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Evtetro.Common;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Properties;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// Keeps the state of one auto-issue pass in instance fields. Later steps read what earlier
    /// ones stored: step lookups, quantity entry and populate lines all read _workTicket, which
    /// only WorkTicketProceedAsync assigns, so the Proceed methods depend on running in screen
    /// order.
    /// </summary>
    public class AutoIssueApplication : EvtetroApplication
    {
        /// <summary>
        /// Set by WorkTicketProceedAsync from the first validated record. QuantityProceedAsync
        /// later writes ParentQuantity onto it, and the component scaling reads QuantityOrdered
        /// from it.
        /// </summary>
        private WorkTicketDetail _workTicket;
        /// <summary>
        /// Lines waiting for DoPopulate. QuantityProceedAsync gives it a new empty list on each
        /// pass, and finished components append their entries to it.
        /// </summary>
        private List<PopulatePartsUsageItem> _PopulateList;
        /// <summary>
        /// Components returned for the chosen step range, with QuantityRequired already scaled to
        /// the parent quantity. Each one gets a fresh StepDistribution list before distribution
        /// starts.
        /// </summary>
        private List<WorkTicketStep> _ComponentList;
        /// <summary>
        /// Position in _ComponentList. It is set to -1 before the first MoveToNextComponent call
        /// because that method increments it before reading the list.
        /// </summary>
        private int _CurrentCompIndex;
        /// <summary>
        /// The component that bin, lot, serial and distribution input apply to.
        /// BuildNonDistPopulateListAsync also sets it while looping so that CreatePopulateItem and
        /// the messages read the right line.
        /// </summary>
        private WorkTicketStep _CurrentComponent;
        /// <summary>
        /// One-shot flag for DisplayComponentInfo. When it is true, the next display shows the
        /// warehouse figure even for a multi-bin component, and the display then resets it to
        /// false.
        /// </summary>
        private bool showWhseQtyAvail;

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
        /// Quantity still available at the chosen bin or lot, in the component's unit of measure,
        /// after the entries already distributed in this pass are subtracted.
        /// DistQuantityProceedAsync rejects any entry above it, and UpdateComponentDistribution
        /// lowers it.
        /// </summary>
        public decimal QtyOH { get; private set; }

        #region Application Setup
        /// <summary>
        /// Default entry point, which uses the auto-issue title and key and the OneByOne mode.
        /// </summary>
        public AutoIssueApplication()
            : this("Auto Issue", "AutoIssue", ApplicationMode.OneByOne)
        { }

        public AutoIssueApplication(string title, string key, ApplicationMode mode)
            : base(title, key, mode)
        {
            // Starts with no screen-level actions; each Field carries its own action list, built
            // in CreateInputFields.
            this.Actions = new List<FieldAction>();
        }

        /// <summary>
        /// Runs base initialisation first, then resets the zero-quantity toggle, builds the fields
        /// and composes the URL that PostAsync calls.
        /// </summary>
        public override async Task Init(string firstField = null, string firstFieldValue = null)
        {
            await base.Init(firstField, firstFieldValue);
            // Starts each session with zero-issue-quantity lines excluded; ToggleIssZeroQtyLines
            // flips this, and GetAllWTStepComponentsAsync sends it as useZeroQtyLines.
            this.UseZeroIssQtyLines = false;

            CreateInputFields();
            // The URL carries the AutoIssue transaction code as an integer and the company ERP
            // code, or an empty string when that code is null.
            PostUrl = string.Format("Populate/ProceedManufacturingTransactions?tranCode={0}&companyCode={1}", (int)ExtensionMethod.TransactionCode.AutoIssue, DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString());
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Validates the typed employee number against the server and, on success, shows the
        /// employee's name and moves to the work ticket field. Any exception is logged and shown
        /// after the try block.
        /// </summary>
        public override async Task EmployeeNoProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                DesktopClient.Announce(true);
                string strEmpNum = DesktopClient.activeTextBox.Text.Trim();

                EmployeeInquiryService svr = new EmployeeInquiryService();
                // Validation is requested under the PartsUsage transaction code rather than
                // AutoIssue.
                var lkup = await svr.ValidateEmployeeNumber(strEmpNum, ExtensionMethod.TransactionCode.PartsUsage);

                // A server error message takes priority over the record count, and input is
                // reactivated on this branch so the user can retype.
                if (!lkup.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", lkup.ErrorDescription, false, false, false);
                    DesktopClient.UnlockScreen();
                    DesktopClient.ActivateInputFor(CurrentField);
                    bIsValidating = false;
                    return;
                }

                // An empty result unlocks the screen but leaves focus where it is.
                if (lkup.RecordList.Count == 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Employee not found.", false, false, false);
                    DesktopClient.UnlockScreen();
                    bIsValidating = false;
                    return;
                }

                DesktopClient.PlaySuccess();
                this.CurrentEmployee = lkup.RecordList.First();

                // When the employee record reports IsEmpty, its ToString form is shown; otherwise
                // the text is "Last, First".
                CurrentField.Value = this.CurrentEmployee.IsEmpty ?
                    this.CurrentEmployee.ToString() : this.CurrentEmployee.EmployeeLastName + ", " + this.CurrentEmployee.EmployeeFirstName;

                this.CurrentField = workTicketField;
                DesktopClient.ActivateInputFor(CurrentField);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("AutoIssueApplication.EmployeeNumberProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false, false, false);
            }
        }

        /// <summary>
        /// Opens an employee picker filtered by the text box's FilterText. A chosen row is put into
        /// the input and handed to EmployeeNoProceedAsync as though it had been typed. The load
        /// time is logged in milliseconds.
        /// </summary>
        public override async Task EmployeeNoLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                Stopwatch oStopwatch = Stopwatch.StartNew();
                DesktopClient.LockScreen("Loading... Please wait", true);

                EmployeeBindingService svr = new EmployeeBindingService(DesktopClient.activeTextBox.FilterText.Trim());
                var lkup = await svr.GetEmployeeLookup();

                // Unlocks the screen before the picker opens. If loading throws, this line is
                // skipped, and the catch block only logs and reports the error.
                DesktopClient.UnlockScreen();

                oStopwatch.Stop();
                LogWriterClass.WriteLog("AutoIssueApplication.EmployeeNumberLookupAsync", string.Format("Time to load items: {0}ms", oStopwatch.ElapsedMilliseconds), "None");

                // Each row shows the display name, while HIDEME_EmployeeNo carries the number that
                // is written back into the input.
                var result = await DesktopClient.ShowLookupAsync("Employees", null,
                    lkup.RecordList.Select(i => new { Name = i.IsEmpty ? i.ToString() : i.EmployeeLastName + ", " + i.EmployeeFirstName, HIDEME_EmployeeNo = i.ToString() }));

                if (result != null)
                {
                    DesktopClient.SetInputText(result.HIDEME_EmployeeNo);
                    await EmployeeNoProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("AutoIssueApplication.EmployeeNumberLookupAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false, false, false);
            }
        }

        /// <summary>
        /// Validates the typed work ticket. On success it stores the record, shows the ordered and
        /// completed quantities, and moves to the starting step.
        /// </summary>
        public override async Task WorkTicketProceedAsync()
        {
            bool blPopMess = false;
            string strMsg = string.Empty;

            try
            {
                DesktopClient.Announce(true);
                string strInputValue = DesktopClient.activeTextBox.Text.Trim();

                Lookup<WorkTicketDetail> wtLkUp = await ValidateAutoIssueWorkTicketAsync(strInputValue);

                // A null result and an empty record list both count as invalid; the field is
                // cleared and focus stays on it.
                if (wtLkUp == null || wtLkUp.RecordList.Count == 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Invalid " + DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + ".", false, false, false);
                    CurrentField.Value = string.Empty;
                    return;
                }

                // Checked only after a record exists, so a response with an error but no records
                // gets the generic invalid message above instead.
                if (!wtLkUp.ErrorDescription.Equals(string.Empty))
                {
                    await DesktopClient.ShowMessageBoxAsync(Title, wtLkUp.ErrorDescription, false, false, false);
                    CurrentField.Value = string.Empty;
                    return;
                }

                DesktopClient.PlaySuccess();
                _workTicket = wtLkUp.RecordList[0];
                CurrentField.Value = _workTicket.WTNumber;

                // Shows ordered and completed as "ordered/completed", for example "10/4" when 10
                // were ordered and 4 completed, formatted with DigitPattern.
                reqShpQtyField.Value = _workTicket.QuantityOrdered.ToString(DeviceSettings.DigitPattern) + "/" + _workTicket.QuantityCompleted.ToString(DeviceSettings.DigitPattern);
                reqShpQtyField.Visible = true;
                CurrentField = startingStepField;
                DesktopClient.ActivateInputFor(CurrentField);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("AutoIssueApplication.WorkTicketProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                blPopMess = true;
                strMsg = ex.Message;
            }

            if (blPopMess)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false, false, false);
            }
        }

        /// <summary>
        /// Loads work tickets for the AutoIssue transaction code, filtered by the typed text, into
        /// a paged binding service, then shows them in a bound picker. A chosen ticket is validated
        /// through WorkTicketProceedAsync.
        /// </summary>
        public override async Task WorkTicketLookupAsync()
        {
            bool blPopMess = false;
            string strMsg = string.Empty;

            try
            {
                Stopwatch oStopwatch = Stopwatch.StartNew();
                DesktopClient.LockScreen("Loading... Please wait", true);
                string strInputValue = DesktopClient.activeTextBox.FilterText.Trim();
                WorkTicketBindingService _service = new WorkTicketBindingService(strInputValue, (int)ExtensionMethod.TransactionCode.AutoIssue, "", true);
                await _service.LoadQueuedPages(false, null);

                DesktopClient.UnlockScreen();

                oStopwatch.Stop();
                LogWriterClass.WriteLog("AutoIssueApplication.WorkTicketLookup", string.Format("Time to load items: {0}ms", oStopwatch.ElapsedMilliseconds), "None");

                // A null field label is replaced with an empty string for the picker title.
                WorkTicketLookupMicro result = await DesktopClient.ShowBoundWorkTicketLookupAsync(DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel ?? "", _service);

                if (result != null)
                {
                    DesktopClient.SetInputText(result.WorkTicket);
                    await WorkTicketProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("AutoIssueApplication.WorkTicketLookup", string.Format("Error raised: {0}", ex.Message), "None");
                blPopMess = true;
                strMsg = ex.Message;
            }

            if (blPopMess)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false, false, false);
            }
        }

        /// <summary>
        /// Lists every step of the current work ticket. It reads _workTicket, so a ticket must be
        /// validated first; if none has been, the exception is caught and shown.
        /// </summary>
        public override async Task StartingStepLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                List<WorkTicketStep> tblStep = _workTicket.WTStepList;
                var lkup = await DesktopClient.ShowLookupAsync("Starting " + DeviceSettings.CurrentUser.MFProfile.StepFieldLabel, null,
                    tblStep.Select(i => new { Step = i.StepNo }));

                if (lkup != null)
                {
                    DesktopClient.SetInputText(lkup.Step);
                    await StartingStepProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("AutoIssueApplication.StartingStepLookupAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false, false, false);
            }
        }

        /// <summary>
        /// Accepts the starting step only if it exactly matches one of the ticket's StepNo strings,
        /// then moves to the ending step.
        /// </summary>
        public override async Task StartingStepProceedAsync()
        {
            bool bPopMsg = false;
            string message = string.Empty;

            try
            {
                DesktopClient.Announce(true);
                string strInputValue = DesktopClient.activeTextBox.Text.Trim();

                // The comparison is an ordinal string match, so the text must equal StepNo
                // character for character.
                if (!_workTicket.WTStepList.Any(st => st.StepNo.Equals(strInputValue)))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", string.Format("{0} {1} does not belong to WorkTicket {2}.", DeviceSettings.CurrentUser.MFProfile.StepFieldLabel, strInputValue, _workTicket.WTNumber), false, false, false);
                    CurrentField.Value = string.Empty;
                    return;
                }

                DesktopClient.PlaySuccess();
                CurrentField.Value = strInputValue;

                CurrentField = endingStepField;
                DesktopClient.ActivateInputFor(CurrentField);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("AutoIssueApplication.StartingStepProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                message = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", message, false, false, false);
            }
        }

        /// <summary>
        /// Offers only the steps whose numeric value is at least the starting step. For example,
        /// with starting step "020", step "010" (10) is left out and "020" and "030" remain.
        /// </summary>
        public override async Task EndingStepLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                IEnumerable<WorkTicketStep> tblStep = _workTicket.WTStepList.Where(st => st.StepNo.ToInt() >= startingStepField.ValueAsInt);
                var lkup = await DesktopClient.ShowLookupAsync("Ending " + DeviceSettings.CurrentUser.MFProfile.StepFieldLabel, null,
                    tblStep.Select(i => new { Step = i.StepNo }));

                if (lkup != null)
                {
                    DesktopClient.SetInputText(lkup.Step);
                    await EndingStepProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("AutoIssueApplication.EndingStepLookupAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false, false, false);
            }
        }

        /// <summary>
        /// Accepts the ending step if it belongs to the ticket and is not numerically below the
        /// starting step, then moves to the parent quantity.
        /// </summary>
        public override async Task EndingStepProceedAsync()
        {
            bool bPopMsg = false;
            string message = string.Empty;

            try
            {
                DesktopClient.Announce(true);
                string strInputValue = DesktopClient.activeTextBox.Text.Trim();

                if (!_workTicket.WTStepList.Any(st => st.StepNo.Equals(strInputValue)))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", string.Format("{0} {1} does not belong to WorkTicket {2}.", DeviceSettings.CurrentUser.MFProfile.StepFieldLabel, strInputValue, _workTicket.WTNumber), false, false, false);
                    CurrentField.Value = string.Empty;
                    return;
                }

                // The comparison is numeric, so with starting step "020", an ending step of "010"
                // (10 < 20) is rejected even though it exists on the ticket.
                if (strInputValue.ToInt() < startingStepField.ValueAsInt)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", string.Format("{0} {1} cannot be less that Starting step {2}.", DeviceSettings.CurrentUser.MFProfile.StepFieldLabel, strInputValue, startingStepField.Value), false, false, false);
                    CurrentField.Value = string.Empty;
                    return;
                }

                DesktopClient.PlaySuccess();
                CurrentField.Value = strInputValue;

                CurrentField = parentQtyField;
                DesktopClient.ActivateInputFor(CurrentField);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("AutoIssueApplication.EndingStepProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                message = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", message, false, false, false);
            }
        }

        /// <summary>
        /// Validates the parent quantity, loads and scales the components for the step range, and
        /// then chooses between issuing everything at once and per-component distribution.
        /// </summary>
        public override async Task QuantityProceedAsync()
        {
            DesktopClient.Announce(true);

            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                // The raw text is stored first so that FormatText can round it to the company's
                // quantity decimals before it is parsed.
                CurrentField.Value = DesktopClient.activeTextBox.Text.Trim();

                decimal dQty = decimal.One;
                // The remaining quantity is ordered minus completed; for example, 10 ordered and 4
                // completed leaves 6.
                decimal dQtyRemaining = _workTicket.QuantityOrdered - _workTicket.QuantityCompleted;

                CurrentField.FormatText(DeviceSettings.CurrentCompany.NumberOfDecimalPlacesInQty);

                if (!decimal.TryParse(CurrentField.Value.ToString(), out dQty))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Not a valid quantity.", false, false, false);
                    DesktopClient.ActivateInputFor(parentQtyField);
                    return;
                }

                // Zero and negative values are both rejected, and focus returns to the quantity
                // field.
                if (dQty <= decimal.Zero)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Negative/Zero Quantity is not allowed.", false, false, false);
                    DesktopClient.ActivateInputFor(parentQtyField);
                    return;
                }

                // Going above the remaining quantity is allowed only when the profile's
                // parts-usage exceed flag is on and the user answers Yes; without the flag the
                // entry is refused.
                if (dQty > dQtyRemaining)
                {
                    if (DeviceSettings.CurrentProfile.HasPartsUsageAllowExceedQuantityRequired)
                    {
                        if ((await DesktopClient.ShowMessageBoxAsync(this.Title, string.Format("Quantity {0} exceeds quantity remaining {1}. Continue?",
                            dQty.ToString(DeviceSettings.DigitPattern), dQtyRemaining.ToString(DeviceSettings.DigitPattern)), true, false, false)) == DialogResult.No)
                        {
                            DesktopClient.ActivateInputFor(parentQtyField);
                            return;
                        }
                    }
                    else
                    {
                        await DesktopClient.ShowMessageBoxAsync(this.Title, string.Format("Quantity {0} exceeds quantity remaining {1}.",
                            dQty.ToString(DeviceSettings.DigitPattern), dQtyRemaining.ToString(DeviceSettings.DigitPattern)), false, false, false);
                        DesktopClient.ActivateInputFor(parentQtyField);
                        return;
                    }
                }

                // Writes the parsed value back so the field shows the normalised number, and
                // stores it as ParentQuantity for the scaling below.
                CurrentField.Value = dQty.ToString();
                _workTicket.ParentQuantity = dQty;

                // The step range sent to the server comes from the starting and ending step field
                // values, and the useZeroQtyLines parameter comes from the toggle.
                Lookup<WorkTicketStep> lkupComp = await GetAllWTStepComponentsAsync();

                // A null lookup, an error text and an empty component list each stop the pass and
                // clear the quantity field.
                if (lkupComp == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while retrieivng components of " + DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + " steps.", false, false, false);
                    CurrentField.Value = string.Empty;
                    return;
                }

                if (!lkupComp.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", lkupComp.ErrorDescription, false, false, false);
                    CurrentField.Value = string.Empty;
                    return;
                }

                if (lkupComp.RecordList.Count == 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "There are no components found for " + DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + " " + _workTicket.WTNumber + ".", false, false, false);
                    CurrentField.Value = string.Empty;
                    return;
                }

                DesktopClient.PlaySuccess();

                // Rescales every component to the parent quantity and converts warehouse stock
                // into the component's unit of measure before any distribution starts.
                lkupComp.RecordList.ForEach(comp =>
                {
                    // What is still owed on this component: required minus already issued.
                    decimal iQtyToShip = comp.QuantityRequired - comp.QuantityIssued;
                    // Required per parent unit times the parent quantity, rounded to the company
                    // decimals. For example, 20 required on 10 ordered with a parent quantity of 3
                    // gives 6. A QuantityOrdered of zero throws DivideByZeroException, which the
                    // outer catch reports.
                    decimal iQtyRequired = decimal.Round((comp.QuantityRequired / _workTicket.QuantityOrdered) * _workTicket.ParentQuantity, DeviceSettings.CurrentCompany.NumberOfDecimalPlacesInQty);
                    // Converts warehouse stock to the component's unit of measure; for example, 48
                    // stock units with a factor of 12 give 4.
                    decimal iQtyOH = comp.WarehouseQuantityAvailable / comp.UnitOfMeasureConvFactor;

                    // Caps the scaled requirement at what is still owed. With a scaled 6 and 15 of
                    // 20 already issued, QuantityRequired becomes 5.
                    if (iQtyRequired <= iQtyToShip)
                        comp.QuantityRequired = iQtyRequired;
                    else
                        comp.QuantityRequired = iQtyToShip;
                    comp.WarehouseQuantityAvailable = iQtyOH;
                });

                _ComponentList = lkupComp.RecordList;
                // Every component starts with an empty distribution list, which the dist-quantity
                // helpers and SerialProceedAsync then read and append to.
                _ComponentList.ForEach(c => { c.StepDistribution = new List<WorkTicketStepDist>(); });

                _PopulateList = new List<PopulatePartsUsageItem>();

                // The all-at-once path is taken only when no component is multi-bin, lot-valued
                // ("5") or serial-valued ("6"); a single such component sends every component
                // through the one-by-one path.
                if (!_ComponentList.Any(c => c.IsMultiBinEnabled) && !_ComponentList.Any(c => c.Valuation.Equals("5")) && !_ComponentList.Any(c => c.Valuation.Equals("6")))
                {
                    await BuildNonDistPopulateListAsync();
                }
                else
                {
                    _CurrentCompIndex = -1;
                    await MoveToNextComponent();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialAutoIssuesApplication.QuantityProceed", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false, false, false);
            }
        }

        /// <summary>
        /// Lists bins for the current component with the quantity still free after this pass's
        /// distributions, filtered by the typed text. A chosen bin goes through BinProceedAsync.
        /// </summary>
        public override async Task BinLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                string strFilter = DesktopClient.activeTextBox.FilterText.Trim();
                Lookup<BinLookupMicro> lkupBin = await GetBinLookupAsync();

                // A null lookup, or one carrying an error text, clears the bin field, reapplies
                // field visibility and refocuses it.
                if (lkupBin == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while loading Bin numbers.", false, false, false);
                    this.CurrentField.Value = string.Empty;
                    AdjustVisibleFields(this.CurrentField);
                    DesktopClient.ActivateInputFor(CurrentField);
                    return;
                }

                if (lkupBin.ErrorDescription != null && !lkupBin.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", lkupBin.ErrorDescription, false, false, false);
                    this.CurrentField.Value = string.Empty;
                    AdjustVisibleFields(this.CurrentField);
                    DesktopClient.ActivateInputFor(CurrentField);
                    return;
                }

                // Converts each bin's stock to the component's unit of measure and subtracts what
                // this pass already took from that bin for the same warehouse and item. For
                // example, 120 stock units with a factor of 12 and 3 already distributed leaves 7.
                lkupBin.RecordList.ForEach(bin => { bin.QtyOnHand = bin.QtyOnHand / _CurrentComponent.UnitOfMeasureConvFactor - GetComponentBinDistQty(bin.BinID); });
                // Bins left with zero or less are dropped so they cannot be picked.
                lkupBin.RecordList.RemoveAll(bin => bin.QtyOnHand <= decimal.Zero);

                // The filter is applied after quantities are adjusted, and the rows are sorted
                // before display.
                var resultSrc = lkupBin.RecordList.Select(s => new { Bin = s.BinID, Quantity = string.Format("Qty Avail: {0}", s.QtyOnHand.ToString(DeviceSettings.DigitPattern)) }).Where(i => i.Bin.ContainsOrStartsWith(strFilter));
                var result = await DesktopClient.ShowLookupAsync("Bin Lookup", null, resultSrc.ToSortedBindingList());

                if (result != null)
                {
                    DesktopClient.SetInputText(result.Bin);
                    await BinProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("AutoIssueApplication.BinLookupAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false, false, false);
            }
        }

        /// <summary>
        /// Validates the bin for the current component, records it as CurrentBinCode, computes the
        /// free quantity there, and moves on to lot, serial or quantity entry.
        /// </summary>
        public override async Task BinProceedAsync()
        {
            DesktopClient.Announce(true);
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                string strInputValue = DesktopClient.GetInputText().Trim();
                // Passes skipPallet as true. A server error that mentions "pallet" is replaced
                // with a message naming the component and the bin.
                ResponseSet oResponse = await GetValidateBinResponseAsync(strInputValue, true);
                if (oResponse == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating Bin location.", false, false, false);
                    this.CurrentField.Value = string.Empty;
                    AdjustVisibleFields(CurrentField);
                    DesktopClient.ActivateInputFor(CurrentField);
                    return;
                }

                if (!oResponse.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription.Contains("pallet") ? "You cannot auto issue component " + _CurrentComponent.ItemCode + " from Bin " + strInputValue + " because this component exists in pallet only." : oResponse.ErrorDescription, false, false, false);
                    this.CurrentField.Value = string.Empty;
                    AdjustVisibleFields(CurrentField);
                    DesktopClient.ActivateInputFor(CurrentField);
                    return;
                }

                DesktopClient.PlaySuccess();
                // CurrentBinCode is set on the base class so that UpdateComponentDistribution, the
                // lot and serial validators and the lookups all use this bin.
                base.CurrentBinCode = CurrentField.Value = strInputValue;

                // Server stock is divided by the conversion factor, and this pass's entries for
                // the bin are subtracted. The result is stored on the component, shown in the
                // available field, and copied to QtyOH below.
                _CurrentComponent.CurrentBinQuantityAvailable = compQtyAvailField.ValueAsDecimal = oResponse.DecimalValue / _CurrentComponent.UnitOfMeasureConvFactor - GetComponentBinDistQty(CurrentBinCode);
                this.QtyOH = _CurrentComponent.CurrentBinQuantityAvailable;
                // A bin with nothing left after this pass's entries is rejected and the bin field
                // is cleared.
                if (QtyOH <= decimal.Zero)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Bin " + CurrentBinCode + " does not have sufficient quantity of item " + this._CurrentComponent.ItemCode + ".", false, false, false);
                    this.CurrentField.Value = string.Empty;
                    AdjustVisibleFields(this.CurrentField);
                    DesktopClient.ActivateInputFor(CurrentField);
                    return;
                }

                // SetInputAfterBin only chooses the next field; the input is activated on the
                // following line.
                await SetInputAfterBin();
                DesktopClient.ActivateInputFor(CurrentField);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("AutoIssueApplication.BinProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false, false, false);
            }
        }

        /// <summary>
        /// Validates the entered lot for the current component (and bin, when multi-bin) and sets
        /// QtyOH to what the lot still has free, then moves to the distribution quantity.
        /// </summary>
        public override async Task LotProceedAsync()
        {
            DesktopClient.Announce(true);
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                // The field takes the typed value before validation, so on the null or error
                // branches below the typed lot stays in the field.
                CurrentField.Value = DesktopClient.activeTextBox.Text.Trim();
                ResponseSet oResponse = await GetValidateLotSerialResponseAsync(DesktopClient.activeTextBox.Text.Trim());
                if (oResponse == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating Lot number.", false, false, false);
                    return;
                }
                if (oResponse.ErrorDescription != null && !oResponse.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription, false, false, false);
                    return;
                }

                DesktopClient.PlaySuccess();
                // Converts the server quantity to the component's unit of measure and subtracts
                // this pass's entries for the lot. For a multi-bin component, only entries at the
                // current bin are subtracted.
                this.QtyOH = compQtyAvailField.ValueAsDecimal = oResponse.DecimalValue / _CurrentComponent.UnitOfMeasureConvFactor - GetComponentLotSerialDistQty(CurrentField.Value);
                if (this.QtyOH <= decimal.Zero)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Item " + _CurrentComponent.ItemCode + " does not have sufficient quantity of Lot " + CurrentField.Value + ".", false, false, false);
                    this.CurrentField.Value = string.Empty;
                    return;
                }
                // After a valid lot, the next entry is the quantity to take from it.
                this.CurrentField = distQtyField;
                DesktopClient.ActivateInputFor(CurrentField);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.LotProceed", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false, false, false);
            }
        }

        /// <summary>
        /// Loads lots or serials for the current component. The Valuation text decides which kind
        /// is listed and which Proceed method receives the choice.
        /// </summary>
        public override async Task LotSerialLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                string strFilter = DesktopClient.activeTextBox.FilterText.Trim();
                Lookup<LotSnLookup> lkupLotSer = await GetLotSerialLookupAsync();
                if (lkupLotSer == null)
                {
                    // Valuation containing "5" is treated as lot; anything else here is treated as
                    // serial, for the messages and for the branches below.
                    if (_CurrentComponent.Valuation.Contains("5"))
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while loading Lot numbers.", false, false, false);
                    }
                    else
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while loading Serial numbers.", false, false, false);
                    }
                    this.CurrentField.Value = string.Empty;
                    return;
                }
                if (lkupLotSer.ErrorDescription != null && !lkupLotSer.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", lkupLotSer.ErrorDescription, false, false, false);
                    this.CurrentField.Value = string.Empty;
                    return;
                }

                if (_CurrentComponent.Valuation.Contains("5"))
                {
                    // Lot quantities are converted by the conversion factor before this pass's
                    // entries are subtracted; lots with nothing left are removed.
                    lkupLotSer.RecordList.ForEach(lot => { lot.QtyOnHand = lot.QtyOnHand / _CurrentComponent.UnitOfMeasureConvFactor - GetComponentLotSerialDistQty(lot.LotSerialNo); });
                    lkupLotSer.RecordList.RemoveAll(lot => lot.QtyOnHand <= decimal.Zero);

                    var resultSrc = lkupLotSer.RecordList.Select(s => new { LotNo = s.LotSerialNo, Quantity = string.Format("Qty Avail: {0}", s.QtyOnHand.ToString(DeviceSettings.DigitPattern)) }).Where(i => i.LotNo.ContainsOrStartsWith(strFilter));

                    var result = await DesktopClient.ShowLookupAsync("Lot Lookup", null, resultSrc.ToSortedBindingList());
                    if (result == null)
                    {
                        // Cancelling the lot picker refocuses the field and clears its value.
                        DesktopClient.ActivateInputFor(CurrentField.Name, "");
                        this.CurrentField.Value = string.Empty;
                        return;
                    }
                    DesktopClient.SetInputText(result.LotNo.Trim());
                    await LotProceedAsync();
                }
                else
                {
                    // Serial quantities are not divided by the conversion factor; only this pass's
                    // entries for the same serial are subtracted.
                    lkupLotSer.RecordList.ForEach(serial => { serial.QtyOnHand -= GetComponentLotSerialDistQty(serial.LotSerialNo); });
                    lkupLotSer.RecordList.RemoveAll(serial => serial.QtyOnHand <= decimal.Zero);

                    var resultSrc = lkupLotSer.RecordList.Select(s => new { SerialNo = s.LotSerialNo, Quantity = string.Format("Qty Avail: {0}", s.QtyOnHand.ToString(DeviceSettings.DigitPattern)) }).Where(i => i.SerialNo.ContainsOrStartsWith(strFilter));

                    var result = await DesktopClient.ShowLookupAsync("Serial Lookup", null, resultSrc.ToSortedBindingList());
                    if (result == null)
                    {
                        // Cancelling the serial picker refocuses the field but leaves its value as
                        // it was.
                        DesktopClient.ActivateInputFor(CurrentField.Name, "");
                        return;
                    }
                    DesktopClient.SetInputText(result.SerialNo.Trim());
                    await SerialProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialAutoIssuesApplication.LotSerialLookup", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false, false, false);
            }
        }

        /// <summary>
        /// Validates a serial, refuses one already taken anywhere in this pass, and records it as a
        /// distribution of exactly one unit. When the component is finished, its entries become
        /// populate lines and the next component starts.
        /// </summary>
        public override async Task SerialProceedAsync()
        {
            DesktopClient.Announce(true);
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                CurrentField.Value = DesktopClient.activeTextBox.Text.Trim();
                string serial = DesktopClient.GetInputText().Trim();
                // The serial is validated against the current component's warehouse and item, and
                // against the bin when the component is multi-bin.
                ResponseSet oResponse = await GetValidateLotSerialResponseAsync(serial);

                if (oResponse == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating Serial number.", false, false, false);
                    this.CurrentField.Value = string.Empty;
                    return;
                }

                if (oResponse.ErrorDescription != null && !oResponse.ErrorDescription.IsNullOrEmpty())
                {
                    // A server message containing "duplicated" is shown as "already issued",
                    // matching the local check below.
                    if (oResponse.ErrorDescription.Contains("duplicated"))
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", "Serial is already issued!", false, false, false);
                    }
                    else
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription, false, false, false);
                    }
                    CurrentField.Value = string.Empty;
                    return;
                }

                int iExistSerNumCount = 0;

                // Counts the serial across the distributions of every component, not only the
                // current one, so the same serial cannot be used twice in one pass.
                _ComponentList.ForEach(comp =>
                {
                    iExistSerNumCount += comp.StepDistribution.Count(c => c.LotSerialNo == serial);
                });

                if (iExistSerNumCount > 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Serial is already issued!", false, false, false);
                    this.CurrentField.Value = string.Empty;
                    return;
                }

                DesktopClient.PlaySuccess();
                // A serial always counts as a quantity of one.
                UpdateComponentDistribution(decimal.One, serial);

                if (IsComponentCompleted())
                {
                    // Serial lines pass DistQuantity, the component-unit value, as the quantity.
                    _CurrentComponent.StepDistribution.ForEach(c => { _PopulateList.Add(CreatePopulateItem(c.DistQuantity, c.BinLocation, c.LotSerialNo)); });
                    await MoveToNextComponent();
                }
                else
                {
                    // When more serials are needed, the component info is refreshed and the serial
                    // field is cleared for the next scan.
                    DisplayComponentInfo();

                    CurrentField.Value = string.Empty;
                    DesktopClient.ActivateInputFor(CurrentField);
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialAutoIssuesApplication.SerialProceed", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false, false, false);
            }
        }

        /// <summary>
        /// Asks for confirmation, then calls PostUrl so the server processes the collected
        /// transactions. It reports the outcome and returns the screen to the work ticket field.
        /// </summary>
        public override async Task PostAsync()
        {
            // Answering No clears the current field and input text and returns without calling the
            // server.
            if (await DesktopClient.ShowMessageBoxAsync("Confirmation", "Do you want to submit the data you have collected to the server?", true, false, false) == DialogResult.No)
            {
                DesktopClient.ActivateInputFor(CurrentField.Name, "");
                CurrentField.Value = string.Empty;
                DesktopClient.SetInputText(string.Empty);
                return;
            }

            ResponseSet oResponse = await DesktopClient.GetJsonAsync<ResponseSet>(PostUrl, "", true);
            if (oResponse != null)
            {
                // A false BooleanValue means the server refused the request, and its
                // ErrorDescription is shown.
                if (!oResponse.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Server Error", string.Format("The server returned this message while trying to submit your collected data:\n{0}", oResponse.ErrorDescription), false, false, false);
                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                }
                else if (oResponse.Int32Value > 0)
                {
                    // A positive Int32Value means lines were queued. The status check uses the
                    // PartsUsage transaction code.
                    await CheckTranStatus(ExtensionMethod.TransactionCode.PartsUsage, string.Format("Collected data was sent to be imported. Press OK to continue or Results to see order status."));
                }
                else
                {
                    // A true result with no count is treated as nothing to submit.
                    await DesktopClient.ShowMessageBoxAsync("No Data", "You must specify " + DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + " before submitting to the server.", false, false, false);
                }
            }

            // Runs after every outcome, including a null response, so the screen always returns to
            // the work ticket field.
            AdjustVisibleFields("WorkTicket");
            DesktopClient.ActivateInputFor("WorkTicket", "");
            this.CurrentField.Value = string.Empty;
            DesktopClient.SetInputText(string.Empty);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Builds every field in screen order, wires each Enter and lookup action to its Proceed or
        /// Lookup method, and makes the first field visible. All the others start hidden, and
        /// AdjustVisibleFields reveals them as the flow reaches them.
        /// </summary>
        private void CreateInputFields()
        {
            // The employee lookup button is offered only when the profile allows employee lookups.
            employeeField = new Field
            {
                Name = "EmployeeNum",
                ReadOnly = false,
                Visible = true,
                Label = "Employee",
                Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, EmployeeNoProceed),
                    DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupEmployeeNumber, EmployeeNoLookup),
                    new FieldAction("Keys", Resources.Tool_Keyboard, this.Show_Keyboard),
                }
            };

            // The work ticket field carries the submit action, enabled by the profile's
            // send-button flag, and the zero-quantity toggle, enabled by the profile's
            // zero-quantity flag.
            workTicketField = new Field(new EventHandler(this.ShowImage))
            {
                Name = "WorkTicket",
                Visible = false,
                Label = DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel,
                ReadOnly = false,
                Actions = new List<FieldAction>
                {
                    new FieldAction("Enter", Resources.Tool_Enter, WorkTicketProceed),
                    DesktopClient.CreateLookupAction(true, WorkTicketLookup),
                    DesktopClient.CreateSubmitAction(Post, DeviceSettings.CurrentProfile.HasMaterialAutoIssueEnableSendButton),
                    DesktopClient.CreateUseZeroIssQtyLinesAction(DeviceSettings.CurrentProfile.HasMaterialAutoIssueZeroQtyLines, ToggleIssZeroQtyLines),
                    new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard),
                }
            };

            // Read-only display of ordered and completed quantities, filled by
            // WorkTicketProceedAsync.
            reqShpQtyField = new Field
            {
                Name = "ReqShpQty",
                Visible = false,
                ReadOnly = true,
                Label = "Qty Req/Shp",
                Actions = new List<FieldAction>()
            };

            // Step numbers are limited to three characters, and their lookup button depends on the
            // profile's bin-lookup flag.
            startingStepField = new Field
            {
                Name = "StartingStep",
                Visible = false,
                ReadOnly = false,
                Label = "Starting " + DeviceSettings.CurrentUser.MFProfile.StepFieldLabel,
                NeedPadding0 = true,
                MaxLength = 3,
                Actions = new List<FieldAction>
                {
                    new FieldAction("Enter", Resources.Tool_Enter, StartingStepProceed),
                    DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupBinNumber, StartingStepLookup),
                    DesktopClient.CreateUseZeroIssQtyLinesAction(DeviceSettings.CurrentProfile.HasMaterialAutoIssueZeroQtyLines, ToggleIssZeroQtyLines),
                    new FieldAction("Keys", Resources.Tool_Keyboard, this.Show_Keyboard),
                }
            };

            endingStepField = new Field
            {
                Name = "EndingStep",
                Visible = false,
                ReadOnly = false,
                Label = "Ending " + DeviceSettings.CurrentUser.MFProfile.StepFieldLabel,
                NeedPadding0 = true,
                MaxLength = 3,
                Actions = new List<FieldAction>
                {
                    new FieldAction("Enter", Resources.Tool_Enter, EndingStepProceed),
                    DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupBinNumber, EndingStepLookup),
                    DesktopClient.CreateUseZeroIssQtyLinesAction(DeviceSettings.CurrentProfile.HasMaterialAutoIssueZeroQtyLines, ToggleIssZeroQtyLines),
                    new FieldAction("Keys", Resources.Tool_Keyboard, this.Show_Keyboard),
                },
            };

            // Numeric-only input for the parent quantity; its Enter action runs
            // QuantityProceedAsync.
            parentQtyField = new Field
            {
                Name = "Quantity",
                Visible = false,
                ReadOnly = false,
                Label = "Quantity",
                NumericOnly = true,
                Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, QuantityProceed),
                    new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard),
                    DesktopClient.CreateUseZeroIssQtyLinesAction(DeviceSettings.CurrentProfile.HasMaterialAutoIssueZeroQtyLines, ToggleIssZeroQtyLines),
                }
            };

            // Read-only fields that DisplayComponentInfo fills and shows for the current
            // component.
            componentField = new Field
            {
                Name = "Component",
                Visible = false,
                ReadOnly = true,
                Label = "Item",
                Actions = new List<FieldAction>()
            };

            compDescField = new Field
            {
                Name = "ComponentDesc",
                Visible = false,
                ReadOnly = true,
                Actions = new List<FieldAction>()
            };

            compUOMField = new Field
            {
                Name = "ComponentUOM",
                Visible = false,
                ReadOnly = true,
                Label = "UOM",
                Actions = new List<FieldAction>()
            };

            compQtyReqIssField = new Field
            {
                Name = "CompQtyReqIss",
                Visible = false,
                ReadOnly = true,
                Label = "Qty Req/Iss",
                Actions = new List<FieldAction>()
            };

            compQtyAvailField = new Field
            {
                Name = "CompQtyAvail",
                Visible = false,
                ReadOnly = true,
                Label = "Qty Available",
                Actions = new List<FieldAction>()
            };

            // Bin entry for multi-bin components; its lookup depends on the profile's bin-lookup
            // flag.
            binLocationField = new Field
            {
                Name = "Bin",
                Visible = false,
                ReadOnly = false,
                Label = "Bin",
                Actions = new List<FieldAction>
                {
                    new FieldAction("Enter", Resources.Tool_Enter, BinProceed),
                    DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupBinNumber, BinLookup),
                    new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard),
                }
            };
            // Lot entry for lot-valued components. Its lookup shares LotSerialLookup with the
            // serial field, and that method tells the two apart by Valuation.
            lotNumberField = new Field
            {
                Name = "LotNumber",
                Visible = false,
                ReadOnly = false,
                Label = "Lot Number",
                Actions = new List<FieldAction>
                {
                    new FieldAction("Enter", Resources.Tool_Enter, LotProceed),
                    DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupLotNumber, LotSerialLookup),
                    new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard),
                }
            };

            // Quantity to take from the chosen bin or lot; Enter runs DistQuantityProceedAsync
            // through the synchronous wrapper.
            distQtyField = new Field
            {
                Name = "DistQuantity",
                Visible = false,
                ReadOnly = false,
                Label = "Dist Qty",
                NumericOnly = true,
                Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, DistQuantityProceed),
                    new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)
                }
            };

            // Serial entry; each accepted serial counts as one unit.
            serialNumberField = new Field
            {
                Name = "SerialNumber",
                Visible = false,
                ReadOnly = false,
                Label = "Serial Number",
                Actions = new List<FieldAction>
                {
                    new FieldAction("Enter", Resources.Tool_Enter, SerialProceed),
                    DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupSerialNumber, LotSerialLookup),
                    new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard),
                }
            };

            // The order of this list is the display order, and index 0 decides which field is
            // active first.
            Fields = new List<Field>()
            {
                employeeField,
                workTicketField,
                reqShpQtyField,                                
                startingStepField,
                endingStepField,
                parentQtyField,
                componentField,
                compDescField,
                compUOMField,
                compQtyReqIssField,
                compQtyAvailField,
                binLocationField,
                lotNumberField,
                distQtyField,
                serialNumberField
            };

            // When the profile does not prompt for an employee, the employee field is removed, so
            // the work ticket field becomes Fields[0].
            if (!DeviceSettings.CurrentProfile.HasMaterialAutoIssuePromptEmployee)
            {
                Fields.Remove(Fields[0]);
            }

            CurrentField = Fields[0];
            this.CurrentField.Visible = true;
        }

        /// <summary>
        /// Flips the zero-quantity flag, mirrors it in the client, and refocuses the current field.
        /// The new value takes effect on the next component load.
        /// </summary>
        private void ToggleIssZeroQtyLines()
        {
            this.UseZeroIssQtyLines = !this.UseZeroIssQtyLines;
            DesktopClient.SetIssZeroqQtyLines(this.UseZeroIssQtyLines);
            DesktopClient.ActivateInputFor(CurrentField);
        }

        /// <summary>
        /// Synchronous handler for the field action. The returned task is not awaited, so this
        /// method returns before the work finishes; errors are handled inside the async method.
        /// </summary>
        private void DistQuantityProceed()
        {
            DistQuantityProceedAsync();
        }

        /// <summary>
        /// Accepts a quantity taken from the current bin or lot, records it as a distribution
        /// entry, and either finishes the component or asks for another bin or lot.
        /// </summary>
        private async Task DistQuantityProceedAsync()
        {
            DesktopClient.Announce(true);
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                decimal dQty = decimal.One;
                CurrentField.Value = DesktopClient.activeTextBox.Text.Trim();
                // Rounds the typed text to the company's quantity decimals before it is parsed.
                CurrentField.FormatText(DeviceSettings.CurrentCompany.NumberOfDecimalPlacesInQty);

                if (!decimal.TryParse(CurrentField.Value.ToString(), out dQty))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Not a valid quantity.", false, false, false);
                    DesktopClient.ActivateInputFor(distQtyField);
                    return;
                }

                if (dQty <= decimal.Zero)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Negative/Zero Quantity is not allowed.", false, false, false);
                    DesktopClient.ActivateInputFor(distQtyField);
                    return;
                }

                // Two caps apply in order, what the bin or lot still has (QtyOH) and what the
                // component still needs. With QtyOH 7 and QuantityLeft 5, an entry of 6 passes the
                // first check and fails the second.
                if (dQty > this.QtyOH)
                {
                    await DesktopClient.ShowMessageBoxAsync(this.Title, string.Format("Quantity {0} exceeds quantity available {1}.",
                                    dQty.ToString(DeviceSettings.DigitPattern), this.QtyOH.ToString(DeviceSettings.DigitPattern)), false, false, false);
                    DesktopClient.ActivateInputFor(distQtyField);
                    return;
                }

                if (dQty > _CurrentComponent.QuantityLeft)
                {
                    await DesktopClient.ShowMessageBoxAsync(this.Title, string.Format("Quantity {0} exceeds quantity left to pick {1}.",
                        dQty.ToString(DeviceSettings.DigitPattern), _CurrentComponent.QuantityLeft.ToString(DeviceSettings.DigitPattern)), false, false, false);
                    DesktopClient.ActivateInputFor(distQtyField);
                    return;
                }


                DesktopClient.PlaySuccess();

                // Valuations below 5 record no lot; otherwise the lot field value is recorded. A
                // Valuation that is not a number makes Convert.ToInt32 throw, which the catch
                // block reports.
                UpdateComponentDistribution(dQty, Convert.ToInt32(_CurrentComponent.Valuation) < 5 ? "" : lotNumberField.Value);

                if (IsComponentCompleted())
                {
                    // Finished components pass DistQuantityStandardUom, the quantity converted to
                    // stock units.
                    _CurrentComponent.StepDistribution.ForEach(c => { _PopulateList.Add(CreatePopulateItem(c.DistQuantityStandardUom, c.BinLocation, c.LotSerialNo)); });
                    await MoveToNextComponent();
                }
                else
                {
                    // A lot-valued component goes back to lot entry at the same bin; any other
                    // goes back to bin entry, with the display forced to show the warehouse figure
                    // once.
                    if (_CurrentComponent.Valuation.Equals("5"))
                    {
                        CurrentField = lotNumberField;
                    }
                    else
                    {
                        showWhseQtyAvail = true;
                        CurrentField = binLocationField;
                    }

                    AdjustVisibleFields(CurrentField);
                    CurrentField.Value = string.Empty;
                    DesktopClient.ActivateInputFor(CurrentField);

                    DisplayComponentInfo();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialAutoIssuesApplication.DistQuantityProceed", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false, false, false);
            }
        }

        /// <summary>
        /// Records one distribution entry on the current component and lowers every running
        /// availability figure by the same amount. Exceptions are logged and not rethrown.
        /// </summary>
        private void UpdateComponentDistribution(decimal qty, string lotSerial)
        {
            try
            {
                // The bin is stored only for multi-bin components. The standard-unit quantity is
                // qty times the conversion factor, so 2 with a factor of 12 gives 24.
                _CurrentComponent.StepDistribution.Add(new WorkTicketStepDist
                {
                    BinLocation = _CurrentComponent.IsMultiBinEnabled ? base.CurrentBinCode : string.Empty,
                    LotSerialNo = lotSerial,
                    DistQuantity = qty,
                    DistQuantityStandardUom = qty * _CurrentComponent.UnitOfMeasureConvFactor
                });

                // Every component line with the same warehouse and item loses the quantity,
                // because several steps can draw on the same stock.
                _ComponentList.Where(c => c.WarehouseCode == _CurrentComponent.WarehouseCode && c.ItemCode == _CurrentComponent.ItemCode).ToList().
                  ForEach(comp => { comp.WarehouseQuantityAvailable -= qty; });

                // QtyOH follows the current bin or lot, so later entries in the same pass are
                // checked against what is left.
                QtyOH -= qty;

                if (_CurrentComponent.IsMultiBinEnabled)
                    _CurrentComponent.CurrentBinQuantityAvailable -= qty;

            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialAutoIssuesApplication.UpdateComponentDistribution", string.Format("Error raised: {0}", ex.Message), "None");
            }
        }

        /// <summary>
        /// Issues every component in one pass without user input. It stops at the first component
        /// short of stock or over its remaining quantity, and sends lines only if the loop
        /// finished; the screen then returns to the work ticket field.
        /// </summary>
        private async Task BuildNonDistPopulateListAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                // Becomes true only after a component is added; every break sets it false, so
                // DoPopulate runs only when the loop finished.
                bool blIsSuccess = false;

                foreach (WorkTicketStep component in _ComponentList)
                {
                    _CurrentComponent = component;

                    // Stock is enough when QuantityLeft does not exceed the warehouse quantity,
                    // already converted to component units.
                    if (IsComponentHasWhseQtyAvailable())
                    {
                        decimal iQtyAutoIssued = _CurrentComponent.QuantityRequired;

                        // Refuses a component whose scaled requirement is larger than its
                        // QuantityLeft.
                        if (_CurrentComponent.QuantityLeft - iQtyAutoIssued < decimal.Zero)
                        {
                            await DesktopClient.ShowMessageBoxAsync(this.Title, string.Format("Quantity {0} exceeds quantity left to pick {1}.",
                                iQtyAutoIssued.ToString(DeviceSettings.DigitPattern), _CurrentComponent.QuantityLeft.ToString(DeviceSettings.DigitPattern)), false, false, false);
                            blIsSuccess = false;
                            break;
                        }

                        // The compound assignment first multiplies iQtyAutoIssued by the
                        // conversion factor and then adds the result to QuantityIssued. For
                        // example, 5 with a factor of 12 makes both the issued increase and the
                        // line quantity 60.
                        component.QuantityIssued += iQtyAutoIssued *= component.UnitOfMeasureConvFactor;

                        // Lowers warehouse availability by the component-unit amount (60 / 12 = 5)
                        // on every line with the same ItemCode, matched on item only, without a
                        // warehouse check.
                        _ComponentList.Where(c => c.ItemCode == component.ItemCode).ToList().
                            ForEach(comp => { comp.WarehouseQuantityAvailable -= iQtyAutoIssued / component.UnitOfMeasureConvFactor; });

                        _PopulateList.Add(CreatePopulateItem(iQtyAutoIssued));
                        blIsSuccess = true;

                    }
                    else
                    {
                        // A shortfall cancels the whole pass; no lines are sent even if earlier
                        // components were added.
                        await DesktopClient.ShowMessageBoxAsync("Error", string.Format("There is not enough Quantity available of " +
                            "Component {0}. Parent item {1} requires {2} quantity of " +
                            "component {3} but there is only {4} available. Auto issue is canceled.",
                            _CurrentComponent.ItemCode, _workTicket.ParentItemCode, _CurrentComponent.QuantityRequired, _CurrentComponent.ItemCode,
                            _CurrentComponent.WarehouseQuantityAvailable), false, false, false);
                        blIsSuccess = false;
                        break;
                    }
                }

                if (blIsSuccess)
                {
                    await DoPopulate();
                }

                // Runs whether or not anything was sent, leaving the screen ready for the next
                // work ticket.
                this.CurrentField = workTicketField;
                CurrentField.Value = string.Empty;
                AdjustVisibleFields(this.CurrentField);
                DesktopClient.ActivateInputFor(this.CurrentField);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialAutoIssuesApplication.BuildNonDistPopulateListAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false, false, false);
            }
        }

        /// <summary>
        /// Equal quantities count as enough; for example, 5 left with 5 available returns true.
        /// </summary>
        private bool IsComponentHasWhseQtyAvailable()
        {
            return _CurrentComponent.QuantityLeft <= _CurrentComponent.WarehouseQuantityAvailable;
        }

        /// <summary>
        /// Zero or negative QuantityLeft marks the component as finished; MoveToNextComponent skips
        /// such components.
        /// </summary>
        private bool IsComponentCompleted()
        {
            return _CurrentComponent.QuantityLeft <= decimal.Zero;
        }

        /// <summary>
        /// Sums the component-unit quantities already taken from a bin in this pass, over all
        /// component lines with the current warehouse and item. It returns zero before the
        /// component list or current component exists. For example, 2 and 3 taken from bin A on two
        /// steps give 5.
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
        /// Like the bin sum, but keyed on lot or serial. For multi-bin lines only entries at
        /// CurrentBinCode count, so the same lot in another bin is not subtracted.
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
                            iLotDistQty += comp.StepDistribution.Where(c => c.BinLocation == CurrentBinCode.NullToEmptyString()
                                                               && c.LotSerialNo == lotSerialNo).Sum(c => c.DistQuantity);
                        else
                            iLotDistQty += comp.StepDistribution.Where(c => c.LotSerialNo == lotSerialNo).Sum(c => c.DistQuantity);
                    }
                });
            }

            return iLotDistQty;
        }

        /// <summary>
        /// For a multi-bin component that is neither lot nor serial, takes the whole remaining
        /// quantity from the profile's default bin in one entry, then moves to the next component.
        /// </summary>
        private async Task UseComponentFromDefaultBinAsync()
        {
            try
            {
                string strDefaultBin = DeviceSettings.CurrentUser.MFProfile.MaterialCompletionDefaultBin.Trim();
                // Validated with skipPallet true; pallet-related server errors are reworded as in
                // BinProceedAsync.
                ResponseSet oResponse = await GetValidateBinResponseAsync(strDefaultBin, true);
                if (oResponse == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating default Bin " + strDefaultBin + ".", false, false, false);
                    this.CurrentField.Value = string.Empty;
                    AdjustVisibleFields(this.CurrentField);
                    DesktopClient.ActivateInputFor(CurrentField);
                    return;
                }

                if (!oResponse.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription.Contains("pallet") ? "You cannot auto issue component " + _CurrentComponent.ItemCode + " from Bin " + strDefaultBin + " because this component exists in pallet only." : oResponse.ErrorDescription, false, false, false);
                    this.CurrentField.Value = string.Empty;
                    AdjustVisibleFields(this.CurrentField);
                    DesktopClient.ActivateInputFor(CurrentField);
                    return;
                }

                base.CurrentBinCode = CurrentField.Value = strDefaultBin;
                // As in BinProceedAsync, the server figure is divided by the conversion factor.
                compQtyAvailField.ValueAsDecimal = this.QtyOH = oResponse.DecimalValue / _CurrentComponent.UnitOfMeasureConvFactor - GetComponentBinDistQty(CurrentBinCode);

                // The default-bin path takes the full QuantityLeft at once and never splits it.
                decimal iQtyRequired = _CurrentComponent.QuantityLeft;

                // If the default bin cannot cover the remainder, the component stays current and
                // the distribution quantity input is activated.
                if (iQtyRequired > this.QtyOH)
                {
                    await DesktopClient.ShowMessageBoxAsync(this.Title, string.Format("Quantity {0} exceeds quantity available {1}.",
                        iQtyRequired.ToString(DeviceSettings.DigitPattern), this.QtyOH.ToString(DeviceSettings.DigitPattern)), false, false, false);
                    DesktopClient.ActivateInputFor(distQtyField);
                    return;
                }

                //UpdateComponentDistribution code
                UpdateComponentDistribution(iQtyRequired, string.Empty);

                // Adds the populate lines only when the component reports finished; the next
                // component starts either way.
                if (IsComponentCompleted())
                {
                    _CurrentComponent.StepDistribution.ForEach(c => { _PopulateList.Add(CreatePopulateItem(c.DistQuantityStandardUom, c.BinLocation, c.LotSerialNo)); });
                }
                await MoveToNextComponent();
            }
            catch (Exception)
            {
            }
        }



        /// <summary>
        /// Advances to the next unfinished component and prepares the input it needs: bin, lot,
        /// serial, or none for plain stock that can be issued directly. It recurses over finished
        /// and directly issued components, and sends _PopulateList once the index passes the end of
        /// the list.
        /// </summary>
        private async Task MoveToNextComponent()
        {
            _CurrentCompIndex++;
            // Past the last index, everything collected is sent and the screen returns to the work
            // ticket field.
            if (_CurrentCompIndex > _ComponentList.Count - 1)
            {
                await DoPopulate();
                this.CurrentField = workTicketField;
                CurrentField.Value = string.Empty;
                AdjustVisibleFields(this.CurrentField);
                DesktopClient.ActivateInputFor(this.CurrentField);
            }
            else
            {
                _CurrentComponent = _ComponentList[_CurrentCompIndex];

                // Finished components are skipped by recursing, so the recursion depth is bounded
                // by the component count.
                if (IsComponentCompleted())
                {
                    await MoveToNextComponent();
                }
                else
                {
                    // Makes the next DisplayComponentInfo show the warehouse figure rather than a
                    // bin figure.
                    showWhseQtyAvail = true;

                    if (_CurrentComponent.IsMultiBinEnabled)
                    {
                        DisplayComponentInfo();
                        this.CurrentField = binLocationField;
                        // With no default bin configured, the user is asked for a bin.
                        if (DeviceSettings.CurrentUser.MFProfile.MaterialCompletionDefaultBin.IsNullOrEmpty())
                        {
                            AdjustVisibleFields(this.CurrentField);
                            CurrentField.Value = string.Empty;
                        }
                        else
                        {
                            // Lot and serial components still need a lot or serial after the bin,
                            // so the default bin is put into the input and run through the normal
                            // bin validation.
                            if (_CurrentComponent.Valuation.Equals("5") || _CurrentComponent.Valuation.Equals("6"))
                            {
                                DesktopClient.ActivateInputFor(this.CurrentField);
                                DesktopClient.activeTextBox.Text = CurrentField.Value = DeviceSettings.CurrentUser.MFProfile.MaterialCompletionDefaultBin.Trim();
                                await BinProceedAsync();
                            }
                            else
                            {
                                await UseComponentFromDefaultBinAsync();
                            }
                            // Returns early because the default-bin methods set focus themselves.
                            return;
                        }
                    }
                    else if (_CurrentComponent.Valuation.Equals("5"))
                    {
                        // A non-bin lot component goes straight to lot entry.
                        DisplayComponentInfo();
                        this.CurrentField = lotNumberField;
                        AdjustVisibleFields(this.CurrentField);
                        this.CurrentField.Value = string.Empty;
                    }
                    else if (_CurrentComponent.Valuation.Equals("6"))
                    {
                        DisplayComponentInfo();
                        // A serial component hides the lot and quantity fields, since each serial
                        // counts as one unit.
                        lotNumberField.Visible = false;
                        distQtyField.Visible = false;
                        this.CurrentField = serialNumberField;
                        AdjustVisibleFields(this.CurrentField);
                        this.CurrentField.Value = string.Empty;
                    }
                    else if (IsComponentHasWhseQtyAvailable())
                    {
                        // A plain component with enough stock is issued directly, with its
                        // requirement converted to stock units, and no user input.
                        _PopulateList.Add(CreatePopulateItem(_CurrentComponent.QuantityRequired * _CurrentComponent.UnitOfMeasureConvFactor));
                        await MoveToNextComponent();
                    }
                    else
                    {
                        // A plain component short of stock stops the walk and returns to the
                        // parent quantity field. Lines collected so far stay in _PopulateList
                        // until the next QuantityProceedAsync replaces it.
                        this.CurrentField = this.parentQtyField;
                        AdjustVisibleFields(this.CurrentField);
                        this.CurrentField.Value = string.Empty;
                        DesktopClient.ActivateInputFor(this.CurrentField);

                        await DesktopClient.ShowMessageBoxAsync("Error", string.Format("There is not enough Quantity available of " +
                            "Component {0}. Parent item {1} requires {2} quantity of " +
                            "component {3} but there is only {4} available. Auto issue is canceled.",
                            _CurrentComponent.ItemCode, _workTicket.ParentItemCode, _CurrentComponent.QuantityRequired, _CurrentComponent.ItemCode,
                            _CurrentComponent.WarehouseQuantityAvailable), false, false, false);
                        return;
                    }

                    // Focus for the bin, lot and serial branches, which only set CurrentField
                    // above.
                    DesktopClient.ActivateInputFor(CurrentField);
                }
            }
        }

        /// <summary>
        /// Chooses the field that follows a valid bin: lot for valuations containing "5", serial
        /// for "6", otherwise the distribution quantity. The checks run in order, so a later match
        /// overrides an earlier one.
        /// </summary>
        private async Task SetInputAfterBin()
        {
            bool bPopMsg = false;
            string message = string.Empty;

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
            catch (Exception e)
            {
                LogWriterClass.WriteLog("AutoIssueApplication.SetInputAfterBin", string.Format("Error raised: {0}", e.Message), "None");
                bPopMsg = true;
                message = e.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", message, false, false, false);
            }
        }

        /// <summary>
        /// Sends _PopulateList. On a server error, the user may retry, which recurses. The list is
        /// cleared after success or after the user declines a retry, so declined lines are dropped.
        /// Failures are logged and reported to the user.
        /// </summary>
        private async Task DoPopulate()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                ResponseSet oResponse = await PopulateMaterialAutoIssueAsync();
                // A null response returns without clearing, so _PopulateList keeps its lines.
                if (oResponse == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while writing collected data.", false, false, false);
                    return;
                }
                if (!oResponse.ErrorDescription.IsNullOrEmpty())
                {
                    // Answering No skips the retry and falls through to the clear below.
                    if ((await DesktopClient.ShowMessageBoxAsync("Error", "Server returned this message: " + oResponse.ErrorDescription + "\nWould you like to try again ?", true, false, false)) == DialogResult.Yes)
                    {
                        await DoPopulate();
                        return;
                    }
                }
                _PopulateList.Clear();
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialAutoIssuesApplication.DoPopulate", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(this.Title + " Error", strMsg, false, false, false);
            }
        }

        /// <summary>
        /// Fills and shows the read-only component fields. The required/issued text uses
        /// QuantityRequired and TotalDistQuantity, for example "5/2".
        /// </summary>
        private void DisplayComponentInfo()
        {
            componentField.Value = _CurrentComponent.ItemCode;
            compDescField.Value = _CurrentComponent.ItemCodeDesc;
            compUOMField.Value = _CurrentComponent.UnitOfMeasure;
            compQtyReqIssField.Value = string.Format("{0}/{1}", _CurrentComponent.QuantityRequired.ToString(DeviceSettings.DigitPattern), _CurrentComponent.TotalDistQuantity.ToString(DeviceSettings.DigitPattern));
            // Shows the current bin's free quantity for multi-bin components unless the warehouse
            // flag was set, and the warehouse figure otherwise.
            compQtyAvailField.ValueAsDecimal = !showWhseQtyAvail && _CurrentComponent.IsMultiBinEnabled ? _CurrentComponent.CurrentBinQuantityAvailable : _CurrentComponent.WarehouseQuantityAvailable;

            componentField.Visible = true;
            compDescField.Visible = true;
            compUOMField.Visible = true;
            compQtyReqIssField.Visible = true;
            compQtyAvailField.Visible = true;
            // Resets the flag so that only the display right after it was set shows the warehouse
            // figure.
            showWhseQtyAvail = false;
        }

        #endregion // Private Methods

        #region Web Service Calls

        /// <summary>
        /// Asks the server whether the bin holds the current component's item; skipPallet is passed
        /// through. On an exception, the error is logged and the ResponseSet created here is
        /// returned.
        /// </summary>
        private async Task<ResponseSet> GetValidateBinResponseAsync(string binCode, bool skipPallet)
        {
            ResponseSet oResponse = new ResponseSet();
            try
            {
                string strParameters = string.Empty;
                // Warehouse, item and bin codes are URL-encoded through ToUrlFriendly; the company
                // code is passed as-is, or empty when null.
                oResponse = await DesktopClient.GetJsonAsync<ResponseSet>(string.Format("PartsUsage/ValidateBin?warehouseCode={0}&itemCode={1}&binCode={2}&skipPallet={3}&companyCode={4}",
                    _CurrentComponent.WarehouseCode.ToUrlFriendly(), _CurrentComponent.ItemCode.ToUrlFriendly(), binCode.ToUrlFriendly(), skipPallet, DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()), "Please wait. Validating Bin...");
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("AutoIssueApplication.GetValidateBinResponseAsync", string.Format("Error raised: {0}", ex.Message), "None");
            }

            return oResponse;
        }

        /// <summary>
        /// Loads the current component's bins. It starts from an empty record list, which is
        /// returned if the call throws.
        /// </summary>
        private async Task<Lookup<BinLookupMicro>> GetBinLookupAsync()
        {
            Lookup<BinLookupMicro> oResponse = new Lookup<BinLookupMicro>() { RecordList = new List<BinLookupMicro>() };

            try
            {
                // The work ticket and line key are sent empty and the return flag false. Pallets
                // are allowed only when both the profile's parts-usage pallet flag and UseMultiBin
                // are set.
                oResponse = await DesktopClient.GetJsonAsync<Lookup<BinLookupMicro>>(string.Format("PartsUsage/BinLookup?companyCode={0}&warehouseCode={1}&itemCode={2}&workTicket={3}&lineKey={4}&appModule={5}&isReturnTransaction={6}&allowPallets={7}",
                    DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(), _CurrentComponent.WarehouseCode.ToUrlFriendly(), _CurrentComponent.ItemCode.ToUrlFriendly(), string.Empty, string.Empty, DeviceSettings.CurrentCompany.ApplicationModule, false, DeviceSettings.CurrentProfile.HasPartsUsageAllowUsePallets && UseMultiBin), "Please wait. Loading Bin locations...");
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("AutoIssueApplication.GetBinLookupAsync", string.Format("Error raised: {0}", ex.Message), "None");
            }

            return oResponse;
        }

        /// <summary>
        /// Fetches component lines for the work ticket between the two step field values. On an
        /// exception, the empty Lookup created here is returned.
        /// </summary>
        private async Task<Lookup<WorkTicketStep>> GetAllWTStepComponentsAsync()
        {
            Lookup<WorkTicketStep> oResponse = new Lookup<WorkTicketStep>();

            try
            {
                oResponse = await DesktopClient.GetJsonAsync<Lookup<WorkTicketStep>>(string.Format(
                    "PartsUsage/GetAllWTStepComponents?workTicketNo={0}&startingStep={1}&endingStep={2}&appModule={3}&useZeroQtyLines={4}&companyCode={5}",
                    _workTicket.WTNumber, startingStepField.Value, endingStepField.Value, DeviceSettings.CurrentCompany.ApplicationModule, UseZeroIssQtyLines, DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()), "Please wait. Loading components...");
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialAutoIssuesApplication.GetAllWTStepComponentsAsync", string.Format("Error raised: {0}", ex.Message), "None");
            }

            return oResponse;
        }

        /// <summary>
        /// Builds one line to send for the current component. Callers pass the quantity and, when
        /// they have them, a bin and a lot or serial; null values become empty strings.
        /// </summary>
        private PopulatePartsUsageItem CreatePopulateItem(decimal qty, string binLocation = "", string lotSerialNo = "")
        {
            // WorkTicketLookup is built from the work ticket number and the component's step, and
            // the sales order number and step sent below are read from it.
            WorkTicketLookup oParts = new WorkTicketLookup(_workTicket.WTNumber, false, DeviceSettings.CurrentCompany.ApplicationModule)
            {
                WTStep = _CurrentComponent.StepNo
            };

            // The unit is always StandardUOM and AccumulateQty is false. When CurrentEmployee is
            // null, the employee number is sent empty.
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
                SONumber = oParts.SalesOrderNo.NullToEmptyString(),
                WTNumber = oParts.WTNumber,
                WTStep = oParts.WTStep,
                EmployeeNumber = CurrentEmployee == null ? string.Empty : CurrentEmployee.ToString()
            };
        }

        /// <summary>
        /// Validates a lot or serial for the current component. The bin is sent only for multi-bin
        /// components and the pallet number is always empty; the wait message follows Valuation.
        /// </summary>
        private async Task<ResponseSet> GetValidateLotSerialResponseAsync(string lotSerialNo)
        {
            ResponseSet oResponse = new ResponseSet();
            try
            {
                string strParameters = string.Empty;
                string strMessage = string.Empty;

                // Valuation "5" gets the lot wait message below; any other value gets the serial
                // one.
                strParameters = string.Format("PartsUsage/ValidateLotSerial?warehouseCode={0}&itemCode={1}&binCode={2}&lotSerialNo={3}&palletNo={4}&companyCode={5}",
                    _CurrentComponent.WarehouseCode.ToUrlFriendly(), _CurrentComponent.ItemCode.ToUrlFriendly(),
                   _CurrentComponent.IsMultiBinEnabled ? CurrentBinCode.NullToEmptyString() : string.Empty, lotSerialNo.ToUrlFriendly(), string.Empty, DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString());

                if (_CurrentComponent.Valuation.Equals("5"))
                {
                    strMessage = "Please wait. Validating Lot number...";
                }
                else
                {
                    strMessage = "Please wait. Validating Serial number...";
                }
                oResponse = await DesktopClient.GetJsonAsync<ResponseSet>(strParameters, strMessage);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialAutoIssuesApplication.GetValidateLotSerialResponseAsync", string.Format("Error raised: {0}", ex.Message), "None");
            }

            return oResponse;
        }

        /// <summary>
        /// Loads the lots or serials of the current component, at the current bin when multi-bin.
        /// It starts from an empty record list, which is returned if the call throws.
        /// </summary>
        private async Task<Lookup<LotSnLookup>> GetLotSerialLookupAsync()
        {
            Lookup<LotSnLookup> oResponse = new Lookup<LotSnLookup>() { RecordList = new List<LotSnLookup>() };

            try
            {
                string strParameters = string.Empty;
                string strMessage = string.Empty;
                strParameters = string.Format("PartsUsage/LotSnLookup?warehouseCode={0}&itemCode={1}&binCode={2}&palletNo={3}&companyCode={4}",
                    _CurrentComponent.WarehouseCode.ToUrlFriendly(), _CurrentComponent.ItemCode.ToUrlFriendly(),
                    _CurrentComponent.IsMultiBinEnabled ? CurrentBinCode.NullToEmptyString() : string.Empty, string.Empty, DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString());

                if (_CurrentComponent.Valuation.Equals("5"))
                {
                    strMessage = "Please wait. Loading Lot numbers...";
                }
                else
                {
                    strMessage = "Please wait. Loading Serial numbers...";
                }
                oResponse = await DesktopClient.GetJsonAsync<Lookup<LotSnLookup>>(strParameters, strMessage);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialAutoIssuesApplication.GetLotSerialLookupAsync", string.Format("Error raised: {0}", ex.Message), "None");
            }

            return oResponse;
        }

        /// <summary>
        /// Sends _PopulateList with the company code and application module, and returns null after
        /// logging if the call throws.
        /// </summary>
        private async Task<ResponseSet> PopulateMaterialAutoIssueAsync()
        {
            ResponseSet oResult = new ResponseSet();

            try
            {
                // Posts the whole _PopulateList. The result is null if the call throws.
                oResult = await DesktopClient.PostJsonResponseSetAsync(string.Format("PartsUsage/PopulateMaterialAutoIssueComponents?companyCode={0}&appModule={1}", DeviceSettings.CurrentCompanyCode, DeviceSettings.CurrentCompany.ApplicationModule), _PopulateList, "Writing collected data..");
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialAutoIssuesApplication.PopulateMaterialAutoIssueAsync", string.Format("Error raised: {0}", ex.Message), "None");
                oResult = null;
            }

            return oResult;
        }
        #endregion Web Service Calls

    }
}
