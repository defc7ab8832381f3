/*
 * Drives a make-to-stock receiving screen. The operator moves field by field from an optional
 * employee, through a parent item or work ticket, warehouse, bin, optional pallet and costing
 * method, then a lot or serial, to a quantity that is posted to the server as one entry. Each
 * field's Enter and lookup actions call the matching Proceed or Lookup method. That method
 * validates the input against a web endpoint, fills shared state such as CurrentItem, _workTicket,
 * _workTicketInfo, CurrentBinCode and CurrentPallet, and moves CurrentField on. Later steps read
 * that state, so the fields have to be completed in order. PostAsync submits everything collected
 * and returns the screen to its first selecting field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.Common;
using Evtetro.WMS.Desktop.Services;
using System.ComponentModel;
using static Evtetro.WMS.Desktop.PrintFactory;
using System.Diagnostics;
using Evtetro.WMS.Desktop.Properties;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// Holds the per-receipt state that the Proceed methods hand down the field chain. CurrentItem,
    /// _workTicket and _workTicketInfo are unset until the work ticket or parent item step
    /// succeeds, and every later step (bin, pallet, costing, lot, serial, quantity, print) reads
    /// them.
    /// </summary>
    public class MakeToStockApplication : EvtetroApplication
    {
        /// <summary>
        /// Parent item line being received. The costing, quantity and serial steps update its
        /// CostingMethod, IsCompleted and QuantityCompleted in place, and each posted entry copies
        /// its ItemCode, Valuation, UOM, LineKey and QuantityRequired.
        /// </summary>
        public ParentItemSOLine CurrentItem;
        /// <summary>
        /// Built from an "order-ticket" string. Its SalesOrderNo and WTNumber are sent with every
        /// posted entry and copied into the print data.
        /// </summary>
        protected WorkTicketLookup _workTicket;
        /// <summary>
        /// The first (or operator-chosen) record returned when validating the ticket or item.
        /// SetCostMethodUse, SetCompleteFlag and the complete button read IsInvoiced and
        /// UsedCostMethod from it to decide whether the costing method may still change.
        /// </summary>
        protected WorkTicketInfo _workTicketInfo;
        /// <summary>
        /// Set to true after NextPalletAsync fills in a generated pallet number, and set back to
        /// false each time a pallet id goes through PalletProceedAsync.
        /// </summary>
        protected bool _IsNextPallet;
        /// <summary>
        /// Created outside the Fields list by CreateInputFields and placed into it afterwards by
        /// RearrangeItemDescrField. GetField("ItemDescription") only finds it after that insert.
        /// </summary>
        protected Field _itemDescrField;

        /// <summary>
        /// Maps the current profile's DefaultCostingMethod onto the CostingMethod enum by a plain
        /// cast. With no profile loaded it falls back to None, which SetCostMethodUse treats as
        /// "operator must choose".
        /// </summary>
        protected CostingMethod _DefaultCostingMethod
        {
            get
            {
                if (DeviceSettings.CurrentProfile != null)
                    return (CostingMethod)DeviceSettings.CurrentProfile.DefaultCostingMethod;
                else
                    return CostingMethod.None;
            }
        }

        /// <summary>
        /// Cache of pallet types for the type lookup. It is filled lazily on the first
        /// PalletTypeLookupAsync call and reused while it holds records.
        /// </summary>
        protected Lookup<PalletInfoSet> _PalletTypeRepository = new Lookup<PalletInfoSet>();

        /// <summary>
        /// Default screen title and key, running in OneByOne mode.
        /// </summary>
        public MakeToStockApplication() :
            this("Make To Stock", "MakeToStock", ApplicationMode.OneByOne)
        { }

        /// <summary>
        /// Lets a subclass reuse this flow under its own title, key and mode.
        /// </summary>
        public MakeToStockApplication(string title, string key, ApplicationMode mode)
            : base(title, key, mode)
        {
            // The application-level action list starts empty. Buttons are attached per field in
            // CreateInputFields.
            this.Actions = new List<FieldAction>();
        }
        /// <summary>
        /// The base Init runs first, then the field list is built and the description field is
        /// slotted in. The steps run in this order because RearrangeItemDescrField looks up
        /// positions in the list that CreateInputFields creates.
        /// </summary>
        public override async Task Init(string firstField = null, string firstFieldValue = null)
        {
            await base.Init(firstField, firstFieldValue);
            this.CreateInputFields();
            this.RearrangeItemDescrField();
            this.TranCode = ExtensionMethod.TransactionCode.InventoryReceipts;
            // PostUrl is built once here from the company code current at Init. If the company
            // changes later, PostUrl is not rebuilt until Init runs again.
            this.PostUrl = string.Format("Populate/ProceedManufacturingTransactions?tranCode={0}&companyCode={1}",
                                         74,
                                         DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString());
            // Clears any employee carried over, so every run starts without one and EmployeeNum,
            // when present, must be entered again.
            this.CurrentEmployee = null;
        }

        /// <summary>
        /// Validates the typed employee number. On success it shows "Last, First" in the field and
        /// moves to ParentItem in by-item mode, or to WorkTicket otherwise. The chosen Employee is
        /// kept in CurrentEmployee for posting, printing and the review screen.
        /// </summary>
        public override async Task EmployeeNoProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                DesktopClient.Announce(true);
                var strEmployeeNo = DesktopClient.activeTextBox.Text.Trim();
                var eis = new EmployeeInquiryService();
                Lookup<Employee> oResponse = await eis.ValidateEmployeeNumber(strEmployeeNo, ExtensionMethod.TransactionCode.MakeToStock);
                // A server-side error message takes priority over an empty result. Both paths
                // unlock the screen and clear bIsValidating before returning.
                if (!oResponse.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription);
                    DesktopClient.UnlockScreen(); DesktopClient.ActivateInputFor(this.CurrentField);
                    this.bIsValidating = false; return;
                }

                // An empty list means no match. This path, unlike the error path above, does not
                // reactivate input on the field.
                if (oResponse.RecordList.Count == 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Employee not found.");
                    DesktopClient.UnlockScreen(); this.bIsValidating = false; return;
                }

                DesktopClient.PlaySuccess();
                // Only the first match is used if the server returns several records.
                this.CurrentEmployee = oResponse.RecordList.First();
                this.CurrentField.Value = this.CurrentEmployee.EmployeeLastName + ", " + this.CurrentEmployee.EmployeeFirstName;
                // Picks the next field by profile. ParentItem exists only in by-item mode, since
                // CreateInputFields removes it otherwise.
                if (DeviceSettings.CurrentProfile.HasMakeToStockByItem)
                    this.CurrentField = this.GetField("ParentItem");
                else
                    this.CurrentField = this.GetField("WorkTicket");
                DesktopClient.ActivateInputFor(this.CurrentField);
            }
            catch (Exception ex)
            {
                // Any exception is logged and shown after the try block, so the message box is
                // never awaited inside the catch.
                LogWriterClass.WriteLog("MakeToStockApplication.EmployeeNumberProceedAsync", String.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true; strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
        }

        /// <summary>
        /// Loads all employees matching the box's filter text, shows them by name, and feeds the
        /// selection back through EmployeeNoProceedAsync as if it had been typed. The load time is
        /// logged in milliseconds.
        /// </summary>
        public override async Task EmployeeNoLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                var stopWatch = Stopwatch.StartNew();

                DesktopClient.LockScreen("Loading... Please wait", true);

                var _service = new EmployeeBindingService(DesktopClient.activeTextBox.FilterText.Trim());
                Lookup<Employee> employeeResponse = await _service.GetEmployeeLookup();
                DesktopClient.UnlockScreen();
                stopWatch.Stop();
                LogWriterClass.WriteLog("MakeToStockApplication.EmployeeNumberLookupAsync", String.Format("Time to load items: {0}ms",
                                        stopWatch.ElapsedMilliseconds), "None");
                // Each row shows "Last, First". The hidden column carries the employee's ToString
                // value, which is what gets written back into the input.
                var selected = await DesktopClient.ShowLookupAsync(
                             "Employees", null, employeeResponse.RecordList.Select(i => new { Name = i.EmployeeLastName + ", " + i.EmployeeFirstName, HIDEME_EmployeeNo = i.ToString() })
                             );
                if (selected != null)
                {
                    DesktopClient.SetInputText(selected.HIDEME_EmployeeNo);
                    await EmployeeNoProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MakeToStockApplication.EmployeeNumberLookupAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true; strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
        }

        /// <summary>
        /// Validates the typed work ticket and loads its parent item. It fills the item,
        /// description, UOM and warehouse displays, switches DeviceSettings to the item's
        /// warehouse, and then goes to Bin for multi-bin warehouses or on to the costing method.
        /// </summary>
        public override async Task WorkTicketProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                DesktopClient.Announce(true);
                var strInputValue = DesktopClient.activeTextBox.Text.Trim();
                Lookup<WorkTicketInfo> oValidationResult = await ValidateWorkTicketAsync(strInputValue, ExtensionMethod.TransactionCode.MakeToStock, "");
                // A null or empty result is treated as an invalid ticket. The field is cleared and
                // the screen stays on WorkTicket.
                if (oValidationResult == null || oValidationResult.RecordList.Count == 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Invalid " + DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + ".");
                    this.CurrentField.Value = string.Empty; return;
                }

                if (!oValidationResult.ErrorDescription.Equals(string.Empty))
                {
                    await DesktopClient.ShowMessageBoxAsync(Title, oValidationResult.ErrorDescription);
                    this.CurrentField.Value = string.Empty; return;
                }

                // In by-item mode the item was chosen first, so a ticket for a different item is
                // rejected with a message naming the ticket's actual item.
                if (DeviceSettings.CurrentProfile.HasMakeToStockByItem && !oValidationResult.RecordList[0].ParentItem.ItemCode.Equals(this.CurrentItem.ItemCode))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "This " + DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + " " +
                                                            strInputValue + " is for item " + oValidationResult.RecordList[0].ParentItem.ItemCode + ".");
                    this.CurrentField.Value = string.Empty; return;
                }

                DesktopClient.PlaySuccess();
                // Only the first returned record is used. CurrentItem, SetCurrentItem and
                // _workTicketInfo must be set before SetCostMethodUse runs below, because it reads
                // all three.
                this.CurrentItem = oValidationResult.RecordList[0].ParentItem;
                SetCurrentItem(CurrentItem);
                this._workTicketInfo = oValidationResult.RecordList[0];
                // The typed input itself is parsed into the ticket object, and its ToString
                // becomes the field's shown value.
                this._workTicket = new WorkTicketLookup(strInputValue, false, DeviceSettings.CurrentCompany.ApplicationModule);
                this.CurrentField.Value = this._workTicket.ToString();
                GetField("Item").Value = this.CurrentItem.ItemCode;
                GetField("ItemDescription").Value = this.CurrentItem.ItemCodeDesc;
                GetField("UOM").Value = this.CurrentItem.SalesUnitOfMeasure;
                // In by-item mode the item code is already visible in ParentItem, so the separate
                // Item display is hidden.
                GetField("Item").Visible = !DeviceSettings.CurrentProfile.HasMakeToStockByItem;

                GetField("ItemDescription").Visible = GetField("UOM").Visible = true;

                // The item's warehouse must be one of the user's warehouses. The comparison trims
                // only the item's code, so padding on that side does not prevent a match.
                Warehouse warehouse = DeviceSettings.UserWarehouses.FirstOrDefault(w => w.ERPCode == this.CurrentItem.WarehouseCode.Trim());
                if (warehouse != null)
                {
                    DeviceSettings.CurrentWarehouse = warehouse;
                    this.GetField("Warehouse").Value = DeviceSettings.CurrentWarehouseCode = warehouse.ERPCode;
                    // Display text is "code | description", with "(MB) " before the description
                    // for multi-bin warehouses. For example, code 001 with description Main
                    // becomes "001 | (MB) Main".
                    this.GetField("Warehouse").Text = string.Format("{0} | {1}{2}", warehouse.ERPCode, warehouse.IsMultiBin ? "(MB) " : "", warehouse.Description);
                    this.GetField("Warehouse").Visible = true;
                }
                else
                {
                    // If the warehouse cannot be used, visible fields are reset to the current
                    // field and the input is cleared. CurrentItem and _workTicketInfo stay set to
                    // the rejected ticket's values.
                    await DesktopClient.ShowMessageBoxAsync("Error", string.Format("You are have no access to Warehouse {0}.", this.CurrentItem.WarehouseCode));
                    this.AdjustVisibleFields(this.CurrentField); this.CurrentField.Value = string.Empty;
                    DesktopClient.ActivateInputFor(this.CurrentField.Name, ""); return;
                }

                // A new ticket starts with no lot or serial from the previous one.
                this.CurrentLotCode = string.Empty; this.CurrentSerial = string.Empty;

                // Bin entry is needed only when the warehouse is multi-bin and the item does not
                // opt out. Otherwise bin and pallet are skipped and costing setup begins at once.
                if (DeviceSettings.CurrentWarehouse.IsMultiBin && !CurrentItem.MultiBinDisabled)
                    this.CurrentField = this.GetField("Bin");
                else
                    SetCostMethodUse();
                DesktopClient.ActivateInputFor(this.CurrentField);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MakeToStockApplication.WorkTicketProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true; strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
        }

        /// <summary>
        /// Opens a paged, bound work-ticket lookup. The chosen ticket number is sent through
        /// WorkTicketProceedAsync, so a lookup pick gets the same checks as typed input.
        /// </summary>
        public override async Task WorkTicketLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                var stopWatch = Stopwatch.StartNew();

                DesktopClient.LockScreen("Loading... Please wait", true);

                var strWTFilter = DesktopClient.activeTextBox.FilterText.Trim();
                // In by-item mode the lookup is limited to tickets for CurrentItem, which
                // ItemProceedAsync must already have set. Otherwise it is unfiltered by item.
                var _service = new WorkTicketBindingService(strWTFilter, 74,
                    !DeviceSettings.CurrentProfile.HasMakeToStockByItem ? "" : this.CurrentItem.ItemCode, false);
                await _service.LoadQueuedPages();
                DesktopClient.UnlockScreen();
                stopWatch.Stop();
                LogWriterClass.WriteLog("MakeToStockApplication.WorkTicketLookup", String.Format("Time to load items: {0}ms",
                                        stopWatch.ElapsedMilliseconds), "None");
                // Falls back to an empty caption when the profile has no ticket label.
                var selected = await DesktopClient.ShowBoundWorkTicketLookupAsync(DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel ?? "", _service);
                if (selected != null)
                {
                    DesktopClient.SetInputText(selected.WorkTicket);
                    await WorkTicketProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MakeToStockApplication.WorkTicketLookup", string.Format("Error raised: {0}", ex.Message), "None");
                // Unlocks in the catch because the exception may occur while the loading lock is
                // still on.
                DesktopClient.UnlockScreen();
                bPopMsg = true; strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
        }

        /// <summary>
        /// By-item entry point. It validates a parent item code and resolves it to a single work
        /// ticket, asking the operator to pick one when the item is on several. It then sets the
        /// same state and displays as WorkTicketProceedAsync and moves on to Bin or costing.
        /// </summary>
        public override async Task ItemProceedAsync()
        {
            DesktopClient.Announce(true);
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                var stopWatch = Stopwatch.StartNew();
                LogWriterClass.WriteLog("MakeToStockApplication.ItemProceedAsync", "Begin... ", "None");
                // Serialises entry: while another validation holds bIsValidating, this call polls
                // every 500 ms and only then claims the flag itself. Every early return below
                // clears the flag again, so the next call is not left waiting.
                if (this.bIsValidating)
                    while (bIsValidating) { await Task.Delay(500); }

                this.bIsValidating = true;
                DesktopClient.LockScreen("Loading... Please wait", true);
                DesktopClient.Announce(true);

                string strInputValue = DesktopClient.activeTextBox.Text.Trim();
                this.CurrentField.Value = strInputValue;
                string oParameters = string.Empty;
                LogWriterClass.WriteLog("MakeToStockApplication.ItemProceedAsync", String.Format("Before GetLines4SOItem {0}  time: {1}ms", strInputValue,
                                        stopWatch.ElapsedMilliseconds), "None");

                // The item code is URL-encoded. The profile's WTClassFilter is passed through so
                // the server limits which tickets count.
                Lookup<WorkTicketInfo> oValidationResult = await DesktopClient.GetJsonAsync<Lookup<WorkTicketInfo>>(
                         string.Format(
                         "MakeToStock/ValidateParentItem?itemCode={0}&companyCode={1}&appModule={2}&wtClassFilter={3}" + oParameters,
                            ExtensionMethod.ToUrlFriendly(strInputValue), DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(), DeviceSettings.CurrentCompany.ApplicationModule, DeviceSettings.CurrentProfile.WTClassFilter),
                         "", false, 50);
                LogWriterClass.WriteLog("MakeToStockApplication.ItemProceedAsync", String.Format("After GetLines4SOItem {0}  time: {1}ms", oParameters,
                                        stopWatch.ElapsedMilliseconds), "None");

                if (oValidationResult == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating item.");
                    DesktopClient.UnlockScreen();
                    DesktopClient.ActivateInputFor(this.CurrentField);
                    this.bIsValidating = false; return;
                }

                // A server error message is shown as-is and the operator stays on the item field.
                if (oValidationResult.ErrorDescription != null && !oValidationResult.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oValidationResult.ErrorDescription);
                    DesktopClient.UnlockScreen();
                    DesktopClient.ActivateInputFor(this.CurrentField);
                    this.bIsValidating = false; return;
                }

                if (oValidationResult.RecordList.Count == 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Item not found.");
                    DesktopClient.UnlockScreen(); this.bIsValidating = false; return;
                }

                // When the item is on more than one ticket, a sorted lookup lists "order-ticket"
                // pairs. The picked pair is matched back to its record by both SalesOrderNo and
                // WorkTicketNo.
                if (oValidationResult.RecordList.Count > 1)
                {
                    var multWT = new List<ParentItemSOLine>();
                    oValidationResult.RecordList.ForEach(i => multWT.Add(i.ParentItem));

                    var selected = await DesktopClient.ShowLookupAsync(
                        "Item(s) in " + DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + " Lookup",
                        string.Format("Item exists more than in one {0}.\r\nPlease select Work Ticket for item {1}", DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel, oValidationResult.RecordList[0].ParentItem.ItemCode),
                       multWT.Select(s => new { WorkTicket = s.SalesOrderNo + "-" + s.WorkTicketNo, HIDEME_SONum = s.SalesOrderNo, HIDEME_WorkTicketNo = s.WorkTicketNo }).ToSortedBindingList()
                       );

                    if (selected != null)
                        this._workTicketInfo = oValidationResult.RecordList.FirstOrDefault(wt => wt.ParentItem.SalesOrderNo.Equals(selected.HIDEME_SONum) && wt.ParentItem.WorkTicketNo.Equals(selected.HIDEME_WorkTicketNo));
                    else
                    { DesktopClient.UnlockScreen(); DesktopClient.ActivateInputFor(this.CurrentField); this.bIsValidating = false; return; }
                }
                else
                    this._workTicketInfo = oValidationResult.RecordList[0];
                stopWatch.Stop();
                DesktopClient.UnlockScreen();
                DesktopClient.PlaySuccess();
                this.bIsValidating = false;
                // The ticket string is rebuilt from the chosen record as SalesOrderNo + "-" +
                // WorkTicketNo. For example, order 0001234 and ticket 001 give "0001234-001".
                this._workTicket = new WorkTicketLookup(this._workTicketInfo.ParentItem.SalesOrderNo + "-" + this._workTicketInfo.ParentItem.WorkTicketNo, false, DeviceSettings.CurrentCompany.ApplicationModule);
                this.CurrentItem = this._workTicketInfo.ParentItem;
                SetCurrentItem(CurrentItem);
                this.CurrentField.Value = this.CurrentItem.ItemCode;
                // The screen switches from ParentItem to WorkTicket and shows the resolved ticket
                // there. The value is also written into the active text box, so the next input
                // starts from it.
                this.CurrentField = this.GetField("WorkTicket");
                this.CurrentField.Value = DesktopClient.activeTextBox.Text = this._workTicket.ToString();
                this.CurrentField.Visible = true;
                DesktopClient.ActivateInputFor(this.CurrentField);
                GetField("Item").Value = this.CurrentItem.ItemCode;
                GetField("ItemDescription").Value = this.CurrentItem.ItemCodeDesc;
                GetField("UOM").Value = this.CurrentItem.SalesUnitOfMeasure;
                // Item display stays hidden here because ParentItem already shows the code.
                GetField("Item").Visible = false;
                GetField("ItemDescription").Visible = GetField("UOM").Visible = true;

                // Same warehouse access check and switch as in WorkTicketProceedAsync.
                Warehouse warehouse = DeviceSettings.UserWarehouses.FirstOrDefault(w => w.ERPCode == this.CurrentItem.WarehouseCode.Trim());
                if (warehouse != null)
                {
                    DeviceSettings.CurrentWarehouse = warehouse;
                    this.GetField("Warehouse").Value = DeviceSettings.CurrentWarehouseCode = warehouse.ERPCode;
                    this.GetField("Warehouse").Text = string.Format("{0} | {1}{2}", warehouse.ERPCode, warehouse.IsMultiBin ? "(MB) " : "", warehouse.Description);
                    this.GetField("Warehouse").Visible = true;
                }
                else
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", string.Format("You are have no access to Warehouse {0}.", this.CurrentItem.WarehouseCode));
                    this.AdjustVisibleFields(this.CurrentField); this.CurrentField.Value = string.Empty;
                    DesktopClient.ActivateInputFor(this.CurrentField.Name, ""); return;
                }

                this.CurrentLotCode = string.Empty; this.CurrentSerial = string.Empty;

                // Routing after the item is settled matches the work ticket path: Bin for
                // multi-bin warehouses, otherwise straight to costing.
                if (DeviceSettings.CurrentWarehouse.IsMultiBin && !CurrentItem.MultiBinDisabled)
                    this.CurrentField = this.GetField("Bin");
                else
                    SetCostMethodUse();
                DesktopClient.ActivateInputFor(this.CurrentField);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MakeToStockApplication.ItemNumberProceed", String.Format("Error raised: {0}", ex.Message), "None");
                DesktopClient.UnlockScreen();
                // The exception path also releases the lock and the validation flag, so a failed
                // call does not block the next item entry.
                this.bIsValidating = false;
                bPopMsg = true; strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
        }

        /// <summary>
        /// Loads a paged list of parent items matching the filter. The chosen code is placed in the
        /// input and handed to ItemProceed for full validation.
        /// </summary>
        public override async Task ItemLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                var stopWatch = Stopwatch.StartNew();
                var strFilter = DesktopClient.activeTextBox.FilterText.Trim();
                var _service = new ItemBindingService(strFilter, string.Empty, 74);
                DesktopClient.LockScreen("Loading... Please wait", true);
                await _service.LoadQueuedPages();
                DesktopClient.UnlockScreen();
                stopWatch.Stop();
                LogWriterClass.WriteLog("MakeToStockApplication.ItemLookupAsync", String.Format("Time to load items: {0}ms",
                                        stopWatch.ElapsedMilliseconds), "None");
                var selected = await DesktopClient.ShowBoundItemLookupAsync("Parent Item Lookup", _service);
                if (selected != null)
                {
                    DesktopClient.SetInputText(selected.ItemCode);
                    this.ItemProceed();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MakeToStockApplication.ItemLookupAsync", String.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true; strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
        }

        /// <summary>
        /// Fetches every bin of the current warehouse, keeps those whose id contains or starts with
        /// the filter text, and validates the chosen bin through BinProceedAsync.
        /// </summary>
        public override async Task BinLookupAsync()
        {
            bool bPopMsg = false; string strMsg = string.Empty;
            try
            {
                string strFilter = DesktopClient.activeTextBox.FilterText.Trim();
                var strUrl = string.Format("IMRcptBin/BinLookup?warehouseCode={0}&companyCode={1}",
                    DeviceSettings.CurrentWarehouseCode,
                    DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString());

                // Filtering happens on the client after the full bin list is downloaded. An empty
                // filter keeps every bin only if ContainsOrStartsWith treats an empty filter as a
                // match.
                var filteredList = (await DesktopClient.GetJsonAsync<Lookup<BinLookupMicro>>(strUrl)).RecordList
                    .Select(s => new { Bin = s.BinID })
                    .Where(b => b.Bin.ContainsOrStartsWith(strFilter));
                var selected = await DesktopClient.ShowLookupAsync(
                     "Bin Lookup", null,
                     ExtensionMethod.ToSortedBindingList(filteredList)
                     );
                if (selected != null)
                {
                    DesktopClient.SetInputText(selected.Bin);
                    await this.BinProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MakeToStockApplication.BinLookupAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true; strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
        }

        /// <summary>
        /// Validates the typed bin in the current warehouse. It then goes to PalletType when
        /// pallets are allowed and the warehouse is multi-bin, otherwise to the costing method.
        /// </summary>
        public override async Task BinProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                DesktopClient.Announce(true);

                // CurrentBinCode is set before the server check and is not cleared if validation
                // fails. The later pallet validation and lookup send it as binLocation.
                CurrentBinCode = this.CurrentField.Value = DesktopClient.activeTextBox.Text;
                var oResponse = await DesktopClient.GetJsonAsync<ResponseSet>(string.Format("IMRcptBin/ValidateBin?warehouseCode={0}&binID={1}&companyCode={2}",
                                                                              DeviceSettings.CurrentWarehouseCode, ExtensionMethod.ToUrlFriendly(CurrentBinCode),
                                                                              DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()));
                // Three outcomes stop here in order: no response, a server error message, or a
                // false BooleanValue meaning the bin is not valid. Each leaves the operator on
                // Bin.
                if (oResponse == null) { await DesktopClient.ShowMessageBoxAsync("Error", "There was a communication error to the server. Please try again."); DesktopClient.ActivateInputFor(CurrentField.Name, ""); return; }
                if (!oResponse.ErrorDescription.IsNullOrEmpty()) { await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription); DesktopClient.ActivateInputFor(CurrentField.Name, ""); return; }
                if (!oResponse.BooleanValue) { await DesktopClient.ShowMessageBoxAsync("Error", "Bin not valid!"); DesktopClient.ActivateInputFor(CurrentField.Name, ""); return; }
                DesktopClient.PlaySuccess();
                // Every newly validated bin restarts the line as not complete, before the costing
                // setup decides again.
                CurrentItem.IsCompleted = false;
                if (DeviceSettings.CurrentProfile.HasMakeToStockAllowUsePallets && DeviceSettings.CurrentWarehouse.IsMultiBin)
                {
                    CurrentField = GetField("PalletType");
                    // The company's default pallet type, if configured, is pre-filled so the
                    // operator can accept it.
                    if (DeviceSettings.CurrentCompany.PalletSetup != null && !DeviceSettings.CurrentCompany.PalletSetup.PalletType.IsNullOrEmpty())
                        CurrentField.Value = DeviceSettings.CurrentCompany.PalletSetup.PalletType;
                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                    return;
                }
                CurrentField = GetField("CostingMethod");
                SetCostMethodUse();
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MakeToStockApplication.BinProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true; strMsg = ex.Message;
            }
            if (bPopMsg) await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
        }

        /// <summary>
        /// Handles the pallet type step. An empty entry skips pallets by clearing CurrentPallet and
        /// going to costing. A valid type becomes CurrentPallet and moves to PalletNo, pre-filled
        /// with the type as the start of the pallet id.
        /// </summary>
        public override async Task PalletTypeProceedAsync()
        {
            try
            {
                DesktopClient.Announce(true);
                var strInputValue = DesktopClient.activeTextBox.Text.Trim();
                if (strInputValue.IsNullOrEmpty())
                {
                    CurrentField.Value = strInputValue;
                    CurrentPallet = null;
                    CurrentField = GetField("CostingMethod");
                    SetCostMethodUse();
                    return;
                }

                // ValidatePalletTypeAsync returns null only when the server call itself returned
                // nothing. A thrown error yields an empty Lookup instead, which falls to the
                // "Invalid pallet type" branch.
                var result = await ValidatePalletTypeAsync(strInputValue);
                if (result == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating pallet type.");
                    DesktopClient.SetInputText(string.Empty); return;
                }
                if (!result.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", result.ErrorDescription);
                    DesktopClient.SetInputText(string.Empty); return;
                }
                if (result.RecordList != null && result.RecordList.Count > 0)
                {
                    DesktopClient.PlaySuccess();
                    CurrentPallet = result.RecordList[0];
                    CurrentField.Value = CurrentField.Text = strInputValue;
                    // PalletNo starts with the type text because the pallet id is expected to
                    // begin with its type. PalletProceedAsync rejects ids that do not.
                    CurrentField = GetField("PalletNo");
                    CurrentField.Value = strInputValue;
                }
                else
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Invalid pallet type.");
                    DesktopClient.SetInputText(string.Empty); return;
                }
                DesktopClient.ActivateInputFor(CurrentField.Name, "");
            }
            catch (Exception ex)
            {
                // Errors here are logged only; no message box is raised.
                LogWriterClass.WriteLog("MakeToStockApplication - PalletTypeProceed", string.Format("Error raised: {0}", ex.Message), "None");
            }
        }

        /// <summary>
        /// Shows the cached pallet types whose code contains or starts with the current input,
        /// loading the cache first when empty. The pick is validated through
        /// PalletTypeProceedAsync.
        /// </summary>
        public override async Task PalletTypeLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                string strFilter = DesktopClient.GetInputText().Trim();
                // When the load fails, GetPalletTypeLookupAsync leaves the cache empty, so the
                // next lookup tries the server again.
                if (_PalletTypeRepository == null || _PalletTypeRepository.RecordList.Count == 0)
                    await GetPalletTypeLookupAsync();

                var palletTypesList = _PalletTypeRepository.RecordList
                     .Select(s => new { PalletType = s.PalletType, Description = string.Format("{0}", s.PalletTypeDesc) })
                     .Where(i => i.PalletType.ContainsOrStartsWith(strFilter));

                var selected = await DesktopClient.ShowLookupAsync("PalletTypeLookup", "Choose Pallet ID Type",
                                    ExtensionMethod.ToSortedBindingList(palletTypesList));
                if (selected != null)
                {
                    DesktopClient.SetInputText(selected.PalletType);
                    await this.PalletTypeProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MakeToStockApplication - PalletTypeLookup", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true; strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync("Error", string.Format("Error raised: {0}", strMsg));
        }

        /// <summary>
        /// Handles the pallet number. An empty entry drops pallet use and goes to costing.
        /// Otherwise the id is checked against the chosen type and the server, either adopting an
        /// existing pallet or turning CurrentPallet into a new pallet with the entered id, and then
        /// costing setup follows.
        /// </summary>
        public override async Task PalletProceedAsync()
        {
            try
            {
                DesktopClient.Announce(true);
                var strInputValue = DesktopClient.GetInputText().Trim();
                // Empty input also clears PalletType and hides PalletNo, so the posted entry
                // carries no pallet.
                if (strInputValue.IsNullOrEmpty())
                {
                    this.CurrentField.Value = strInputValue;
                    GetField("PalletType").Value = string.Empty;
                    this.CurrentPallet = null;
                    this.CurrentField.Visible = false;
                    this.CurrentField = GetField("CostingMethod");
                    SetCostMethodUse();
                    return;
                }

                // AddType2PalletID combines the raw input with CurrentPallet, which
                // PalletTypeProceedAsync must already have set.
                strInputValue = ExtensionMethod.AddType2PalletID(DesktopClient.GetInputText(), this.CurrentPallet);
                // Rejects an id equal to just the pallet type. For example, with type PL, input
                // that resolves to "PL" alone is refused and the box is reset to "PL".
                if (strInputValue == this.CurrentPallet.PalletType)
                {
                    await DesktopClient.ShowMessageBoxAsync("Invalid Pallet ID", "The pallet id must consist of more than just the pallet type.");
                    DesktopClient.SetInputText(this.CurrentPallet.PalletType);
                    return;
                }

                bool bPalletTypeChanged = false;
                this._IsNextPallet = false;
                // The id must begin with the type shown in the PalletType field. For example, with
                // type PL, "PL00042" passes and "XX00042" is refused.
                if (!strInputValue.StartsWith(GetField("PalletType").Value.NullToEmptyString()))
                {
                    await DesktopClient.ShowMessageBoxAsync("", "This pallet is does not match the current pallet type. Please change the pallet type and try again.");
                    DesktopClient.SetInputText(CurrentPallet.PalletType);
                    return;
                }

                // The server checks the id against the current bin and warehouse.
                Lookup<PalletInfoSet> result = await ValidatePalletAsync(strInputValue);
                if (result == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating pallet.");
                    DesktopClient.SetInputText(CurrentPallet.PalletType);
                    return;
                }
                if (result.ErrorDescription != null && !string.IsNullOrEmpty(result.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", result.ErrorDescription);
                    DesktopClient.SetInputText(CurrentPallet.PalletType);
                    return;
                }
                // A returned record is an existing pallet, and it replaces CurrentPallet. If its
                // own type does not prefix the typed id, or it has no type, the operator must
                // confirm before continuing.
                if (result.RecordList != null && result.RecordList.Count > 0)
                {
                    this.CurrentPallet = result.RecordList[0];
                    this.CurrentField.Value = CurrentPallet.PalletID;
                    if (!strInputValue.StartsWith(CurrentPallet.PalletType.NullToEmptyString()) || CurrentPallet.PalletType.IsNullOrEmpty())
                    {
                        if (await DesktopClient.ShowMessageBoxAsync("", string.Format("This Pallet Type '{0}' is different from the one chosen! Continue?",
                            this.CurrentPallet.PalletType.NullToEmptyString()), true) == DialogResult.No)
                        {
                            DesktopClient.SetInputText(this.CurrentPallet.PalletType);
                            return;
                        }
                        bPalletTypeChanged = true;
                    }
                    DesktopClient.PlaySuccess();
                    // After a confirmed mismatch, the PalletType display is updated to the
                    // existing pallet's type.
                    if (bPalletTypeChanged)
                        this.GetField("PalletType").Text = CurrentPallet.PalletType;
                }
                else
                {
                    // No record means a new pallet. The type record in CurrentPallet is reused
                    // with the entered id and current warehouse, and a blank description.
                    this.CurrentField.Value = this.CurrentPallet.PalletID = strInputValue;
                    this.CurrentPallet.WarehouseCode = DeviceSettings.CurrentWarehouseCode;
                    this.CurrentPallet.PalletDesc = string.Empty;
                }

                this.CurrentField = this.GetField("CostingMethod");
                SetCostMethodUse();
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MakeToStockApplication - PalletProceed", string.Format("Error raised: {0}", ex.Message), "None");
            }
        }

        /// <summary>
        /// Lists pallets in the current bin and warehouse whose id starts with the typed text. When
        /// nothing is typed, it lists those starting with the current pallet type. The pick is
        /// validated through PalletProceedAsync.
        /// </summary>
        public override async Task PalletLookupAsync()
        {
            try
            {
                string strFilter = DesktopClient.activeTextBox.Text.Trim();
                // Empty input with a type already chosen narrows the list to that type's pallets.
                if (strFilter.Equals(string.Empty) && CurrentPallet != null)
                    strFilter = this.CurrentPallet.PalletType.NullToEmptyString();

                var result = await GetPalletLookupAsync(); if (result == null) { await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while loading pallets."); return; }
                if (result.ErrorDescription != null && !string.IsNullOrEmpty(result.ErrorDescription)) { await DesktopClient.ShowMessageBoxAsync("Error", result.ErrorDescription); return; }
                var palletLookup = result.RecordList
                    .Select(s => new { PalletID = s.PalletID })
                    .Where(i => i.PalletID.StartsWith(strFilter));

                var selected = await DesktopClient.ShowLookupAsync("Pallet Lookup", null, ExtensionMethod.ToSortedBindingList(palletLookup));
                if (selected != null)
                {
                    DesktopClient.SetInputText(selected.PalletID);
                    await this.PalletProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MakeToStockApplication - PalletLookup", string.Format("Error raised: {0}", ex.Message), "None");
            }
        }

        /// <summary>
        /// Offers CostMethods as a sorted one-column list. The choice is written to the input and
        /// processed by CostMethodProceed.
        /// </summary>
        public override async Task CostMethodLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                var palletCostLookup = CostMethods.Select(cm => new { CostMethod = cm });
                var selected = await DesktopClient.ShowLookupAsync("CostMethod Lookup", null,
                                     ExtensionMethod.ToSortedBindingList(palletCostLookup));
                if (selected != null)
                {
                    DesktopClient.SetInputText(selected.CostMethod);
                    this.CostMethodProceed();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MakeToStockApplication.CostMethodLookupAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true; strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
        }

        /// <summary>
        /// Accepts a costing method only if its upper-cased form is in CostMethods. Choosing the
        /// first entry of CostMethods marks the line completed and locks the field. The screen then
        /// moves to Lot, Serial or Quantity according to the item's valuation.
        /// </summary>
        public override async Task CostMethodProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                DesktopClient.Announce(true);

                // Input is trimmed and upper-cased before the membership check, so lower-case
                // entry of a listed method is accepted.
                this.CurrentField.Value = DesktopClient.activeTextBox.Text.Trim().ToUpper();
                if (!this.CostMethods.Contains(this.CurrentField.Value))
                { await DesktopClient.ShowMessageBoxAsync("Error", "Invalid Costing method!"); this.CurrentField.Value = string.Empty; DesktopClient.ActivateInputFor(CurrentField.Name, ""); return; }

                DesktopClient.PlaySuccess();
                this.CurrentItem.CostingMethod = this.CurrentField.Value;
                // Completion and costing method are tied: the first method in CostMethods means
                // completed, and any other means not completed.
                this.CurrentItem.IsCompleted = this.CurrentItem.CostingMethod.Equals(this.CostMethods.First());
                this.GetField("CostingMethod").ReadOnly = this.CurrentItem.IsCompleted;
                DisplayCompleteFlag();
                this.SetInputAfterCostMethod();
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MakeToStockApplication.CostMethodProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true; strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
        }

        /// <summary>
        /// Requires a non-empty lot. The lot is stored in CurrentLotCode for the following quantity
        /// posts, and the quantity totals are shown before moving to Quantity.
        /// </summary>
        public override async Task LotProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                DesktopClient.Announce(true);

                if (DesktopClient.activeTextBox.Text.Trim().IsNullOrEmpty())
                { await DesktopClient.ShowMessageBoxAsync("Error", "Invalid Lot number!"); DesktopClient.ActivateInputFor(CurrentField.Name, ""); return; }

                CurrentField.Value = DesktopClient.activeTextBox.Text.Trim();
                CurrentLotCode = CurrentField.Value;
                DesktopClient.PlaySuccess();
                DisplayQuantities(); CurrentField = GetField("Quantity");
                DesktopClient.ActivateInputFor(CurrentField.Name, "");
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MakeToStockApplication.LotProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true; strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
        }

        /// <summary>
        /// Validates the quantity, posts one make-to-stock entry for it, updates the completed
        /// total from the server's reply, and caches print data. It then returns to the start field
        /// when the required quantity is reached, to Lot for items whose valuation is exactly "5",
        /// and otherwise stays on Quantity.
        /// </summary>
        public override async Task QuantityProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                CurrentField.Value = DesktopClient.activeTextBox.Text;
                // QtyProceed can stop the step, and it has already handled its own messaging when
                // it returns false.
                if (!await this.QtyProceed(CurrentItem))
                    return;

                decimal oQuantity = 1.0M;
                // The value is parsed again as a decimal, and a parse failure keeps the operator
                // on Quantity.
                if (!decimal.TryParse(CurrentField.Value.ToString(), out oQuantity))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Not a valid quantity.");
                    DesktopClient.ActivateInputFor(this.CurrentField);
                    return;
                }
                ResponseSet oValidationResponse = new ResponseSet();
                // The post is sent only when ConnectItVersion is at least 16.0602 or the app is
                // not in live mode. When the condition is false, the new empty ResponseSet is what
                // the checks below examine.
                if (DesktopClient.ConnectItVersion() >= 16.0602 || !DesktopClient.AppHeaderModel.IsLiveMode)
                {
                    var strUrl = string.Format("Populate/PostPopulateMakeToStockTransaction?companyCode={0}&appModule={1}",
                                           DeviceSettings.CurrentCompanyCode, DeviceSettings.CurrentCompany.ApplicationModule);

                    var transaction = new PopulateMakeToStockItem
                    {
                        MasUserID = DeviceSettings.CurrentUser.UserCode,
                        DeviceID = DeviceSettings.DeviceId,
                        WarehouseCode = DeviceSettings.CurrentWarehouseCode,
                        ItemCode = CurrentItem.ItemCode,
                        Valuation = CurrentItem.Valuation,
                        UOM = CurrentItem.SalesUnitOfMeasure,
                        Qty = GetPopulateQty(oQuantity),
                        BinLocation = CurrentBinCode,
                        Lotsn = CurrentLotCode,
                        CompanyCode = DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(),
                        AccumulateQty = false,
                        SONumber = _workTicket.SalesOrderNo,
                        WTNumber = _workTicket.WTNumber,
                        LineKey = CurrentItem.LineKey,
                        IsCompleted = CurrentItem.IsCompleted,
                        CostingMethod = CurrentItem.CostingMethod,
                        EnableAutoSend = DeviceSettings.CurrentProfile.HasMakeToStockAutoSend,
                        QtyRequired = CurrentItem.QuantityRequired,
                        EmployeeNumber = CurrentEmployee == null ? string.Empty : CurrentEmployee.ToString(),
                        PalletID = CurrentPallet == null ? string.Empty : CurrentPallet.PalletID,
                        PalletType = CurrentPallet == null ? string.Empty : CurrentPallet.PalletType.NullToEmptyString()
                    };
                    // The remaining arguments are the wait message, a true flag, the value 45 and
                    // no compression.
                    oValidationResponse = await DesktopClient.PostJsonResponseSetAsync(strUrl, transaction, "Writing collected data..", true, 45, CompressionRequestMode.None);
                }
                if (oValidationResponse == null)
                { await DesktopClient.ShowMessageBoxAsync("Error", "Communication error has occured while collecting data."); DesktopClient.UnlockScreen(); this.CurrentField.Value = string.Empty; return; }

                if (!oValidationResponse.ErrorDescription.IsNullOrEmpty())
                { await DesktopClient.ShowMessageBoxAsync("Error", oValidationResponse.ErrorDescription); this.CurrentField.Value = string.Empty; return; }

                if (!oValidationResponse.BooleanValue)
                { await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while collecting data."); this.CurrentField.Value = string.Empty; return; }

                // DecimalValue replaces QuantityCompleted instead of being added to it, so the
                // displayed total is whatever the server reports after this entry.
                CurrentItem.QuantityCompleted = oValidationResponse.DecimalValue;
                DisplayQuantities();
                DesktopClient.PlaySuccess();
                // The lot code goes onto the label only when the valuation contains "5". Otherwise
                // the label's lot/serial is blank.
                AddPrintDataToCache(CurrentItem.Valuation.Contains("5") ? CurrentLotCode : string.Empty);
                // Example: required 10, server reports 10 completed, so the screen goes back to
                // ParentItem or WorkTicket. If it reports 6, a lot item returns to Lot and other
                // items stay on Quantity with the field cleared.
                if (CurrentItem.QuantityCompleted >= CurrentItem.QuantityRequired)
                {
                    if (DeviceSettings.CurrentProfile.HasMakeToStockByItem)
                        CurrentField = this.GetField("ParentItem");
                    else
                        CurrentField = this.GetField("WorkTicket");
                    this.AdjustVisibleFields(CurrentField);
                }
                else
                    if (CurrentItem.Valuation.Equals("5"))
                {
                    CurrentField = GetField("Lot");
                    this.AdjustVisibleFields(CurrentField);
                }
                CurrentField.Value = string.Empty;

                DesktopClient.ActivateInputFor(CurrentField);
                // Printing is attempted after each post only for the Auto and Prompt methods.
                // Manual printing is left to the print action.
                if (DeviceSettings.PrinterConfig.PrintMethod == Evtetro.WMS.Desktop.DataAccess.PrintConfig.LabelPrintMethod.Auto | DeviceSettings.PrinterConfig.PrintMethod == Evtetro.WMS.Desktop.DataAccess.PrintConfig.LabelPrintMethod.Prompt)
                    await DoPrintAsync();
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MakeToStockApplication.QuantityProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true; strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
        }

        /// <summary>
        /// Validates that the serial is new for this item and warehouse, then posts it as a
        /// quantity of one with the serial in the lot/serial slot. It prints like the quantity
        /// step. It returns to the start field when the required quantity is reached or auto-send
        /// is on, otherwise it stays on Serial for the next one.
        /// </summary>
        public override async Task SerialProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                DesktopClient.Announce(true);

                if (DesktopClient.activeTextBox.Text.Trim().IsNullOrEmpty())
                { await DesktopClient.ShowMessageBoxAsync("Error", "Invalid Serial number!"); DesktopClient.ActivateInputFor(CurrentField.Name, ""); return; }

                this.CurrentSerial = CurrentField.Value = DesktopClient.activeTextBox.Text.Trim();
                var oValidationResponse = await DesktopClient.GetJsonAsync<ResponseSet>(string.Format("MakeToStock/ValidateSerialNumber?itemCode={0}&serialNo={1}&warehouseCode={2}&companyCode={3}",
                                                                                         ExtensionMethod.ToUrlFriendly(CurrentItem.ItemCode), ExtensionMethod.ToUrlFriendly(CurrentSerial),
                                                                                         DeviceSettings.CurrentWarehouseCode, DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()),
                                                                                         "Please wait while validating serial number..");
                if (oValidationResponse == null) { await DesktopClient.ShowMessageBoxAsync("Error", "There was a communication error to the server. Please try again."); this.CurrentField.Value = string.Empty; DesktopClient.ActivateInputFor(CurrentField.Name, ""); return; }
                if (!oValidationResponse.ErrorDescription.IsNullOrEmpty()) { await DesktopClient.ShowMessageBoxAsync("Error", oValidationResponse.ErrorDescription); this.CurrentField.Value = string.Empty; DesktopClient.ActivateInputFor(CurrentField.Name, ""); return; }
                // A false BooleanValue from the server is reported as an existing serial.
                if (!oValidationResponse.BooleanValue) { await DesktopClient.ShowMessageBoxAsync("Error", "Serial already exists!"); this.CurrentField.Value = string.Empty; DesktopClient.ActivateInputFor(CurrentField.Name, ""); return; }

                ResponseSet oValidationResult = new ResponseSet();
                if (DesktopClient.ConnectItVersion() >= 16.0602 || !DesktopClient.AppHeaderModel.IsLiveMode)
                {
                    var strUrl = string.Format("Populate/PostPopulateMakeToStockTransaction?companyCode={0}&appModule={1}",
                                           DeviceSettings.CurrentCompanyCode, DeviceSettings.CurrentCompany.ApplicationModule);

                    var transaction = new PopulateMakeToStockItem
                    {
                        MasUserID = DeviceSettings.CurrentUser.UserCode,
                        DeviceID = DeviceSettings.DeviceId,
                        WarehouseCode = DeviceSettings.CurrentWarehouseCode,
                        ItemCode = CurrentItem.ItemCode,
                        Valuation = CurrentItem.Valuation,
                        UOM = CurrentItem.SalesUnitOfMeasure,
                        Qty = 1.0M,
                        BinLocation = CurrentBinCode,
                        Lotsn = CurrentSerial,
                        CompanyCode = DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(),
                        AccumulateQty = false,
                        SONumber = _workTicket.SalesOrderNo,
                        WTNumber = _workTicket.WTNumber,
                        LineKey = CurrentItem.LineKey,
                        IsCompleted = CurrentItem.IsCompleted,
                        CostingMethod = CurrentItem.CostingMethod,
                        EnableAutoSend = DeviceSettings.CurrentProfile.HasMakeToStockAutoSend,
                        QtyRequired = CurrentItem.QuantityRequired,
                        EmployeeNumber = CurrentEmployee == null ? string.Empty : CurrentEmployee.ToString(),
                        PalletID = CurrentPallet == null ? string.Empty : CurrentPallet.PalletID,
                        PalletType = CurrentPallet == null ? string.Empty : CurrentPallet.PalletType.NullToEmptyString()
                    };
                    oValidationResult = await DesktopClient.PostJsonResponseSetAsync(strUrl, transaction, "Writing collected data..", true, 45, CompressionRequestMode.None);
                }
                if (oValidationResult == null)
                { await DesktopClient.ShowMessageBoxAsync("Error", "Communication error has occured while collecting data."); DesktopClient.UnlockScreen(); this.CurrentField.Value = string.Empty; return; }

                if (!oValidationResult.ErrorDescription.IsNullOrEmpty())
                { await DesktopClient.ShowMessageBoxAsync("Error", oValidationResult.ErrorDescription); this.CurrentField.Value = string.Empty; return; }

                if (!oValidationResult.BooleanValue)
                { await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while collecting data."); this.CurrentField.Value = string.Empty; return; }

                this.CurrentItem.QuantityCompleted = oValidationResult.DecimalValue;
                DisplayQuantities(); DesktopClient.PlaySuccess();

                // Unlike the lot path, the serial is always put on the label.
                AddPrintDataToCache(CurrentSerial);
                // With auto-send on, each serial ends the item and the screen returns to the start
                // field, whatever the totals.
                if (CurrentItem.QuantityCompleted >= CurrentItem.QuantityRequired || DeviceSettings.CurrentProfile.HasMakeToStockAutoSend)
                {
                    if (DeviceSettings.CurrentProfile.HasMakeToStockByItem)
                        CurrentField = this.GetField("ParentItem");
                    else
                        CurrentField = this.GetField("WorkTicket");
                    this.AdjustVisibleFields(CurrentField);
                }
                CurrentField.Value = string.Empty;

                DesktopClient.ActivateInputFor(CurrentField);
                if (DeviceSettings.PrinterConfig.PrintMethod == Evtetro.WMS.Desktop.DataAccess.PrintConfig.LabelPrintMethod.Auto | DeviceSettings.PrinterConfig.PrintMethod == Evtetro.WMS.Desktop.DataAccess.PrintConfig.LabelPrintMethod.Prompt)
                    await DoPrintAsync();
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MakeToStockApplication.SerialProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true; strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
        }


        /// <summary>
        /// Writes required, completed and remaining quantities from CurrentItem, formatted with the
        /// device's digit pattern, and makes all three visible. It reads CurrentItem, so it must
        /// run only after an item is set.
        /// </summary>
        public override async void DisplayQuantities()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                GetField("QtyRequired").Value = CurrentItem.QuantityRequired.ToString(DeviceSettings.DigitPattern);
                GetField("QtyCompleted").Value = CurrentItem.QuantityCompleted.ToString(DeviceSettings.DigitPattern);
                GetField("QtyRemaining").Value = CurrentItem.QuantityRemaining.ToString(DeviceSettings.DigitPattern);
                GetField("QtyRequired").Visible = true; GetField("QtyCompleted").Visible = true; GetField("QtyRemaining").Visible = true;
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsage.ItemLookupAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true; strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
        }

        /// <summary>
        /// Asks for confirmation, then calls PostUrl to submit collected entries. A positive
        /// Int32Value means something was sent and its status is checked; zero means nothing was
        /// collected. Every outcome, including a null reply, ends by resetting to the start field.
        /// </summary>
        public override async Task PostAsync()
        {
            // Declining only clears the current input and leaves the screen where it was.
            if (await DesktopClient.ShowMessageBoxAsync("Confirmation", "Do you want to submit the data you have collected to the server?", true) == DialogResult.No)
            {
                DesktopClient.ActivateInputFor(CurrentField.Name, "");
                this.CurrentField.Value = string.Empty;
                DesktopClient.SetInputText(string.Empty);
                return;
            }

            var oPostResult = await DesktopClient.GetJsonAsync<ResponseSet>(PostUrl);
            if (oPostResult != null)
            {
                // A false BooleanValue shows the server's message in full.
                if (!oPostResult.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Server Error", string.Format("The server returned this message while trying to submit your collected data:\n{0}", oPostResult.ErrorDescription));
                    DesktopClient.ActivateInputFor(this.CurrentField.Name, "");
                }
                else if (oPostResult.Int32Value > 0)
                    await CheckTranStatus(ExtensionMethod.TransactionCode.MakeToStock, string.Format("Collected data was sent to be imported. Press OK to continue or Results to see order status."));
                else
                    await DesktopClient.ShowMessageBoxAsync("No Data", "You must specify " + DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + " before submitting to the server.");
            }

            // The start field is ParentItem in by-item mode and WorkTicket otherwise.
            // AdjustVisibleFields then hides the fields after it.
            if (DeviceSettings.CurrentProfile.HasMakeToStockByItem)
                CurrentField = this.GetField("ParentItem");
            else
                CurrentField = this.GetField("WorkTicket");
            this.AdjustVisibleFields(CurrentField);
            DesktopClient.ActivateInputFor(CurrentField); CurrentField.Value = string.Empty; DesktopClient.SetInputText(string.Empty);
        }

        /// <summary>
        /// Opens the registered review screen. It carries the current employee across only when the
        /// profile prompts for employees, and passes none otherwise.
        /// </summary>
        public override async Task OpenReviewAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                CurrentField.Value = ""; DesktopClient.activeTextBox.Text = "";
                EvtetroApplication oReview = DesktopClient.RegisterReviewApp("MakeToStockReview");
                if (DeviceSettings.CurrentProfile.HasMakeToStockPromptEmployee)
                    oReview.CurrentEmployee = CurrentEmployee;
                else
                    oReview.CurrentEmployee = null;
                DesktopClient.RunApplication(oReview, false);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MakeToStockApplication - OpenReviewAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true; strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
        }

        /// <summary>
        /// Prints the label data cached by the last post. Without data and with a print method set,
        /// it either offers to switch Manual printing off or reports there is nothing to print.
        /// With data, it prints directly only when the print factory accepts the data,
        /// auto-approves it, and the method is Auto; otherwise it opens the print preparation
        /// screen.
        /// </summary>
        public override async Task DoPrintAsync()
        {
            if (this.ITPrintData == null && DeviceSettings.PrinterConfig.PrintMethod != 0)
            {
                if (DeviceSettings.PrinterConfig.PrintMethod == Evtetro.WMS.Desktop.DataAccess.PrintConfig.LabelPrintMethod.Manual)
                {
                    if (await DesktopClient.ShowMessageBoxAsync("Print", "Would you like to turn off manual printing?", true) == DialogResult.Yes)
                        DeviceSettings.PrinterConfig.PrintMethod = Evtetro.WMS.Desktop.DataAccess.PrintConfig.LabelPrintMethod.NotDefined; // disable printing
                }
                else
                    await DesktopClient.ShowMessageBoxAsync("Print", "There is no data to print.");
            }
            else
            {
                bool bIsDataCached = false;
                // SetPrintData is given 1 together with the cached data. Without a PrintFactory,
                // bIsDataCached stays false and the preparation screen is used.
                if (this.PrintFactory != null)
                    bIsDataCached = await this.PrintFactory.SetPrintData(1, this.ITPrintData);

                if (bIsDataCached && PrintFactory.AutoApproved && DeviceSettings.PrinterConfig.PrintMethod == Evtetro.WMS.Desktop.DataAccess.PrintConfig.LabelPrintMethod.Auto)
                {
                    PrintFactory.PrintExecute();
                    DesktopClient.ActivateInputFor(this.CurrentField);
                }
                else
                {
                    // The closing handler is attached just before the print screen opens. It
                    // detaches itself, so each opening adds exactly one subscription.
                    DesktopClient.OnPrintApplicationClosing += DesktopClient_OnPrintApplicationClosing;
                    DesktopClient.ShowPrintPrepare();
                }
            }
        }

        /// <summary>
        /// Builds every field in one list; RearrangeItemDescrField relies on this order. Fields the
        /// profile switches off are removed afterwards, and the first field left becomes the
        /// starting one: EmployeeNum, else ParentItem, else WorkTicket. PalletNo reads
        /// PalletSetup.PalletLength here, 0 when the company has no PalletSetup.
        /// </summary>
        protected virtual void CreateInputFields()
        {
            // Kept outside the list literal so RearrangeItemDescrField can insert it next to the
            // field showing the item.
            this._itemDescrField = new Field() { Name = "ItemDescription", Visible = false, ReadOnly = true, Actions = new List<FieldAction>() };
            // Only the selecting fields (EmployeeNum, ParentItem, WorkTicket) carry the Review
            // context action, and the profile may strip it below.
            this.Fields = new List<Field>()
             {
                 new Field(){ Name="EmployeeNum", ReadOnly=false, Visible=true, Label="Employee",
                     Actions = new List<FieldAction>() {
                        new FieldAction("Enter", Resources.Tool_Enter, this.EmployeeNoProceed),
                        DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupEmployeeNumber,this.EmployeeNoLookup),
                        new FieldAction("Keys", Resources.Tool_Keyboard, this.Show_Keyboard)},
                         ContextActions = new List<FieldAction>() { new FieldAction("Review", Resources.Review_btn, this.OpenReview)}
                     },
                 new Field(ShowImage){ Name="ParentItem", Visible= false, Label="Item", ReadOnly = false,
                     Actions = new List<FieldAction>() {
                        new FieldAction("Enter", Resources.Tool_Enter, this.ItemProceed),
                        DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupItemNumber,this.ItemLookup),
                        DesktopClient.CreateSubmitAction(this.Post, DeviceSettings.CurrentProfile.HasMakeToStockEnableSendButton, "Send"),
                        DesktopClient.CreatePrintAction(DeviceSettings.CurrentUser.MFProfile.HasMakeToStockAllowPrint && DeviceSettings.PrinterConfig.AllowINVPrint, this.PrintQuantity),
                        new FieldAction("Keys", Resources.Tool_Keyboard, this.Show_Keyboard)},
                     ContextActions = new List<FieldAction>() { new FieldAction("Review", Resources.Review_btn, this.OpenReview)}
                 },
                 new Field(){ Name="WorkTicket", Visible=false, Label=DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel, ReadOnly = false,
                     Actions = new List<FieldAction>() {
                        new FieldAction("Enter", Resources.Tool_Enter, this.WorkTicketProceed),
                        DesktopClient.CreateLookupAction(true, this.WorkTicketLookup),
                        DesktopClient.CreateSubmitAction(this.Post, DeviceSettings.CurrentProfile.HasMakeToStockEnableSendButton, "Send"),
                        DesktopClient.CreatePrintAction(DeviceSettings.CurrentUser.MFProfile.HasMakeToStockAllowPrint && DeviceSettings.PrinterConfig.AllowINVPrint, this.PrintQuantity),
                        new FieldAction("Keys", Resources.Tool_Keyboard, this.Show_Keyboard)},
                     ContextActions = new List<FieldAction>() { new FieldAction("Review", Resources.Review_btn, this.OpenReview)}
                 },
                   new Field() {Name = "Item" , Label= "Item", Visible= false, ReadOnly = true, Actions = new List<FieldAction>() {} },
                  new Field() {Name = "UOM" , Label= "UOM", Visible= false, ReadOnly = true, ReadString = "unit of measure",
                   Actions = new List<FieldAction>() { new FieldAction("Enter", Resources.Tool_Enter, this.UOMProceed), DesktopClient.CreateLookupAction(true, this.UOMLookup)}
                 },
                 new Field() {Name = "Warehouse", ReadOnly=true, Visible=false, Label="Warehouse", MaxLength= 3,
                     Actions = new List<FieldAction>() {} },
                 new Field(){ Name="Bin", Visible=false, ReadOnly = false, Label="Bin",
                     Actions = new List<FieldAction>() {
                        new FieldAction("Enter", Resources.Tool_Enter, this.BinProceed),
                        DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupBinNumber,this.BinLookup),
                        new FieldAction("Keys", Resources.Tool_Keyboard, this.Show_Keyboard)}
                 },
                  new Field(){ Name="PalletType", ReadOnly = false, Visible= false , Label = "Plt Type" , MaxLength= 4 ,
                     AllowsEmpty = true,
                     Actions = new List<FieldAction>() {
                        new FieldAction("Enter", Resources.Tool_Enter, this.PalletTypeProceed),
                        DesktopClient.CreateLookupAction(true, this.PalletTypeLookup),
                        new FieldAction("Keys", Resources.Tool_Keyboard, this.Show_Keyboard)}
                 },
                 new Field(){ Name="PalletNo", ReadOnly = false, Visible= false , Label = "Pallet No" , ReadString = "pallet number", IsWidePrompt = true, MaxLength= DeviceSettings.CurrentCompany.PalletSetup?.PalletLength ?? 0,
                     AllowsEmpty = true,
                     Actions = new List<FieldAction>() {
                         new FieldAction("Enter", Resources.Tool_Enter, this.PalletProceed),
                         DesktopClient.CreateLookupAction(true, this.PalletLookup),
                         DesktopClient.CreateNextBatchAction( DesktopClient.AppHeaderModel.IsLiveMode, this.NextPallet),
                         new FieldAction("Keys", Resources.Tool_Keyboard, this.Show_Keyboard)}
                 },
                 new Field(){ Name="IsComplete" , Visible= false, ReadOnly = true, Label = "Is Complete", Actions = new List<FieldAction>() {} },
                 new Field(){ Name="CostingMethod" , Visible= false, ReadOnly = false, Label = "Cost Method",
                     Actions = new List<FieldAction>() {
                        new FieldAction("Enter", Resources.Tool_Enter, this.CostMethodProceed),
                        DesktopClient.CreateLookupAction(true, this.CostMethodLookup),
                        new FieldAction("Keys", Resources.Tool_Keyboard, this.Show_Keyboard)}
                 },
                 new Field() {Name = "Pallet" , Visible= false, ReadOnly = true, Label = "Pallet", Actions = new List<FieldAction>() {} },
                 new Field() {Name = "Scrap" , Visible= false, ReadOnly = true, Label = "Scrap", Actions = new List<FieldAction>() {} },
                 new Field(){ Name="Lot" , Visible= false, ReadOnly = false, Label = "Lot", AllowsEmpty=false, MaxLength = 15,
                     Actions = new List<FieldAction>() {
                        new FieldAction("Enter", Resources.Tool_Enter, this.LotProceed),
                        new FieldAction("Keys", Resources.Tool_Keyboard, this.Show_Keyboard)}
                 },
                 new Field() {Name = "QtyRequired" , Visible= false, ReadOnly = true, Label = "Qty Required", Actions = new List<FieldAction>() {} },
                 new Field() {Name = "QtyCompleted" , Visible= false, ReadOnly = true, Label = "Qty Completed", Actions = new List<FieldAction>() {} },
                 new Field() {Name = "QtyRemaining" , Visible= false, ReadOnly = true, Label = "Qty Remaining", Actions = new List<FieldAction>() {} },
                 new Field(){ Name="Quantity" , Visible= false, ReadOnly = false, Label = "Quantity",
                     Actions = new List<FieldAction>() {
                        new FieldAction("Enter", Resources.Tool_Enter, this.QuantityProceed),
                        new FieldAction("Compl", Resources.Tool_Server, this.OnPressCompleteButtonHandler),
                        DesktopClient.CreatePrintAction(DeviceSettings.CurrentUser.MFProfile.HasMakeToStockAllowPrint && DeviceSettings.PrinterConfig.AllowINVPrint, this.PrintQuantity),
                        new FieldAction("Keys", Resources.Tool_Keyboard, this.Show_Keyboard)}
                 },
                 new Field(){ Name="Serial" , Visible= false, ReadOnly = false, Label = "Serial", AllowsEmpty=false, MaxLength = 15,
                     Actions = new List<FieldAction>() {
                        new FieldAction("Enter", Resources.Tool_Enter, this.SerialProceed),
                        new FieldAction("Compl", Resources.Tool_Server, this.OnPressCompleteButtonHandler),
                        DesktopClient.CreatePrintAction(DeviceSettings.CurrentUser.MFProfile.HasMakeToStockAllowPrint && DeviceSettings.PrinterConfig.AllowINVPrint, this.PrintQuantity),
                        new FieldAction("Keys", Resources.Tool_Keyboard, this.Show_Keyboard)}
                 }
            };

            // Removals run after the list is built, so Fields[0] below depends on which of these
            // survive.
            if (!DeviceSettings.CurrentProfile.HasMakeToStockPromptEmployee)
                this.Fields.Remove(GetField("EmployeeNum"));

            if (!DeviceSettings.CurrentProfile.HasMakeToStockByItem)
                this.Fields.Remove(GetField("ParentItem"));

            // Review is removed from every field's context actions, which requires each field's
            // ContextActions list to exist.
            if (!DeviceSettings.CurrentProfile.HasMakeToStockAllowReview)
                Fields.ForEach(f => f.ContextActions.RemoveAll(a => a.Name.Equals("Review")));

            // For example, with employee prompting off and by-item mode on, ParentItem is first
            // and becomes the visible starting field.
            this.CurrentField = this.Fields[0]; this.CurrentField.Visible = true;
        }

        /// <summary>
        /// Inserts the description field right after the field that shows the item code. For
        /// example, with EmployeeNum kept in by-item mode, ParentItem is at index 1, so the
        /// description goes in at 2, ahead of WorkTicket. Without by-item mode it follows the Item
        /// display.
        /// </summary>
        protected virtual void RearrangeItemDescrField()
        {
            int prevIndex = -1;
            if (DeviceSettings.CurrentProfile.HasMakeToStockByItem)
                prevIndex = this.Fields.IndexOf(GetField("ParentItem"));
            else
                prevIndex = this.Fields.IndexOf(GetField("Item"));

            // If neither field were found, IndexOf returns -1 and the field would be inserted at
            // index 0.
            Fields.Insert(prevIndex + 1, _itemDescrField);
        }

        /// <summary>
        /// Chooses the entry field by valuation. Containing "5" leads to Lot, containing "6" leads
        /// to Serial, and anything else leads to Quantity. Quantities are shown right away for
        /// Serial and Quantity, while the Lot path shows them in LotProceedAsync.
        /// </summary>
        protected virtual void SetInputAfterCostMethod()
        {
            if (!CurrentItem.Valuation.Contains("5") && !CurrentItem.Valuation.Contains("6"))
            {
                DisplayQuantities(); CurrentField = GetField("Quantity");
            }
            // The three checks are independent. If a valuation contained both "5" and "6", the
            // later Serial check would win.
            if (CurrentItem.Valuation.Contains("5"))
                CurrentField = GetField("Lot");
            if (CurrentItem.Valuation.Contains("6"))
            {
                DisplayQuantities(); CurrentField = GetField("Serial");
            }
            DesktopClient.ActivateInputFor(CurrentField.Name, "");
        }

        /// <summary>
        /// The Compl button toggles completion. While the ticket is not invoiced, completing locks
        /// the costing method. Un-completing unlocks it, and if the method was the one implying
        /// completion, the operator is sent back to choose a method. On invoiced tickets the method
        /// stays read-only.
        /// </summary>
        void OnPressCompleteButtonHandler()
        {
            this.CurrentItem.IsCompleted = !this.CurrentItem.IsCompleted;
            this.DisplayCompleteFlag();
            if (!_workTicketInfo.IsInvoiced)
            {
                this.GetField("CostingMethod").ReadOnly = CurrentItem.IsCompleted;
                // Sending the operator back is needed because the first method in CostMethods
                // always means completed. Keeping it while not completed would contradict that
                // pairing.
                if (!CurrentItem.IsCompleted && CurrentItem.CostingMethod.Equals(CostMethods.First()))
                {
                    CurrentField = GetField("CostingMethod");
                    CurrentField.Value = string.Empty;
                    AdjustVisibleFields(CurrentField);
                }
            }
            else
                this.GetField("CostingMethod").ReadOnly = true;

            DesktopClient.ActivateInputFor(CurrentField);
        }

        /// <summary>
        /// Shows YES or NO for completion. When completed on a ticket that is not invoiced, it also
        /// forces the costing method to the first entry of CostMethods, keeping the pairing used in
        /// CostMethodProceedAsync.
        /// </summary>
        void SetCompleteFlag()
        {
            if (CurrentItem.IsCompleted)
            {
                this.GetField("IsComplete").Value = "YES";
                if (!_workTicketInfo.IsInvoiced)
                    this.GetField("CostingMethod").Value = this.CurrentItem.CostingMethod = this.CostMethods.First();
            }
            else
                this.GetField("IsComplete").Value = "NO";
        }
        /// <summary>
        /// Updates the flag and makes both the completion and costing method displays visible. It
        /// reactivates input on whatever CurrentField is at that moment.
        /// </summary>
        void DisplayCompleteFlag()
        {
            SetCompleteFlag();
            this.GetField("IsComplete").Visible = true; this.GetField("CostingMethod").Visible = true;
            DesktopClient.ActivateInputFor(CurrentField);
        }

        /// <summary>
        /// Decides the costing method after bin or pallet entry. Invoiced tickets reuse their
        /// recorded method, read-only. Otherwise the profile default either leaves the field empty
        /// for the operator, pre-fills and locks it, or pre-fills it for editing. Actual moves
        /// straight on to lot, serial or quantity.
        /// </summary>
        void SetCostMethodUse()
        {
            // Reuse happens only when the recorded method is one of CostMethods. An invoiced
            // ticket with an unknown method falls through to the profile default.
            if (_workTicketInfo.IsInvoiced && CostMethods.Contains(_workTicketInfo.UsedCostMethod))
            {
                CurrentItem.CostingMethod = this.GetField("CostingMethod").Value = _workTicketInfo.UsedCostMethod;
                CurrentItem.IsCompleted = CurrentItem.CostingMethod.Equals(CostMethods.First());
                SetCompleteFlag();
                GetField("CostingMethod").ReadOnly = true;
                GetField("CostingMethod").Visible = true;
                GetField("IsComplete").Visible = true;
                SetInputAfterCostMethod();
                return;
            }

            switch (_DefaultCostingMethod)
            {
                // With no default, the operator must enter a method and may toggle completion with
                // the Compl button.
                case CostingMethod.None:
                    this.CurrentItem.CostingMethod = string.Empty;
                    this.CurrentItem.IsCompleted = false;
                    this.CurrentField = GetField("CostingMethod");
                    this.CurrentField.ReadOnly = false;
                    DisplayCompleteFlag();
                    ShowCompleteButton();
                    DesktopClient.ActivateInputFor(CurrentField);
                    break;
                default:
                    // The enum name upper-cased becomes the method, so Actual is stored as
                    // "ACTUAL" and is the only default that starts the line as completed.
                    this.CurrentItem.CostingMethod = _DefaultCostingMethod.ToString().ToUpper();
                    this.CurrentItem.IsCompleted = _DefaultCostingMethod == CostingMethod.Actual;
                    this.CurrentField = GetField("CostingMethod");
                    this.CurrentField.Value = this.CurrentItem.CostingMethod;
                    this.CurrentField.ReadOnly = DeviceSettings.CurrentProfile.LockCostingMethod;
                    // A locked method also removes the Compl buttons, so completion cannot be
                    // toggled away from what the default set.
                    if (DeviceSettings.CurrentProfile.LockCostingMethod)
                    {
                        GetField("Quantity").Actions.RemoveAll(a => a.Name.Equals("Compl"));
                        GetField("Serial").Actions.RemoveAll(a => a.Name.Equals("Compl"));
                        DisplayCompleteFlag();
                        SetInputAfterCostMethod();
                    }
                    else
                    {
                        // When the default is not locked, the Compl buttons are restored. Only
                        // Actual skips ahead, and other defaults wait on the CostingMethod field
                        // for confirmation.
                        ShowCompleteButton();
                        DisplayCompleteFlag();
                        if (_DefaultCostingMethod == CostingMethod.Actual)
                        {
                            CurrentField.ReadOnly = true;
                            this.SetInputAfterCostMethod();
                        }
                        DesktopClient.ActivateInputFor(this.CurrentField);
                    }
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the Quantity and Serial action lists as Enter, Compl and Keys. The rebuilt
        /// lists replace the originals and do not include the print action from CreateInputFields.
        /// </summary>
        void ShowCompleteButton()
        {
            GetField("Quantity").Actions.Clear();
            GetField("Quantity").Actions = new List<FieldAction>() {
                        new FieldAction("Enter", Resources.Tool_Enter, this.QuantityProceed),
                        new FieldAction("Compl", Resources.Tool_Server, this.OnPressCompleteButtonHandler),
                        new FieldAction("Keys", Resources.Tool_Keyboard, this.Show_Keyboard)};
            GetField("Serial").Actions.Clear();
            GetField("Serial").Actions = new List<FieldAction>() {
                        new FieldAction("Enter", Resources.Tool_Enter, this.SerialProceed),
                        new FieldAction("Compl", Resources.Tool_Server, this.OnPressCompleteButtonHandler),
                        new FieldAction("Keys", Resources.Tool_Keyboard, this.Show_Keyboard)};
        }

        /// <summary>
        /// Asks the server for the next number for the current pallet type. The number is trimmed
        /// from the left so the id fits PalletSetup.PalletLength, stored as the pallet id and
        /// shown, and costing setup follows.
        /// </summary>
        public override async Task NextPalletAsync()
        {
            try
            {
                var response = await GetNextPalletAsync();
                // Location and description from any earlier pallet are cleared, because the
                // generated id names a new pallet.
                if (this.CurrentPallet != null)
                {
                    this.CurrentPallet.BinLocation = string.Empty;
                    this.CurrentPallet.WarehouseCode = string.Empty;
                    this.CurrentPallet.PalletDesc = string.Empty;
                }
                if (response == null) { await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while generating next pallet."); DesktopClient.SetInputText(string.Empty); return; }
                if (response.ErrorDescription != null && !string.IsNullOrEmpty(response.ErrorDescription)) { await DesktopClient.ShowMessageBoxAsync("Error", response.ErrorDescription); DesktopClient.SetInputText(string.Empty); return; }
                if (response.StringValue.Equals(string.Empty)) { await DesktopClient.ShowMessageBoxAsync("Error", "Unable to generate next Pallet number."); DesktopClient.SetInputText(string.Empty); return; }

                // Example: PalletLength 10, type "PL" (2 characters), server value "000012345" (9
                // characters). diff = 9 - (10 - 2) = 1, so one leading character is dropped and
                // the id is "PL00012345". A value shorter than the room left gives a negative
                // diff, clamped to 0, and is kept whole.
                int diff = response.StringValue.Length - (DeviceSettings.CurrentCompany.PalletSetup.PalletLength - this.CurrentPallet.PalletType.Length);
                if (diff < 0) diff = 0;
                this.CurrentPallet.PalletID = this.CurrentField.Value = this.CurrentField.Text = string.Format("{0}{1}", this.CurrentPallet.PalletType, response.StringValue.Substring(diff));

                this._IsNextPallet = true;
                this.CurrentField = this.GetField("CostingMethod");
                SetCostMethodUse();
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MakeToStockApplication - NextPallet", string.Format("Error raised: {0}", ex.Message), "None");
            }
        }

        /// <summary>
        /// Returns the server reply for the next pallet number of CurrentPallet's type. It returns
        /// null if the call returned nothing, and an empty ResponseSet if the call threw.
        /// </summary>
        protected async Task<ResponseSet> GetNextPalletAsync()
        {
            ResponseSet oResponse = new ResponseSet();
            try
            {
                oResponse = await DesktopClient.GetJsonAsync<ResponseSet>(
                      string.Format("Pallet/GetNextPalletByType?palletType={0}&companyCode={1}", ExtensionMethod.ToUrlFriendly(CurrentPallet.PalletType), DeviceSettings.CurrentCompanyCode),
                      "Please wait. Generating next pallet...",
                      true, 50, CompressionRequestMode.Gzip
                );
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MakeToStockApplication - GetNextPalletAsync", string.Format("Error raised: {0}", ex.Message), "None");
            }
            return oResponse;
        }

        /// <summary>
        /// Looks up a pallet type by code for the company. The type is placed in the query
        /// unencoded. The result is null when nothing came back and an empty Lookup when the call
        /// threw.
        /// </summary>
        protected async Task<Lookup<PalletInfoSet>> ValidatePalletTypeAsync(string type)
        {
            Lookup<PalletInfoSet> oResponse = new Lookup<PalletInfoSet>();
            try
            {
                oResponse = await DesktopClient.GetJsonAsync<Lookup<PalletInfoSet>>(
                      string.Format("Pallet/ValidatePalletType?palletType={0}&companyCode={1}", type, DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()),
                      "Please wait. Validating pallet type...", true, 50, CompressionRequestMode.Gzip
                );
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MakeToStockApplication - ValidatePalletTypeAsync", string.Format("Error raised: {0}", ex.Message), "None");
            }
            return oResponse;
        }

        /// <summary>
        /// Reloads the pallet type cache from the server. The cache is reset to empty first, and it
        /// is replaced only when the reply has records and no error, so any failure leaves an empty
        /// cache.
        /// </summary>
        protected async Task GetPalletTypeLookupAsync()
        {
            Lookup<PalletInfoSet> result = new Lookup<PalletInfoSet>();
            _PalletTypeRepository = new Lookup<PalletInfoSet>();
            try
            {
                result = await DesktopClient.GetJsonAsync<Lookup<PalletInfoSet>>(
                    string.Format("Pallet/PalletTypeLookup?companyCode={0}", DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()),
                    "Please wait. Loading pallet types...", true, 50, CompressionRequestMode.Gzip
                );
                if (result == null)
                { await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while loading pallet types."); return; }
                if (!result.ErrorDescription.IsNullOrEmpty())
                { await DesktopClient.ShowMessageBoxAsync("Error", result.ErrorDescription); return; }
                if (result.RecordList.Count == 0)
                { await DesktopClient.ShowMessageBoxAsync("Error", "No pallet types have been found."); return; }
                _PalletTypeRepository = result;
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MakeToStockApplication - GetPalletTypeLookupAsync", string.Format("Error raised: {0}", ex.Message), "None");
            }
        }

        /// <summary>
        /// Checks a pallet id against CurrentBinCode and the current warehouse. A returned record
        /// means the pallet already exists, which PalletProceedAsync relies on.
        /// </summary>
        protected async Task<Lookup<PalletInfoSet>> ValidatePalletAsync(string palletID)
        {
            Lookup<PalletInfoSet> oResponse = new Lookup<PalletInfoSet>();
            try
            {
                oResponse = await DesktopClient.GetJsonAsync<Lookup<PalletInfoSet>>(
                        string.Format("MakeToStock/ValidatePallet?palletID={0}&binLocation={1}&warehouseCode={2}&companyCode={3}",
                                      palletID, CurrentBinCode, DeviceSettings.CurrentWarehouse.ERPCode, DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()),
                        "Please wait. Validating  pallet...", true, 50, CompressionRequestMode.Gzip
                );
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MakeToStockApplication - ValidatePalletAsync", string.Format("Error raised: {0}", ex.Message), "None");
            }
            return oResponse;
        }

        /// <summary>
        /// Loads the pallets in the current bin and warehouse. It is virtual so a derived screen
        /// can change the source.
        /// </summary>
        protected virtual async Task<Lookup<PalletLookup>> GetPalletLookupAsync()
        {
            Lookup<PalletLookup> oResponse = new Lookup<PalletLookup>();
            try
            {
                oResponse = await DesktopClient.GetJsonAsync<Lookup<PalletLookup>>(
                          string.Format("MakeToStock/PalletLookup?binLocation={0}&warehouseCode={1}&companyCode={2}",
                                        CurrentBinCode, DeviceSettings.CurrentWarehouse.ERPCode, DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()),
                          "Please wait. Loading pallets...", true, 50, CompressionRequestMode.Gzip
                );
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MakeToStockApplication - GetPalletLookupAsync", string.Format("Error raised: {0}", ex.Message), "None");
            }
            return oResponse;
        }

        /// <summary>
        /// Replaces the cached label data after a successful post, combining device settings, the
        /// current item, employee, ticket, costing method and pallet. GS1 data for inventory labels
        /// is added last, so it sees the fields filled here.
        /// </summary>
        protected void AddPrintDataToCache(string lotSerialNo)
        {
            ITPrintData = new ITPrintData
            {
                LabelsQty = 0,
                UserID = DeviceSettings.CurrentUser.UserCode.Trim(),
                CompanyCode = DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(),
                WarehouseCode = DeviceSettings.CurrentWarehouseCode.NullToEmptyString(),
                ItemCode = CurrentItem.ItemCode,
                ItemDescription = CurrentItem.ItemCodeDesc,
                UOM = CurrentUOM,
                BinLocation = CurrentBinCode.NullToEmptyString(),
                LotSerial = lotSerialNo,
                Quantity = CurrentItem.QtyToPrint
            };
            if (CurrentEmployee != null)
            {
                ITPrintData.EmployeeNo = CurrentEmployee.ToString();
                ITPrintData.EmployeeDept = CurrentEmployee.DepartmentNumber;
                ITPrintData.EmployeeName = CurrentEmployee.EmployeeLastName + ", " + CurrentEmployee.EmployeeFirstName;
            }
            // The label's ticket text uses the same "order-ticket" form shown in the WorkTicket
            // field.
            ITPrintData.WorkTicket = _workTicket.SalesOrderNo + "-" + _workTicket.WTNumber;
            ITPrintData.OrderNo = _workTicket.SalesOrderNo;
            ITPrintData.CostMethod = CurrentItem.CostingMethod;
            ITPrintData.PalletNo = CurrentPallet == null ? string.Empty : CurrentPallet.PalletID;
            AddGS1DataForPrint(PrintTransType.INV);
        }
        /// <summary>
        /// Runs when the print screen closes. It detaches itself so the next DoPrintAsync can
        /// subscribe afresh, and it discards the printed data so it is not printed again.
        /// </summary>
        protected virtual void DesktopClient_OnPrintApplicationClosing(object sender, EventArgs e)
        {
            DesktopClient.OnPrintApplicationClosing -= this.DesktopClient_OnPrintApplicationClosing;
            this.ITPrintData = null;
            DesktopClient.ActivateInputFor(this.CurrentField);
        }
    }
}
