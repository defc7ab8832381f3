/*
 * Runs a data-entry screen that records finished quantities against manufacturing work tickets and
 * sends them to a server as make-to-stock transactions. Each field's Enter or Lookup action runs a
 * handler that validates the input over HTTP, stores the result in shared state (CurrentItem,
 * _workTicket, _workTicketInfo, CurrentBinCode, CurrentPallet, the lot and serial codes), then
 * sets CurrentField to the next field. The usual order is employee, item or work ticket, bin,
 * pallet type and number, cost method, then lot, serial or quantity. Each quantity or serial post
 * updates completed counts and print data, and Send asks the server to process what was collected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Evtetro.Common;
using Evtetro.WMS.Desktop.DataAccess;
using static Evtetro.WMS.Desktop.PrintFactory;
using Evtetro.WMS.Desktop.Properties;
using Evtetro.WMS.Desktop.Services;
using Evtetro.WMS.Native;
using Xamarin.Forms;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// Screen logic for material completion; most state lives in the base class members it sets,
    /// such as CurrentField, CurrentLotCode, CurrentSerial, CurrentBinCode, CurrentPallet and
    /// ITPrintData.
    /// </summary>
    public class MaterialCompletionApplication : EvtetroApplication
    {
        #region Fields

        /// <summary>
        /// The parent item being completed. ItemProceedAsync assigns the ticket record's own
        /// ParentItem object, WorkTicketProceedAsync assigns the result of CloneJson, and
        /// AlternateParentItemProceedAsync overwrites its code, description, UOM and valuation in
        /// place. Later steps read its Valuation, QuantityRequired, QuantityCompleted and
        /// CostingMethod.
        /// </summary>
        public ParentItemSOLine CurrentItem;
        /// <summary>
        /// Built from the ticket number after validation; supplies SalesOrderNo, WTNumber and
        /// WTStep to every post and to print data, and ScrapChecked and ScrapStepProceedAsync
        /// change its step and number fields.
        /// </summary>
        protected WorkTicketLookup _workTicket;
        /// <summary>
        /// Validated ticket record; its ParentItem gives the posted ItemCode and CompleteToCode,
        /// and its UsedCostMethod decides in SetCostMethodUse whether the cost method is fixed.
        /// </summary>
        protected WorkTicketInfo _workTicketInfo;
        /// <summary>
        /// Cache of pallet types filled by GetPalletTypeLookupAsync; PalletTypeLookupAsync reloads
        /// it only while it is null or has no records.
        /// </summary>
        protected Lookup<PalletInfoSet> _PalletTypeRepository = new Lookup<PalletInfoSet>();
        /// <summary>
        /// Set true by NextPalletAsync once a number is generated, and false when
        /// PalletProceedAsync starts checking a typed pallet.
        /// </summary>
        protected bool _IsNextPallet;
        /// <summary>
        /// Read-only description field built by CreateInputFields but kept out of the Fields list
        /// there; RearrangeItemDescrField inserts it after the item field.
        /// </summary>
        protected Field _itemDescrField;
        /// <summary>
        /// Steps loaded by ScrapChecked for the current ticket; ScrapStepLookupAsync lists them and
        /// ScrapStepProceedAsync checks input against them, so both depend on ScrapChecked having
        /// run first.
        /// </summary>
        private List<WTStepLookup> wtStepRecordList;

        #endregion

        #region Constructors

        /// <summary>
        /// Default screen: title Material Completion, key MaterialCompletion, one-by-one mode.
        /// </summary>
        public MaterialCompletionApplication()
            : this("Material Completion", "MaterialCompletion", ApplicationMode.OneByOne)
        {
        }

        public MaterialCompletionApplication(
            string title,
            string key,
            ApplicationMode mode)
            : base(title, key, mode)
        {
            // The application starts with no actions of its own; every button is attached to
            // individual fields in CreateInputFields.
            Actions = new List<FieldAction>();
        }

        #endregion

        /// <summary>
        ///    Default cost method value
        /// </summary>
        protected CostingMethod _DefaultCostingMethod
        {
            // Casts the profile's stored value to CostingMethod; with no current profile,
            // CostingMethod.None is returned.
            get { return DeviceSettings.CurrentProfile != null ? (CostingMethod)DeviceSettings.CurrentProfile.DefaultCostingMethod : CostingMethod.None; }
        }

        #region EvtetroApplication Implementation

        /// <summary>
        /// Builds the screen after the base initialisation. CreateInputFields must run before
        /// RearrangeItemDescrField, because the latter inserts _itemDescrField, which only the
        /// former creates.
        /// </summary>
        public override async Task Init(string firstField = null, string firstFieldValue = null)
        {
            await base.Init(firstField, firstFieldValue);
            CreateInputFields();
            RearrangeItemDescrField();
            // The screen's transaction code is InventoryReceipts, while the employee and ticket
            // validations and CheckTranStatus use MakeToStock.
            TranCode = ExtensionMethod.TransactionCode.InventoryReceipts;
            // PostUrl is fixed here with the current company's ERP code; PostAsync later requests
            // it unchanged, so it keeps this company code until Init runs again.
            PostUrl = string.Format("Populate/ProceedManufacturingTransactions?tranCode={0}&companyCode={1}", 74, ExtensionMethod.NullToEmptyString(DeviceSettings.CurrentCompany.ERPCode));
            // No employee carries over from an earlier run; EmployeeNoProceedAsync sets one when
            // the profile prompts for it.
            CurrentEmployee = null;
            // Adds this method to the base list that CostMethodProceedAsync and SetCostMethodUse
            // check against; the entry is upper case, so typed text in any case matches it after
            // ToUpper.
            CostMethods.Add("LOWER OF BUDGET/ACTUAL");
        }

        /// <summary>
        /// Validates the typed employee number on the server and, on success, shows the name and
        /// moves on to the first item or ticket field. Failures show a message and return without
        /// moving.
        /// </summary>
        public override async Task EmployeeNoProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                DesktopClient.Announce(true);
                var strEmpID = DesktopClient.activeTextBox.Text.Trim();
                var oService = new EmployeeInquiryService();
                // An error description is checked before the record count, so a server message
                // takes precedence over the generic not-found text.
                var oValidationResult = await oService.ValidateEmployeeNumber(strEmpID, ExtensionMethod.TransactionCode.MakeToStock);
                if (!oValidationResult.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oValidationResult.ErrorDescription, false, false, false);
                    DesktopClient.UnlockScreen();
                    DesktopClient.ActivateInputFor(CurrentField);
                    // bIsValidating is cleared on each early exit so that ItemProceedAsync, which
                    // waits while the flag is set, can continue.
                    bIsValidating = false;
                    return;
                }
                if (oValidationResult.RecordList.Count == 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Employee not found.", false, false, false);
                    DesktopClient.UnlockScreen();
                    bIsValidating = false;
                    return;
                }

                DesktopClient.PlaySuccess();
                // Only the first record is used. An empty employee record shows its ToString
                // value; otherwise the field shows last name, a comma, then first name.
                CurrentEmployee = oValidationResult.RecordList.First();
                CurrentField.Value = CurrentEmployee.IsEmpty ? CurrentEmployee.ToString() : CurrentEmployee.EmployeeLastName + ", " + CurrentEmployee.EmployeeFirstName;
                // ParentItem exists only when the profile works by item, since CreateInputFields
                // removes it otherwise; in that case WorkTicket is next.
                if (DeviceSettings.CurrentProfile.HasMakeToStockByItem)
                    CurrentField = GetField("ParentItem");
                else CurrentField = GetField("WorkTicket");
                DesktopClient.ActivateInputFor(CurrentField);
            }
            catch (Exception ex)
            {
                // Most handlers here log the exception and show its message once the try block is
                // left; PalletTypeProceedAsync, PalletProceedAsync, PalletLookupAsync and
                // NextPalletAsync only log.
                LogWriterClass.WriteLog("MaterialCompletionApplication.EmployeeNumberProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Loads employees matching the filter text, lets the user pick one, then writes the chosen
        /// number into the input box and runs EmployeeNoProceedAsync, so a pick is validated the
        /// same way as typed input.
        /// </summary>
        public override async Task EmployeeNoLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                #region Fetch records

                var sw = Stopwatch.StartNew();
                // The screen is locked only while the list loads and is unlocked before the picker
                // opens.
                DesktopClient.LockScreen("Loading... Please wait", true);
                var service = new EmployeeBindingService(DesktopClient.activeTextBox.FilterText.Trim());
                var oBoundLookup = await service.GetEmployeeLookup();
                DesktopClient.UnlockScreen();
                sw.Stop();
                LogWriterClass.WriteLog("MaterialCompletionApplication.EmployeeNumberLookupAsync", string.Format("Time to load items: {0}ms", sw.ElapsedMilliseconds), "None");

                #endregion

                var vlue = await DesktopClient.ShowLookupAsync("Employees", null,
                    oBoundLookup.RecordList.Select(i =>
                    {
                        // Employee is the displayed name, built with the same rule as
                        // EmployeeNoProceedAsync; HIDEME_EmployeeNo holds the number that is put
                        // back into the input box.
                        return new { Employee = i.IsEmpty ? i.ToString() : i.EmployeeLastName + ", " + i.EmployeeFirstName, HIDEME_EmployeeNo = i.ToString() };
                    }));
                if (vlue != null)
                {
                    DesktopClient.SetInputText(vlue.HIDEME_EmployeeNo);
                    await EmployeeNoProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialCompletionApplication.EmployeeNumberLookupAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Validates a typed or picked work ticket, makes its parent item current, fills the
        /// display fields and the warehouse, clears lot, serial, bin and pallet, then moves to Bin
        /// or to cost method. Each failed check shows a message, blanks the field and returns.
        /// </summary>
        public override async Task WorkTicketProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                DesktopClient.Announce(true);
                var strInputValue = DesktopClient.activeTextBox.Text;
                var oValidationResult = await ValidateWorkTicketAsync(strInputValue, ExtensionMethod.TransactionCode.MakeToStock);                
                // A null result or an empty record list is reported as invalid under the profile's
                // own label for work tickets.
                if (oValidationResult == null || oValidationResult.RecordList.Count == 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", string.Format("Invalid {0}.", DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel), false, false, false);
                    CurrentField.Value = string.Empty;                    
                    return;
                }
                if (!oValidationResult.ErrorDescription.Equals(string.Empty))
                {
                    await DesktopClient.ShowMessageBoxAsync(Title, oValidationResult.ErrorDescription, false, false, false);
                    CurrentField.Value = string.Empty;                    
                    return;
                }
                // When working by item, CurrentItem was set by the earlier item step and the
                // ticket must belong to that item; for example, a ticket for item B entered after
                // item A is rejected with a message naming B.
                if (DeviceSettings.CurrentProfile.HasMakeToStockByItem && oValidationResult.RecordList[0].ParentItem.ItemCode.Equals(CurrentItem.ItemCode) == false)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", string.Format("This {0} {1} is for item {2}.",
                        DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel, strInputValue, oValidationResult.RecordList[0].ParentItem.ItemCode), false, false, false);
                    CurrentField.Value = string.Empty;                    
                    return;
                }
                DesktopClient.PlaySuccess();
                // The validated parent item becomes CurrentItem through CloneJson and is passed to
                // SetCurrentItem, while _workTicketInfo keeps the record itself.
                CurrentItem = oValidationResult.RecordList[0].ParentItem.CloneJson();
                SetCurrentItem(CurrentItem);
                _workTicketInfo = oValidationResult.RecordList[0];
                // _workTicket is built from the input text as typed, not from the record.
                _workTicket = new WorkTicketLookup(strInputValue, false, DeviceSettings.CurrentCompany.ApplicationModule);
                CurrentField.Value = _workTicket.ToString();

                // ==> Getting Warehouse from ParentItem -- ParentItem.WarehouseCode
                
                if (DeviceSettings.CurrentCompany.ApplicationModule == AppModule.ProductionManagement)
                {
                    // In ProductionManagement, the ScrapStep field value, if any, becomes the
                    // ticket step; ScrapStepProceedAsync fills that field before re-running this
                    // method.
                    string strWTStep = GetField("ScrapStep").Value;
                    if (!string.IsNullOrEmpty(strWTStep))
                        _workTicket.WTStep = strWTStep;
                }
                GetField("CompleteTo").Value = _workTicketInfo.ParentItem.CompleteTo;
                GetField("CompleteTo").Visible = true;

                GetField("Item").Value = CurrentItem.ItemCode;
                // Item is hidden when working by item, where ParentItem already shows the code;
                // otherwise it shows the code and, if the profile allows alternate parent items,
                // can be edited.
                GetField("Item").Visible = !DeviceSettings.CurrentProfile.HasMakeToStockByItem;
                GetField("ItemDescription").Value = CurrentItem.ItemCodeDesc;
                GetField("ItemDescription").Visible = true;
                GetField("UOM").Value = CurrentItem.SalesUnitOfMeasure;
                GetField("UOM").Visible = true;
                // The item's warehouse code is trimmed and matched against the user's warehouses
                // by ERPCode. A match becomes the current warehouse for all later server calls; no
                // match rejects the ticket.
                var oWarehouse = DeviceSettings.UserWarehouses.FirstOrDefault(w => w.ERPCode == CurrentItem.WarehouseCode.Trim());
                if (oWarehouse != null)
                {
                    DeviceSettings.CurrentWarehouse = oWarehouse;
                    DeviceSettings.CurrentWarehouseCode = GetField("Warehouse").Value = oWarehouse.ERPCode;
                    GetField("Warehouse").Text = string.Format("{0} | {1}{2}", oWarehouse.ERPCode, oWarehouse.IsMultiBin ? "(MB) " : "", oWarehouse.Description);
                    GetField("Warehouse").Visible = true;
                }
                else
                {
                    // On no access, the ticket field is cleared and reactivated so another ticket
                    // can be entered.
                    await DesktopClient.ShowMessageBoxAsync("Error", string.Format("You are have no access to Warehouse {0}.", CurrentItem.WarehouseCode), false, false, false);
                    AdjustVisibleFields(CurrentField);
                    CurrentField.Value = string.Empty;
                    DesktopClient.ActivateInputFor(CurrentField.Name);
                    return;
                }
                // Cleared so that a lot, serial, bin or pallet from an earlier ticket is never
                // posted with this one.
                CurrentLotCode = string.Empty;
                CurrentSerial = string.Empty;
                CurrentBinCode = string.Empty;
                CurrentPallet = null;

                // Bin is asked only for a multi-bin warehouse where the item does not disable
                // multi-bin; otherwise SetCostMethodUse picks the next field itself.
                if (DeviceSettings.CurrentWarehouse.IsMultiBin && CurrentItem.MultiBinDisabled == false)
                    CurrentField = GetField("Bin");
                else SetCostMethodUse();
                // Activates whichever field the step above chose, including one set inside
                // SetCostMethodUse.
                DesktopClient.ActivateInputFor(CurrentField);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialCompletionApplication.WorkTicketProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Opens the paged ticket picker, filtered by the typed text and, when working by item, by
        /// the current item code. A pick is written to the input and the field, scrap selection is
        /// turned off, and WorkTicketProceedAsync validates it.
        /// </summary>
        public override async Task WorkTicketLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                #region Fetch records

                var sw = Stopwatch.StartNew();
                DesktopClient.LockScreen("Loading... Please wait", true);
                string wtNumber = DesktopClient.activeTextBox.FilterText.Trim();
                var service = new WorkTicketBindingService(wtNumber, 74, DeviceSettings.CurrentProfile.HasMakeToStockByItem ? CurrentItem.ItemCode : "", false);
                await service.LoadQueuedPages();
                DesktopClient.UnlockScreen();
                sw.Stop();
                LogWriterClass.WriteLog("MaterialCompletionApplication.WorkTicketLookup", string.Format("Time to load items: {0}ms", sw.ElapsedMilliseconds), "None");

                #endregion

                // The picker title uses the profile's work ticket label, or an empty string when
                // that is null.
                var oBoundLookup = await DesktopClient.ShowBoundWorkTicketLookupAsync(DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel ?? "", service);
                if (oBoundLookup != null)
                {
                    DesktopClient.SetInputText(oBoundLookup.WorkTicket);
                    CurrentField.Value = oBoundLookup.WorkTicket;
                    // Scrap selection is turned off before the picked ticket is validated.
                    DesktopClient.CurrentApplication.IsScrapSelected = false;
                    await WorkTicketProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialCompletionApplication.WorkTicketLookup", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Validates a parent item code and finds its work tickets; when there are several, the
        /// user picks one. The chosen ticket then drives the same field filling, warehouse check
        /// and next-field choice as WorkTicketProceedAsync.
        /// </summary>
        public override async Task ItemProceedAsync()
        {
            DesktopClient.Announce(true);
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                #region Fetch records
                
                var sw = Stopwatch.StartNew();
                LogWriterClass.WriteLog("MaterialCompletionApplication.ItemProceedAsync", "Begin... ", "None");
                // Waits in 500 ms steps while another validation holds bIsValidating, then takes
                // the flag; every exit below, including the catch, clears it again.
                if (bIsValidating)
                {
                    while (bIsValidating)
                    {
                        await Task.Delay(500);
                    }
                }
                bIsValidating = true; //To avoid collision with autocomplete binding action
                DesktopClient.LockScreen("Loading... Please wait", true);
                DesktopClient.Announce(true);
                
                var strInput = DesktopClient.activeTextBox.Text.Trim();
                CurrentField.Value = strInput;
                LogWriterClass.WriteLog("MaterialCompletionApplication.ItemProceedAsync", string.Format("Before GetLines4SOItem {0}  time: {1}ms", strInput, sw.ElapsedMilliseconds), "None");
                // The query sends the URL-safe item code, the company code, the application module
                // and the profile's ticket class filter, and asks for a compressed reply.
                Lookup<WorkTicketInfo> oValidationResult = await DesktopClient.GetJsonAsync<Lookup<WorkTicketInfo>>(string.Format("MakeToStock/ValidateParentItem?itemCode={0}&companyCode={1}&appModule={2}&wtClassFilter={3}",
                    strInput.ToUrlFriendly(), DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(), DeviceSettings.CurrentCompany.ApplicationModule.ToString(), DeviceSettings.CurrentProfile.WTClassFilter), "Loading... Please wait", false, 50, CompressionRequestMode.GZipedString);                
                LogWriterClass.WriteLog("MaterialCompletionApplication.ItemProceedAsync", string.Format("After GetLines4SOItem {0}  time: {1}ms", strInput, sw.ElapsedMilliseconds), "None");
                
                if (oValidationResult == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating item.", false, false, false);
                    DesktopClient.UnlockScreen();
                    DesktopClient.ActivateInputFor(CurrentField);
                    bIsValidating = false;
                    return;                    
                }
                // Checks run in order: no reply, an error text, then no records.
                if (null != oValidationResult.ErrorDescription && !oValidationResult.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oValidationResult.ErrorDescription, false, false, false);
                    DesktopClient.UnlockScreen();
                    DesktopClient.ActivateInputFor(CurrentField);
                    bIsValidating = false;            
                    return;                    
                }
                if (oValidationResult.RecordList.Count == 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Item not found.", false, false, false);
                    DesktopClient.UnlockScreen();
                    bIsValidating = false;
                    return;
                }
                // With several tickets for the item, the picker lists their ticket numbers and the
                // pick is matched back by WorkTicketNo. Cancelling unlocks the screen and leaves
                // the item field active.
                if (oValidationResult.RecordList.Count > 1)
                {
                    var multWT = new List<ParentItemSOLine>();
                    oValidationResult.RecordList.ForEach(i => multWT.Add(i.ParentItem));
                    var selected = await DesktopClient.ShowLookupAsync("Item " + DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + " Lookup", 
                        String.Format("Item exists more than in one {0}.\r\nPlease select {0} for item {1}", DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel, oValidationResult.RecordList[0].ParentItem.ItemCode),
                        multWT.Select(s => new { WorkTicket = s.WorkTicketNo }).ToSortedBindingList());
                    if (selected != null)
                        _workTicketInfo = oValidationResult.RecordList.FirstOrDefault(wt => wt.ParentItem.WorkTicketNo.Equals(selected.WorkTicket));
                    else
                    {
                        DesktopClient.UnlockScreen();
                        DesktopClient.ActivateInputFor(CurrentField);
                        bIsValidating = false;
                        return;
                    }
                }
                else
                {
                    _workTicketInfo = oValidationResult.RecordList[0];
                }                
                sw.Stop();
                DesktopClient.UnlockScreen();
                DesktopClient.PlaySuccess();
                bIsValidating = false;
                // Here the ticket object comes from the record's WorkTicketNo, and CurrentItem is
                // the record's own ParentItem rather than a CloneJson result.
                _workTicket = new WorkTicketLookup(_workTicketInfo.ParentItem.WorkTicketNo, false, DeviceSettings.CurrentCompany.ApplicationModule);

                #endregion
                
                CurrentItem = _workTicketInfo.ParentItem;
                // Marks the item as the ticket's own parent, so an earlier alternate choice does
                // not carry into quantity checks or posting.
                CurrentItem.IsAlternateParentItem = false;
                SetCurrentItem(CurrentItem);
                CurrentField.Value = CurrentItem.ItemCode;
                // Focus moves to WorkTicket to show the chosen ticket; the Bin or cost method step
                // below replaces CurrentField again.
                CurrentField = GetField("WorkTicket");
                CurrentField.Value = DesktopClient.activeTextBox.Text = _workTicket.ToString();
                CurrentField.Visible = true;
                DesktopClient.ActivateInputFor(CurrentField);
                GetField("CompleteTo").Value = _workTicketInfo.ParentItem.CompleteTo;
                GetField("CompleteTo").Visible = true;
                GetField("Item").Value = CurrentItem.ItemCode;
                GetField("ItemDescription").Value = CurrentItem.ItemCodeDesc;
                GetField("UOM").Value = CurrentItem.SalesUnitOfMeasure;
                // Item stays hidden on this path, since ParentItem shows the code.
                GetField("Item").Visible = false;
                GetField("ItemDescription").Visible = true;
                GetField("UOM").Visible = true;
                var oWarehouse = DeviceSettings.UserWarehouses.FirstOrDefault(w => w.ERPCode == CurrentItem.WarehouseCode.Trim());
                if (oWarehouse != null)
                {
                    DeviceSettings.CurrentWarehouse = oWarehouse;
                    DeviceSettings.CurrentWarehouseCode = GetField("Warehouse").Value = oWarehouse.ERPCode;
                    GetField("Warehouse").Text = string.Format("{0} | {1}{2}", oWarehouse.ERPCode, oWarehouse.IsMultiBin ? "(MB) " : "", oWarehouse.Description);
                    GetField("Warehouse").Visible = true;
                }
                else
                {                    
                    await DesktopClient.ShowMessageBoxAsync("Error", string.Format("You are have no access to Warehouse {0}.", CurrentItem.WarehouseCode), false, false, false);
                    AdjustVisibleFields(CurrentField);
                    CurrentField.Value = string.Empty;
                    DesktopClient.ActivateInputFor(CurrentField.Name);
                    return;
                }
                // Same reset as in WorkTicketProceedAsync.
                CurrentLotCode = string.Empty;
                CurrentSerial = string.Empty;
                CurrentBinCode = string.Empty;
                CurrentPallet = null;

                if (DeviceSettings.CurrentWarehouse.IsMultiBin && CurrentItem.MultiBinDisabled == false)
                    CurrentField = GetField("Bin");
                else SetCostMethodUse();
                DesktopClient.ActivateInputFor(CurrentField);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialCompletionApplication.ItemNumberProceed", string.Format("Error raised: {0}", ex.Message), "None");
                // The catch unlocks the screen and frees bIsValidating, since the exception may
                // occur after both were taken.
                DesktopClient.UnlockScreen();
                bIsValidating = false;
                bPopMsg = true;
                strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Loads a paged item list for the typed filter and, on a pick, writes the code to the
        /// input and calls ItemProceed without awaiting it.
        /// </summary>
        public override async Task ItemLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                #region Fetch records
                
                var sw = Stopwatch.StartNew();
                var strFilter = DesktopClient.activeTextBox.FilterText.Trim();

                var _service = new ItemBindingService(strFilter, string.Empty, 74);
                DesktopClient.LockScreen("Loading... Please wait", true);
                await _service.LoadQueuedPages();
                DesktopClient.UnlockScreen();

                sw.Stop();
                LogWriterClass.WriteLog("MaterialIssuesApplication.ItemLookupAsync", string.Format("Time to load items: {0}ms", sw.ElapsedMilliseconds), "None");
                #endregion
                var oBoundLookup = await DesktopClient.ShowBoundItemLookupAsync("Parent Item Lookup", _service);
                if (oBoundLookup != null)
                {
                    DesktopClient.SetInputText(oBoundLookup.ItemCode);
                    ItemProceed();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialCompletionApplication.ItemLookupAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Fetches every bin of the current warehouse and filters it here, keeping each bin whose
        /// ID passes ContainsOrStartsWith against the typed text; a pick runs BinProceedAsync.
        /// </summary>
        public override async Task BinLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                var strFilter = DesktopClient.activeTextBox.FilterText.Trim();
                var oResponse = await DesktopClient.GetJsonAsync<Lookup<BinLookupMicro>>(string.Format("IMRcptBin/BinLookup?warehouseCode={0}&companyCode={1}",
                               DeviceSettings.CurrentWarehouseCode, DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()), "Please wait. Loading bins...", true, 50, CompressionRequestMode.GZipedString);
                var oBinObj = oResponse.RecordList.Select(s => new { Bin = s.BinID }).Where(b => b.Bin.ContainsOrStartsWith(strFilter));
                var oValue = await DesktopClient.ShowLookupAsync("Bin Lookup", null, oBinObj.ToSortedBindingList());
                if (oValue != null)
                {
                    DesktopClient.SetInputText(oValue.Bin);
                    await BinProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialCompletionApplication.BinLookupAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Checks the typed bin against the current warehouse on the server. A valid bin leads to
        /// pallet type when pallets are allowed and the warehouse is multi-bin, otherwise to cost
        /// method.
        /// </summary>
        public override async Task BinProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                DesktopClient.Announce(true);
                // CurrentBinCode takes the text before the server check, so after a rejection it
                // still holds that text until the next entry; later pallet calls and posts send
                // this value.
                CurrentBinCode = CurrentField.Value = DesktopClient.activeTextBox.Text;
                var oResponse = await DesktopClient.GetJsonAsync<ResponseSet>(string.Format("IMRcptBin/ValidateBin?warehouseCode={0}&binID={1}&companyCode={2}",
                    DeviceSettings.CurrentWarehouseCode, CurrentBinCode.ToUrlFriendly(), DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()), "Please wait. Validating Bin...", true, 50, CompressionRequestMode.GZipedString);
                if (oResponse == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "There was a communication error to the server. Please try again.", false, false, false);
                    DesktopClient.ActivateInputFor(CurrentField.Name);
                    return;
                }
                else
                {
                    if (!oResponse.ErrorDescription.IsNullOrEmpty())
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription, false, false, false);
                        DesktopClient.ActivateInputFor(CurrentField.Name);
                        return;
                    }
                    else
                    {
                        // A false BooleanValue with no error text is reported as an invalid bin.
                        if (!oResponse.BooleanValue)
                        {
                            await DesktopClient.ShowMessageBoxAsync("Error", "Bin not valid!", false, false, false);
                            DesktopClient.ActivateInputFor(CurrentField.Name);
                            return;
                        }
                        DesktopClient.PlaySuccess();

                        if (DeviceSettings.CurrentProfile.HasMakeToStockAllowUsePallets && DeviceSettings.CurrentWarehouse.IsMultiBin)
                        {
                            CurrentField = GetField("PalletType");
                            // The company's default pallet type, when set, prefills the field.
                            if (DeviceSettings.CurrentCompany.PalletSetup != null && !DeviceSettings.CurrentCompany.PalletSetup.PalletType.IsNullOrEmpty())
                                CurrentField.Value = DeviceSettings.CurrentCompany.PalletSetup.PalletType;
                            DesktopClient.ActivateInputFor(CurrentField.Name);
                        }
                        else
                        {
                            // SetCostMethodUse also sets CurrentField to CostingMethod itself.
                            CurrentField = GetField("CostingMethod"); SetCostMethodUse();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialCompletionApplication.BinProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Validates a pallet type. An empty entry skips pallets: CurrentPallet becomes null and
        /// cost method is next. A valid type becomes CurrentPallet, and the PalletNo field is
        /// prefilled with the type text so the user types the rest of the ID.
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
                    CurrentField = GetField("CostingMethod"); SetCostMethodUse();
                    return;
                }
                // ValidatePalletTypeAsync returns an empty lookup when its call throws, so a null
                // result here comes only from the call itself returning null.
                var oValidationResult = await ValidatePalletTypeAsync(strInputValue);
                if (oValidationResult == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating pallet type.", false, false, false);
                    // Failures clear the input but keep PalletType active for another try.
                    DesktopClient.SetInputText(string.Empty);
                    return;
                }
                if (!oValidationResult.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oValidationResult.ErrorDescription, false, false, false);
                    DesktopClient.SetInputText(string.Empty);
                    return;
                }
                if (oValidationResult.RecordList != null && oValidationResult.RecordList.Count > 0)
                {
                    DesktopClient.PlaySuccess();
                    // Only the first record is kept; PalletProceedAsync later fills in its
                    // PalletID when the pallet turns out to be new.
                    CurrentPallet = oValidationResult.RecordList[0];
                    CurrentField.Value = CurrentField.Text = strInputValue;
                    CurrentField = GetField("PalletNo");
                    CurrentField.Value = strInputValue;
                }
                else
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Invalid pallet type.", false, false, false);
                    DesktopClient.SetInputText(string.Empty);
                    return;
                }
                DesktopClient.ActivateInputFor(CurrentField.Name);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialCompletionApplication.PalletTypeProceed", string.Format("Error raised: {0}", ex.Message), "None");
            }
        }

        /// <summary>
        /// Lists pallet types from the cache, loading it first when it is empty, filtered by
        /// ContainsOrStartsWith on the typed text; a pick goes through PalletTypeProceedAsync.
        /// </summary>
        public override async Task PalletTypeLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                var strFilter = DesktopClient.GetInputText().Trim();

                // A failed load leaves the cache empty, so the next lookup tries the server again.
                if (_PalletTypeRepository == null || _PalletTypeRepository.RecordList.Count == 0)
                    await GetPalletTypeLookupAsync();
                var oPalletObj = _PalletTypeRepository.RecordList.Select(s => new { PalletType = s.PalletType, PalletTypeDesc = string.Format("{0}", s.PalletTypeDesc) })                    
                    .Where(i => i.PalletType.ContainsOrStartsWith(strFilter));

                var oValue = await DesktopClient.ShowLookupAsync("PalletTypeLookup", "Choose Pallet ID Type", oPalletObj.ToSortedBindingList());

                if (oValue != null)
                {
                    DesktopClient.SetInputText(oValue.PalletType);
                    await PalletTypeProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialCompletionApplication.PalletTypeLookup", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync("Error", string.Format("Error raised: {0}", strMsg), false, false, false);
        }

        /// <summary>
        /// Validates or creates the pallet number. Empty input drops the pallet and goes to cost
        /// method. Otherwise the ID must be more than the type and must start with the chosen type,
        /// and is then looked up in the current bin. An unknown ID becomes a new pallet on
        /// CurrentPallet.
        /// </summary>
        public override async Task PalletProceedAsync()
        {
            try
            {
                DesktopClient.Announce(true);
                var strInputValue = DesktopClient.GetInputText().Trim();
                if (strInputValue.IsNullOrEmpty())
                {
                    CurrentField.Value = strInputValue;
                    // Dropping the pallet also clears the type and hides PalletNo, so the post
                    // sends empty pallet values.
                    GetField("PalletType").Value = string.Empty;
                    CurrentPallet = null;
                    CurrentField.Visible = false;
                    CurrentField = GetField("CostingMethod"); SetCostMethodUse();
                    return;
                }
                // AddType2PalletID gets the raw input and CurrentPallet, and its result is what is
                // checked below; CurrentPallet must already be set by PalletTypeProceedAsync,
                // since the next comparison reads its PalletType.
                strInputValue = ExtensionMethod.AddType2PalletID(DesktopClient.GetInputText(), CurrentPallet);
                // Example: with type AB, a result of just AB is refused and the input is reset to
                // AB.
                if (strInputValue == CurrentPallet.PalletType)
                {
                    await DesktopClient.ShowMessageBoxAsync("Invalid Pallet ID", "The pallet id must consist of more than just the pallet type.", false, false, false);
                    DesktopClient.SetInputText(CurrentPallet.PalletType);
                    return;
                }
                bool bPalletTypeChanged = false;
                _IsNextPallet = false;
                // The ID must start with the PalletType field's value; for example, with type AB,
                // AB123 passes and CD123 is refused.
                if (!strInputValue.StartsWith(ExtensionMethod.NullToEmptyString(GetField("PalletType").Value)))
                {
                    await DesktopClient.ShowMessageBoxAsync("", "This pallet is does not match the current pallet type. Please change the pallet type and try again.", false, false, false);
                    DesktopClient.SetInputText(CurrentPallet.PalletType);
                    return;
                }
                var oValidationResult = await ValidatePalletAsync(strInputValue);
                if (oValidationResult == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating pallet.", false, false, false);
                    DesktopClient.SetInputText(CurrentPallet.PalletType);
                    return;
                }
                if (oValidationResult.ErrorDescription != null && !string.IsNullOrEmpty(oValidationResult.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oValidationResult.ErrorDescription, false, false, false);
                    DesktopClient.SetInputText(CurrentPallet.PalletType);
                    return;
                }
                if (oValidationResult.RecordList != null && oValidationResult.RecordList.Count > 0)
                {
                    // A known pallet replaces CurrentPallet with the server record. If the
                    // record's type does not start the ID or is empty, the user must confirm; on
                    // Yes, the PalletType field text shows the record's type.
                    CurrentPallet = oValidationResult.RecordList[0];
                    CurrentField.Value = CurrentPallet.PalletID;
                    if (!strInputValue.StartsWith(ExtensionMethod.NullToEmptyString(CurrentPallet.PalletType)) || CurrentPallet.PalletType.IsNullOrEmpty())
                    {
                        var resValue = await DesktopClient.ShowMessageBoxAsync("", string.Format("This Pallet Type '{0}' is different from the one chosen! Continue?", ExtensionMethod.NullToEmptyString(CurrentPallet.PalletType)), true, false, false);
                        if (resValue == DialogResult.No)
                        {
                            DesktopClient.SetInputText(CurrentPallet.PalletType);
                            return;
                        }
                        bPalletTypeChanged = true;
                    }
                    DesktopClient.PlaySuccess();
                    if (bPalletTypeChanged)
                        GetField("PalletType").Text = CurrentPallet.PalletType;
                }
                else
                {
                    // An unknown ID makes a new pallet: the validated type object gets this ID,
                    // the current warehouse and an empty description.
                    CurrentField.Value = CurrentPallet.PalletID = strInputValue;
                    CurrentPallet.WarehouseCode = DeviceSettings.CurrentWarehouseCode;
                    CurrentPallet.PalletDesc = String.Empty;
                }
                // Each successful path ends at the cost method step.
                CurrentField = GetField("CostingMethod"); SetCostMethodUse();
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialCompletionApplication.PalletProceed", string.Format("Error raised: {0}", ex.Message), "None");
            }
        }

        /// <summary>
        /// Lists pallets in the current bin and warehouse whose ID starts with the typed text, or
        /// with the current pallet type when nothing is typed; a pick runs PalletProceedAsync.
        /// </summary>
        public override async Task PalletLookupAsync()
        {
            try
            {
                var strFilter = DesktopClient.activeTextBox.Text.Trim();
                if (strFilter.Equals(String.Empty) && CurrentPallet != null)
                {
                    strFilter = CurrentPallet.PalletType.NullToEmptyString();
                }
                var oResponse = await GetPalletLookupAsync();
                if (oResponse == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while loading pallets.", false, false, false);
                    return;
                }
                if (oResponse.ErrorDescription != null && !string.IsNullOrEmpty(oResponse.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription, false, false, false);
                    return;
                }
                var oPalletObj = oResponse.RecordList.Select(s => new { PalletID = s.PalletID })
                    .Where(i => i.PalletID.StartsWith(strFilter));

                var oValue = await DesktopClient.ShowLookupAsync("Pallet Lookup", null, oPalletObj.ToSortedBindingList());

                if (oValue != null)
                {
                    DesktopClient.SetInputText(oValue.PalletID);
                    await PalletProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialCompletionApplication.PalletLookup", string.Format("Error raised: {0}", ex.Message), "None");
            }
        }

        /// <summary>
        /// Shows the entries of CostMethods; a pick is written to the input and CostMethodProceed
        /// runs without being awaited.
        /// </summary>
        public override async Task CostMethodLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                var oCMObj = CostMethods.Select(cm => new { CostMethod = cm });
                var oValue = await DesktopClient.ShowLookupAsync("CostMethod Lookup", null, oCMObj.ToSortedBindingList());

                if (oValue != null)
                {
                    DesktopClient.SetInputText(oValue.CostMethod);
                    CostMethodProceed();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialCompletionApplication.CostMethodLookupAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        public override async Task CostMethodProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                DesktopClient.Announce(true);
                // Input is trimmed and upper-cased before the membership test, so typing lower of
                // budget/actual matches the LOWER OF BUDGET/ACTUAL entry added in Init.
                CurrentField.Value = DesktopClient.activeTextBox.Text.Trim().ToUpper();
                if (!CostMethods.Contains(CurrentField.Value))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Invalid Costing method!", false, false, false);
                    CurrentField.Value = string.Empty;
                    DesktopClient.ActivateInputFor(CurrentField.Name);
                    return;
                }
                DesktopClient.PlaySuccess();
                // The accepted method is stored on CurrentItem, which each post and print record
                // reads.
                CurrentItem.CostingMethod = CurrentField.Value;
                SetInputAfterCostMethod();
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialCompletionApplication.CostMethodProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Accepts any non-empty lot text without a server check, stores it in CurrentLotCode,
        /// refreshes the quantities and moves to Quantity.
        /// </summary>
        public override async Task LotProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                DesktopClient.Announce(true);
                if (DesktopClient.activeTextBox.Text.Trim().IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Invalid Lot number!", false, false, false);
                    DesktopClient.ActivateInputFor(CurrentField.Name);
                    return;
                }
                CurrentField.Value = DesktopClient.activeTextBox.Text.Trim();
                CurrentLotCode = CurrentField.Value;
                DesktopClient.PlaySuccess();
                DisplayQuantities();
                CurrentField = GetField("Quantity");
                DesktopClient.ActivateInputFor(CurrentField.Name);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialCompletionApplication.LotProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Posts one quantity for the current item. After QtyProceed's checks it parses the value,
        /// handles over-completion, sends the record, updates the completed quantity and print
        /// data, then picks the next field and may print.
        /// </summary>
        public override async Task QuantityProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                // QtyProceed from the base runs first; a false result stops here with nothing
                // posted.
                if (!await QtyProceed(CurrentItem, false, false, false, DesktopClient.activeTextBox.Text.Trim()))
                    return;

                decimal decInputQuantity = 1;
                // For an alternate parent item, when the profile allows those, the
                // remaining-quantity check is skipped and the server's completed total is not
                // copied back below.
                var bSkipQtyCheck = CurrentItem.IsAlternateParentItem && DeviceSettings.CurrentProfile.HasMakeToStockAllowAlternateParentItem;
                
                CurrentField.Value = DesktopClient.activeTextBox.Text.Trim();
                // FormatText uses the company's number of decimal places for quantities.
                CurrentField.FormatText(DeviceSettings.CurrentCompany.NumberOfDecimalPlacesInQty);
                if (!decimal.TryParse(CurrentField.Value, out decInputQuantity))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Not a valid quantity.", false, false, false);
                    DesktopClient.ActivateInputFor(CurrentField);
                    return;
                }
                // Over-completion is handled only when the profile allows it. For example,
                // entering 12 with 10 remaining asks for the password if one is set, or shows a
                // Yes/No warning otherwise. When the profile does not allow it, this block is
                // skipped and the post carries AllowOverCompletion false.
                if (!bSkipQtyCheck && decInputQuantity > CurrentItem.QuantityRemaining && DeviceSettings.CurrentProfile.AllowMaterialCompletionOverCompletion)
                {
                    var fld = CurrentField;
                    if (!DeviceSettings.CurrentProfile.OverCompletionPassword.IsNullOrEmpty())
                    {
                        // CurrentField is cleared while the password box is open, and fld keeps
                        // the field to return to; an empty answer cancels the same way as a wrong
                        // one.
                        CurrentField = null;
                        string strQty = await DesktopClient.ShowInputBoxAsync("Over completion password", "Please enter password to apply over completion", "");
                        if (!String.IsNullOrEmpty(strQty))
                        {
                            if (strQty != DeviceSettings.CurrentProfile.OverCompletionPassword)
                            {
                                await DesktopClient.ShowMessageBoxAsync("Error", "Wrong password", false, false, false);
                                DesktopClient.ActivateInputFor(fld); CurrentField.Value = string.Empty;
                                return;
                            }
                        }
                        else
                        {
                            DesktopClient.ActivateInputFor(fld); CurrentField.Value = string.Empty;
                            return;
                        }
                    }
                    else if (await DesktopClient.ShowMessageBoxAsync("Warning - Over Completion", "Do you wish to over complete this work ticket?", true, true, false) != DialogResult.Yes)
                    {
                        DesktopClient.ActivateInputFor(fld); CurrentField.Value = string.Empty;
                        return;
                    }
                }

                ResponseSet oResponse = new ResponseSet();
                // The post is made only when the client version is at least 16.0602 or the app is
                // not in live mode; otherwise oResponse is the new ResponseSet made above, and the
                // checks below read its default values.
                if (DesktopClient.ConnectItVersion() >= 16.0602 || !DesktopClient.AppHeaderModel.IsLiveMode)
                {
                    // Record for one completion. Qty goes through GetPopulateQty and Lotsn carries
                    // CurrentLotCode. ItemCode is the ticket's parent item code, while
                    // AlternateItemCode and AlternateWarehouseCode are filled only for an
                    // alternate parent item. Pallet fields are empty when no pallet is chosen.
                    var oPMStruct = new PopulateMakeToStockItem()
                    {
                        MasUserID = DeviceSettings.CurrentUser.UserCode,
                        DeviceID = DeviceSettings.DeviceId,
                        WarehouseCode = DeviceSettings.CurrentWarehouseCode,
                        ItemCode = _workTicketInfo.ParentItem.ItemCode,
                        Valuation = CurrentItem.Valuation,
                        UOM = CurrentItem.SalesUnitOfMeasure,
                        Qty = GetPopulateQty(decInputQuantity),
                        BinLocation = CurrentBinCode,
                        Lotsn = CurrentLotCode,
                        CompanyCode = DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(),
                        AccumulateQty = false,
                        SONumber = _workTicket.SalesOrderNo,
                        WTNumber = _workTicket.WTNumber,
                        WTStep = _workTicket.WTStep,
                        LineKey = CurrentItem.LineKey,
                        IsCompleted = CurrentItem.IsCompleted,
                        CostingMethod = CurrentItem.CostingMethod,
                        EnableAutoSend = DeviceSettings.CurrentProfile.HasMakeToStockAutoSend,
                        QtyRequired = CurrentItem.QuantityRequired,
                        EmployeeNumber = CurrentEmployee == null ? string.Empty : CurrentEmployee.ToString(),
                        PalletID = CurrentPallet == null ? string.Empty : CurrentPallet.PalletID,
                        PalletType = CurrentPallet == null ? string.Empty : CurrentPallet.PalletType.NullToEmptyString(),
                        CompleteTo = _workTicketInfo.ParentItem.CompleteToCode,
                        AllowOverCompletion = DeviceSettings.CurrentProfile.AllowMaterialCompletionOverCompletion,
                        IsAlternateItem = CurrentItem.IsAlternateParentItem,
                        AlternateItemCode = CurrentItem.IsAlternateParentItem ? CurrentItem.ItemCode : string.Empty,
                        AlternateWarehouseCode = CurrentItem.IsAlternateParentItem ? CurrentItem.WarehouseCode : string.Empty
                    };

                    oResponse = await DesktopClient.PostJsonResponseSetAsync(string.Format("Populate/PostPopulateMakeToStockTransaction?companyCode={0}&appModule={1}",
                        DeviceSettings.CurrentCompanyCode, DeviceSettings.CurrentCompany.ApplicationModule), oPMStruct, "Writing collected data..", true, 45);
                }
                // A null reply is a communication error; an error text or a false BooleanValue
                // also stops without updating quantities.
                if (oResponse == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Communication error has occured while collecting data.", false, false, false);
                    DesktopClient.UnlockScreen(); CurrentField.Value = string.Empty;
                    return;
                }
                else
                {
                    if (!oResponse.ErrorDescription.IsNullOrEmpty())
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription, false, false, false);
                        CurrentField.Value = string.Empty;
                        return;
                    }
                    if (!oResponse.BooleanValue)
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while collecting data.", false, false, false);
                        CurrentField.Value = string.Empty;
                        return;
                    }
                    // DecimalValue is taken as the new completed total; for example, with 10
                    // required, a returned 10 makes the check below treat the ticket as done.
                    if (!bSkipQtyCheck)
                        CurrentItem.QuantityCompleted = oResponse.DecimalValue;
                    DisplayQuantities();
                    DesktopClient.PlaySuccess();
                    // Print data gets the lot code when the valuation contains 5, and an empty
                    // lot/serial otherwise.
                    AddPrintDataToCache(CurrentItem.Valuation.Contains("5") ? CurrentLotCode : string.Empty);
                    // Completed at or over required returns to the first item or ticket field;
                    // otherwise a valuation of exactly 5 goes back to Lot for the next lot, and
                    // any other case stays on Quantity. The chosen field is then cleared and
                    // activated.
                    if (CurrentItem.QuantityCompleted >= CurrentItem.QuantityRequired)
                    {
                        if (DeviceSettings.CurrentProfile.HasMakeToStockByItem)
                            CurrentField = GetField("ParentItem");
                        else CurrentField = GetField("WorkTicket");
                        AdjustVisibleFields(CurrentField);
                    }
                    else if (CurrentItem.Valuation.Equals("5"))
                    {
                        CurrentField = GetField("Lot");
                        AdjustVisibleFields(CurrentField);
                    }
                    CurrentField.Value = string.Empty;
                    DesktopClient.ActivateInputFor(CurrentField);

                    // Auto and Prompt both print right after a successful post; the single |
                    // evaluates both comparisons, with the same result as ||.
                    if (DeviceSettings.PrinterConfig.PrintMethod == PrintConfig.LabelPrintMethod.Auto | DeviceSettings.PrinterConfig.PrintMethod == PrintConfig.LabelPrintMethod.Prompt)
                        await DoPrintAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialCompletionApplication.QuantityProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        ///  Check for the serial number
        /// </summary>
        public override async Task SerialProceedAsync()
        {
            // Each serial is one unit: the server first checks the serial for this item and
            // warehouse, then a record with quantity 1 is posted with the serial in Lotsn.
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                DesktopClient.Announce(true);
                if (DesktopClient.activeTextBox.Text.Trim().IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Invalid Serial number!", false, false, false);
                    DesktopClient.ActivateInputFor(CurrentField.Name);
                    return;
                }
                // CurrentSerial is set before validation and keeps the typed text if a check
                // fails.
                CurrentSerial = CurrentField.Value = DesktopClient.activeTextBox.Text.Trim();
                
                var oResponse = await DesktopClient.GetJsonAsync<ResponseSet>(string.Format("MakeToStock/ValidateSerialNumber?itemCode={0}&serialNo={1}&warehouseCode={2}&companyCode={3}",
                            _workTicketInfo.ParentItem.ItemCode.ToUrlFriendly(), CurrentSerial.ToUrlFriendly(), DeviceSettings.CurrentWarehouseCode, DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()),
                            "Please wait while validating serial number..", true, 50, CompressionRequestMode.GZipedString);
                if (oResponse == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "There was a communication error to the server. Please try again.", false, false, false);
                    CurrentField.Value = string.Empty;
                    DesktopClient.ActivateInputFor(CurrentField.Name);
                    return;
                }
                else
                {
                    if (!oResponse.ErrorDescription.IsNullOrEmpty())
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription, false, false, false);
                        CurrentField.Value = string.Empty;
                        DesktopClient.ActivateInputFor(CurrentField.Name);
                        return;
                    }
                    else
                    {
                        // A false BooleanValue with no error text is reported as a serial that
                        // already exists.
                        if (!oResponse.BooleanValue)
                        {
                            await DesktopClient.ShowMessageBoxAsync("Error", "Serial already exists!", false, false, false);
                            CurrentField.Value = string.Empty;
                            DesktopClient.ActivateInputFor(CurrentField.Name);
                            return;
                        }
                        var oResponse1 = new ResponseSet();
                        // Same version and mode rule as in QuantityProceedAsync.
                        if (DesktopClient.ConnectItVersion() >= 16.0602 || !DesktopClient.AppHeaderModel.IsLiveMode)
                        {
                            // Differs from the quantity post only in Qty being 1 and Lotsn holding
                            // CurrentSerial.
                            var oPMStruct = new PopulateMakeToStockItem()
                            {
                                MasUserID = DeviceSettings.CurrentUser.UserCode,
                                DeviceID = DeviceSettings.DeviceId,
                                WarehouseCode = DeviceSettings.CurrentWarehouseCode,
                                ItemCode = _workTicketInfo.ParentItem.ItemCode,
                                Valuation = CurrentItem.Valuation,
                                UOM = CurrentItem.SalesUnitOfMeasure,
                                Qty = 1,
                                BinLocation = CurrentBinCode,
                                Lotsn = CurrentSerial,
                                CompanyCode = DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(),
                                AccumulateQty = false,
                                SONumber = _workTicket.SalesOrderNo,
                                WTNumber = _workTicket.WTNumber,
                                WTStep = _workTicket.WTStep,
                                LineKey = CurrentItem.LineKey,
                                IsCompleted = CurrentItem.IsCompleted,
                                CostingMethod = CurrentItem.CostingMethod,
                                EnableAutoSend = DeviceSettings.CurrentProfile.HasMakeToStockAutoSend,
                                QtyRequired = CurrentItem.QuantityRequired,
                                EmployeeNumber = CurrentEmployee == null ? string.Empty : CurrentEmployee.ToString(),
                                PalletID = CurrentPallet == null ? string.Empty : CurrentPallet.PalletID,
                                PalletType = CurrentPallet == null ? string.Empty : CurrentPallet.PalletType.NullToEmptyString(),
                                CompleteTo = _workTicketInfo.ParentItem.CompleteToCode,
                                AllowOverCompletion = DeviceSettings.CurrentProfile.AllowMaterialCompletionOverCompletion,
                                IsAlternateItem = CurrentItem.IsAlternateParentItem,
                                AlternateItemCode = CurrentItem.IsAlternateParentItem ? CurrentItem.ItemCode : string.Empty,
                                AlternateWarehouseCode = CurrentItem.IsAlternateParentItem ? CurrentItem.WarehouseCode : string.Empty
                            };

                            oResponse1 = await DesktopClient.PostJsonResponseSetAsync(string.Format("Populate/PostPopulateMakeToStockTransaction?companyCode={0}&appModule={1}",
                                DeviceSettings.CurrentCompanyCode, DeviceSettings.CurrentCompany.ApplicationModule), oPMStruct, "Writing collected data..", true, 45);
                        }
                        // The reply checks match the quantity post: null, then error text, then a
                        // false BooleanValue.
                        if (oResponse1 == null)
                        {
                            await DesktopClient.ShowMessageBoxAsync("Error", "Communication error has occured while collecting data.", false, false, false);
                            DesktopClient.UnlockScreen(); CurrentField.Value = string.Empty;
                            return;
                        }
                        else
                        {
                            if (!oResponse1.ErrorDescription.IsNullOrEmpty())
                            {
                                await DesktopClient.ShowMessageBoxAsync("Error", oResponse1.ErrorDescription, false, false, false);
                                CurrentField.Value = string.Empty;
                                return;
                            }
                            if (!oResponse1.BooleanValue)
                            {
                                await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while collecting data.", false, false, false);
                                CurrentField.Value = string.Empty;
                                return;
                            }
                            // An alternate parent item keeps its own zeroed completed count
                            // instead of the server total.
                            if (!CurrentItem.IsAlternateParentItem)
                                CurrentItem.QuantityCompleted = oResponse1.DecimalValue;
                            DisplayQuantities();
                            DesktopClient.PlaySuccess();
                            AddPrintDataToCache(CurrentSerial);
                            // With auto-send on, each serial returns to the first item or ticket
                            // field, as does reaching the required quantity; otherwise Serial
                            // stays current for the next unit.
                            if (CurrentItem.QuantityCompleted >= CurrentItem.QuantityRequired || DeviceSettings.CurrentProfile.HasMakeToStockAutoSend)
                            {
                                if (DeviceSettings.CurrentProfile.HasMakeToStockByItem)
                                    CurrentField = GetField("ParentItem");
                                else CurrentField = GetField("WorkTicket");
                                AdjustVisibleFields(CurrentField);
                            }
                            // Clearing applies to whichever field is now current, Serial or the
                            // first field.
                            CurrentField.Value = string.Empty;
                            DesktopClient.ActivateInputFor(CurrentField);
                            // When lots or serials are generated automatically,
                            // SetInputAfterCostMethod refills the next entry unless the WorkTicket
                            // field is current.
                            if (DeviceSettings.CurrentProfile.MakeToStockAutoLotSerial != EvtetroApplication.MakeToStockAutoLotSerial.None
                              && CurrentField != GetField("WorkTicket"))
                                SetInputAfterCostMethod();

                            if (DeviceSettings.PrinterConfig.PrintMethod == PrintConfig.LabelPrintMethod.Auto | DeviceSettings.PrinterConfig.PrintMethod == PrintConfig.LabelPrintMethod.Prompt)
                                await DoPrintAsync();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialCompletionApplication.SerialProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Shows the required, completed and remaining quantities of CurrentItem with the device
        /// digit pattern. It is async void, so callers do not wait for the error box.
        /// </summary>
        public async override void DisplayQuantities()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                GetField("QtyRequired").Value = CurrentItem.QuantityRequired.ToString(DeviceSettings.DigitPattern);
                GetField("QtyCompleted").Value = CurrentItem.QuantityCompleted.ToString(DeviceSettings.DigitPattern);
                GetField("QtyRemaining").Value = CurrentItem.QuantityRemaining.ToString(DeviceSettings.DigitPattern);
                GetField("QtyRequired").Visible = true;
                GetField("QtyCompleted").Visible = true;
                GetField("QtyRemaining").Visible = true;
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialCompletionApplication.DisplayQuantities", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Update data to server
        /// </summary>
        public override async Task PostAsync()
        {
            // Asks before sending. No leaves the current field active with empty input; Yes
            // requests PostUrl and then returns to the first item or ticket field.
            var value = await DesktopClient.ShowMessageBoxAsync("Confirmation", "Do you want to submit the data you have collected to the server?", true, false, false);
            if (value == DialogResult.No)
            {
                DesktopClient.ActivateInputFor(CurrentField.Name);
                CurrentField.Value = string.Empty;
                DesktopClient.SetInputText(string.Empty);
            }
            else
            {
                // The send is a GET of the PostUrl built in Init; a null reply shows no message.
                var oResponse = await DesktopClient.GetJsonAsync<ResponseSet>(PostUrl, "", true, 50, CompressionRequestMode.GZipedString);                
                if (oResponse != null)
                {
                    if (!oResponse.BooleanValue)
                    {
                        await DesktopClient.ShowMessageBoxAsync("Server Error", string.Format("The server returned this message while trying to submit your collected data:\n{0}", oResponse.ErrorDescription), false, false, false);
                        DesktopClient.ActivateInputFor(CurrentField.Name);
                    }
                    else
                    {
                        // An Int32Value above zero leads to CheckTranStatus for the import; zero
                        // is reported as nothing collected yet.
                        if (oResponse.Int32Value > 0)
                            await CheckTranStatus(ExtensionMethod.TransactionCode.MakeToStock, "Collected data was sent to be imported. Press OK to continue or Results to see order status.");
                        else
                            await DesktopClient.ShowMessageBoxAsync("No Data", "You must specify " + DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + " before submitting to the server.", false, false, false);
                    }
                }
                // Reached after Yes whatever the reply, so the screen returns to the first item or
                // ticket field even after a server error.
                if (DeviceSettings.CurrentProfile.HasMakeToStockByItem)
                    CurrentField = GetField("ParentItem");
                else CurrentField = GetField("WorkTicket");
                AdjustVisibleFields(CurrentField);
                DesktopClient.ActivateInputFor(CurrentField);
                CurrentField.Value = string.Empty;
                DesktopClient.SetInputText(string.Empty);
            }
        }

        /// <summary>
        /// Starts the review screen, passing the current employee only when the profile prompts for
        /// employees; the input is cleared first.
        /// </summary>
        public override async Task OpenReviewAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                CurrentField.Value = "";
                DesktopClient.activeTextBox.Text = "";
                var newApplication = DesktopClient.RegisterReviewApp("MaterialCompletionReview");
                if (DeviceSettings.CurrentProfile.HasMakeToStockPromptEmployee)
                    newApplication.CurrentEmployee = CurrentEmployee;
                else newApplication.CurrentEmployee = null;
                DesktopClient.RunApplication(newApplication);

            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialCompletionApplication.OpenReviewAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Prints ITPrintData. In Manual mode with no data it offers to switch printing off; in
        /// other modes, no data ends here. Printing runs at once only when PrintFactory accepts the
        /// data, auto-approves and the mode is Auto; otherwise the prepare screen opens, and
        /// DesktopClient_OnPrintApplicationClosing clears the data when that screen closes.
        /// </summary>
        public override async Task DoPrintAsync()
        {
            if (this.ITPrintData == null && DeviceSettings.PrinterConfig.PrintMethod == PrintConfig.LabelPrintMethod.Manual)
            {
                var value = await DesktopClient.ShowMessageBoxAsync("Print", "Would you like to turn off manual printing?", true, false, false);
                if (value == DialogResult.Yes)
                    DeviceSettings.PrinterConfig.PrintMethod = PrintConfig.LabelPrintMethod.NotDefined;
            }
            else
            {
                if (this.ITPrintData == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Print", "There is no data to print.", false, false, false);
                    return;
                }
            }
            bool bCanPrint = false;
            if (this.PrintFactory != null)
                bCanPrint = await this.PrintFactory.SetPrintData((int)PrintTransType.INV, this.ITPrintData);
            if (bCanPrint && this.PrintFactory.AutoApproved && DeviceSettings.PrinterConfig.PrintMethod == PrintConfig.LabelPrintMethod.Auto)
            {
                this.PrintFactory.PrintExecute();
                DesktopClient.ActivateInputFor(this.CurrentField);
            }
            else
            {
                // The handler unsubscribes itself, so each prepare screen triggers it once.
                DesktopClient.OnPrintApplicationClosing += DesktopClient_OnPrintApplicationClosing;
                DesktopClient.ShowPrintPrepare();
            }
        }

        /// <summary>
        /// Manages the picture on the ParentItem field. With an image already taken, Yes shows it
        /// full screen, Retry forgets the name so a new one is made, Cancel stops, and any other
        /// answer reuses the existing file name.
        /// </summary>
        public override async Task TakePictureAsync()
        {
            var fld = GetField("ParentItem");
            var filename = fld.ScanImageFilename;
            if (!string.IsNullOrEmpty(filename) && fld.ScanImage != null)
            {
                DialogResult value = await DesktopClient.ShowMessageBoxOptionsAsync("Image", "View", "Retake", "Take New", "Cancel");
                if (value == DialogResult.Yes)
                {
                    FullScreenImagePage view = new FullScreenImagePage();
                    view.BindingContext = new TransformImageViewModel {
                        ImageSource = fld.ScanImage.Source,
                        Navigation = this.Navigation
                    };
                    // Viewing returns after the page is pushed, without reactivating input.
                    await Navigation.PushAsync (view);
                    return;
                }

                if (value == DialogResult.Retry)
                {
                    filename = "";
                }
                else if (value == DialogResult.Cancel)
                {
                    return;
                }
            }
            if (string.IsNullOrEmpty(filename))
            {
                // New names are MC_ plus a timestamp in the format yyyyMMddhhmmss and a .jpg
                // extension.
                filename = string.Format("MC_{0}.jpg", DateTime.Now.ToString("yyyyMMddhhmmss"));
            }
            // The result of TakePicture is only written to the console.
            System.Console.WriteLine(await DesktopClient.TakePicture(filename, fld));
            if (CurrentField != null)
            {
                DesktopClient.ActivateInputFor(CurrentField);
            }
        }
        #endregion

        #region Helper functions

        /// <summary>
        /// To create input fields
        /// </summary>
        protected virtual void CreateInputFields()
        {
            // The description field is built apart from Fields so RearrangeItemDescrField can
            // place it after whichever item field is kept.
            _itemDescrField = new Field
            {
                Name = "ItemDescription",
                Visible = false,
                ReadOnly = true,
                Actions = new List<FieldAction>()
            };
            // Fields are listed in entry order: employee, parent item, work ticket, details, bin,
            // pallet, cost method, lot, quantities, quantity and serial. Each editable field's
            // Enter action calls the matching proceed method. Several actions take a profile flag
            // as their first argument. Item is editable, with the alternate parent item actions,
            // only when the profile allows alternate parent items; otherwise it is read-only.
            Fields = new List<Field>
            {
                new Field {
                    // EmployeeNum is the one field visible from the start; it is removed below
                    // when the profile does not prompt for employees.
                    Name = "EmployeeNum",
                    ReadOnly = false,
                    Visible = true,
                    Label = "Employee",
                    Actions = new List<FieldAction>
                    {
                        new FieldAction("Enter", Resources.Tool_Enter, EmployeeNoProceed),
                        DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupEmployeeNumber, EmployeeNoLookup),
                        new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)
                    },
                    ContextActions = new List<FieldAction>
                    {
                         new FieldAction("Review", Resources.Review_btn, OpenReview)
                    }
                },
                new Field(ShowImage) {
                    Name = "ParentItem",
                    Visible = false,
                    Label = "Item",
                    ReadOnly = false,
                    Actions = new List<FieldAction>{
                        new FieldAction("Enter", Resources.Tool_Enter, ItemProceed),
                        DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupItemNumber, ItemLookup),
                        DesktopClient.CreateCameraAction(DeviceSettings.CurrentUser.MFProfile.HasMakeToStockAllowTakePicture, TakePicture),
                        DesktopClient.CreateSubmitAction(Post, DeviceSettings.CurrentProfile.HasMakeToStockEnableSendButton, "Send"),
                        DesktopClient.CreatePrintAction(
                            DeviceSettings.CurrentUser.MFProfile.HasMakeToStockAllowPrint && DeviceSettings.PrinterConfig.AllowINVPrint, PrintQuantity),
                        new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard),
                    },
                    ContextActions = new List<FieldAction>
                    {
                         new FieldAction("Review", Resources.Review_btn, OpenReview)
                    }
                },
                new Field {
                    Name = "WorkTicket",
                    Visible = false,
                    Label = DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel,
                    ReadOnly = false,
                    Actions = new List<FieldAction>
                    {
                        new FieldAction("Enter", Resources.Tool_Enter, WorkTicketProceed),
                        DesktopClient.CreateLookupAction(true, WorkTicketLookup),
                        DesktopClient.CreateSubmitAction(Post, DeviceSettings.CurrentProfile.HasMakeToStockEnableSendButton, "Send"),
                        DesktopClient.CreatePrintAction(
                            DeviceSettings.CurrentUser.MFProfile.HasMakeToStockAllowPrint && DeviceSettings.PrinterConfig.AllowINVPrint, PrintQuantity),
                        new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard),
                    },
                    ContextActions = new List<FieldAction>
                    {
                         new FieldAction("Review", Resources.Review_btn, OpenReview)
                    }
                },
                new Field { Name = "CompleteTo", Label = "Complete To", Visible = false, ReadOnly = true, Actions = new List<FieldAction>() },
                new Field
                {
                    Name = "ScrapStep",
                    Visible = false,
                    Label = "To " + DeviceSettings.CurrentUser.MFProfile.StepFieldLabel,
                    ReadOnly = false,
                    Actions = new List<FieldAction>
                    {
                        new FieldAction("Enter", Resources.Tool_Enter, ScrapStepProceed),
                        DesktopClient.CreateLookupAction(true, ScrapStepLookup),
                        new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard),
                        DesktopClient.CreateScrapAction(DeviceSettings.CurrentProfile.HasMakeToStockAllowScrap, ScrapChecked)
                    }
                },
                 (DeviceSettings.CurrentProfile.HasMakeToStockAllowAlternateParentItem ?
                 new Field {
                    Name = "Item",
                    Label = "Item",
                    Visible = false,
                    ReadOnly = false,
                    Actions = new List<FieldAction>
                    {
                        new FieldAction("Enter", Resources.Tool_Enter, AlternateParentItemProceed),
                        DesktopClient.CreateLookupAction(true, AlternateParentItemLookup),
                        new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)
                    }
                 }
               :
                 new Field {
                     Name = "Item",
                     Label = "Item",
                     Visible = false,
                     ReadOnly = true,
                     Actions = new List<FieldAction>() }
                 )
                 ,
                new Field
                {
                    Name = "UOM",
                    Label = "UOM",
                    Visible = false,
                    ReadOnly = true,
                    ReadString = "unit of measure",
                    Actions = new List<FieldAction>
                    {
                        new FieldAction("Enter", Resources.Tool_Enter, UOMProceed),
                        DesktopClient.CreateLookupAction(true, UOMLookup)
                    }
                },
                new Field {
                    Name = "Warehouse",
                    ReadOnly = true,
                    Visible = false,
                    Label = "Warehouse",
                    MaxLength = 3,
                    Actions = new List<FieldAction> {
                    }
                },
                 new Field
                {
                    Name = "Bin",
                    Visible = false,
                    ReadOnly = false,
                    Label = "Bin",
                    Actions = new List<FieldAction>
                    {
                        new FieldAction("Enter", Resources.Tool_Enter, BinProceed),
                        DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupBinNumber, BinLookup),
                        new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)
                    }
                },
                new Field
                {
                    Name = "PalletType",
                    ReadOnly = false,
                    Visible = false,
                    Label = "Plt Type",
                    MaxLength = 4,
                    AllowsEmpty = true,
                    Actions = new List<FieldAction>
                    {
                        new FieldAction("Enter", Resources.Tool_Enter, PalletTypeProceed),
                        DesktopClient.CreateLookupAction(true, PalletTypeLookup),
                        new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)
                    }
                },
                new Field
                {
                    Name = "PalletNo",
                    ReadOnly = false,
                    Visible = false,
                    Label = "Pallet No",
                    ReadString = "pallet number",
                    IsWidePrompt = true,
                    MaxLength = DeviceSettings.CurrentCompany.PalletSetup?.PalletLength ?? 0,
                    AllowsEmpty = true,
                    Actions = new List<FieldAction>
                    {
                        new FieldAction("Enter", Resources.Tool_Enter, PalletProceed),
                        DesktopClient.CreateLookupAction(true, PalletLookup),
                        DesktopClient.CreateNextBatchAction(DesktopClient.AppHeaderModel.IsLiveMode, NextPallet),
                        new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)
                    }
                },
                new Field
                {
                    Name = "CostingMethod",
                    Visible = false,
                    ReadOnly = false,
                    Label = "Cost Method",
                    Actions = new List<FieldAction>
                    {
                        new FieldAction("Enter", Resources.Tool_Enter, CostMethodProceed),
                        DesktopClient.CreateLookupAction(true, CostMethodLookup),
                        new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)
                    }
                },
                new Field { Name = "Pallet", Visible = false, ReadOnly = true, Label = "Pallet", Actions = new List<FieldAction>() },
                new Field { Name = "Scrap", Visible = false, ReadOnly = true, Label = "Scrap", Actions = new List<FieldAction>() },
                new Field {
                    Name = "Lot",
                    Visible = false,
                    ReadOnly = false,
                    Label = "Lot",
                    AllowsEmpty = false,
                    MaxLength = 15,
                    Actions = new List<FieldAction>
                    {
                        new FieldAction("Enter", Resources.Tool_Enter, LotProceed),
                        new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard),
                        DesktopClient.CreateScrapAction(DeviceSettings.CurrentProfile.HasMakeToStockAllowScrap, ScrapChecked)
                    }
                },
                new Field { Name = "QtyRequired", Visible = false, ReadOnly = true, Label = "Qty Required", Actions = new List<FieldAction>() },
                new Field { Name = "QtyCompleted", Visible = false, ReadOnly = true, Label = "Qty Completed", Actions = new List<FieldAction>() },
                new Field { Name = "QtyRemaining", Visible = false, ReadOnly = true, Label = "Qty Remaining", Actions = new List<FieldAction>() },
                new Field {
                    Name = "Quantity",
                    Visible = false,
                    ReadOnly = false,
                    Label = "Quantity",
                    NumericOnly = true,
                    Actions = new List<FieldAction>
                    {
                        new FieldAction("Enter", Resources.Tool_Enter, QuantityProceed),
                        DesktopClient.CreatePrintAction(
                            DeviceSettings.CurrentUser.MFProfile.HasMakeToStockAllowPrint && DeviceSettings.PrinterConfig.AllowINVPrint, PrintQuantity),
                        new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard),
                        DesktopClient.CreateScrapAction(DeviceSettings.CurrentProfile.HasMakeToStockAllowScrap, ScrapChecked)
                    }
                },
                new Field {
                    Name = "Serial",
                    Visible = false,
                    ReadOnly = false,
                    Label = "Serial",
                    AllowsEmpty = false,
                    MaxLength = 15,
                    Actions = new List<FieldAction> {
                        new FieldAction("Enter", Resources.Tool_Enter, SerialProceed),
                         DesktopClient.CreatePrintAction(
                            DeviceSettings.CurrentUser.MFProfile.HasMakeToStockAllowPrint && DeviceSettings.PrinterConfig.AllowINVPrint, PrintQuantity),
                        new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard),
                        DesktopClient.CreateScrapAction(DeviceSettings.CurrentProfile.HasMakeToStockAllowScrap, ScrapChecked)
                    }
                }
            };
            // After these removals, Fields[0] is EmployeeNum when employees are prompted, else
            // ParentItem when working by item, else WorkTicket.
            if (!DeviceSettings.CurrentProfile.HasMakeToStockPromptEmployee)
            {
                Fields.Remove(GetField("EmployeeNum"));
            }
            if (!DeviceSettings.CurrentProfile.HasMakeToStockByItem)
            {
                Fields.Remove(GetField("ParentItem"));
            }
            if (!DeviceSettings.CurrentProfile.HasMakeToStockAllowReview)
            {
                // Review actions are removed from every field's context actions when the profile
                // disallows review.
                Fields.ForEach(f => f.ContextActions.RemoveAll(a => a.Name.Equals("Review")));
            }
            // The first remaining field becomes current and is shown; its Enter action starts the
            // flow.
            CurrentField = Fields[0];
            CurrentField.Visible = true;
        }

        /// <summary>
        /// Wrapper used as a field action; the task is not awaited, and errors are caught inside
        /// AlternateParentItemLookupAsync.
        /// </summary>
        protected virtual void AlternateParentItemLookup()
        {
            AlternateParentItemLookupAsync();
        }

        /// <summary>
        /// Loads a paged item list for the typed filter, with the arguments -1 and false instead of
        /// those used by the parent item lookup, and on a pick runs AlternateParentItemProceed.
        /// </summary>
        protected virtual async Task AlternateParentItemLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                #region Fetch records

                var sw = Stopwatch.StartNew();
                DesktopClient.LockScreen("Loading... Please wait", true);
                var strFilter = DesktopClient.activeTextBox.FilterText.Trim();

                var _service = new ItemBindingService(strFilter, string.Empty, -1, false);
                await _service.LoadQueuedPages();
                DesktopClient.UnlockScreen();

                sw.Stop();
                LogWriterClass.WriteLog("MaterialCompletionApplication.AlternateParentItemLookupAsync", string.Format("Time to load items: {0}ms", sw.ElapsedMilliseconds), "None");
                #endregion
                var oBoundLookup = await DesktopClient.ShowBoundItemLookupAsync("Alternate Parent Item Lookup", _service);
                if (oBoundLookup != null)
                {
                    DesktopClient.SetInputText(oBoundLookup.ItemCode);
                    AlternateParentItemProceed();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialCompletionApplication.AlternateParentItemLookupAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        protected virtual void AlternateParentItemProceed()
        {
            AlternateParentItemProceedAsync();
        }

        /// <summary>
        /// Replaces the ticket's parent item with another item in the current warehouse.
        /// CurrentItem keeps its other data but takes the new code, description, UOM and valuation,
        /// is flagged as alternate and gets zero required and completed quantities. Lot and serial
        /// are cleared, then Bin or cost method follows as after a ticket.
        /// </summary>
        protected virtual async Task AlternateParentItemProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                DesktopClient.Announce(true);
                string strInput = CurrentField.Value = DesktopClient.activeTextBox.Text.Trim();
                
                // Validation uses CurrentWarehouseCode, so the item or ticket step must already
                // have set the warehouse.
                var oResultLookupObj = await DesktopClient.GetJsonAsync<Lookup<ParentItemSOLine>>(string.Format("MakeToStock/ValidateAltParentItem?itemCode={0}&warehouseCode={1}&companyCode={2}",
                    strInput.ToUrlFriendly(), DeviceSettings.CurrentWarehouseCode, DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()), "Loading... Please wait", true, 50, CompressionRequestMode.GZipedString);

                if (oResultLookupObj == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating Alternate Parent item.", false, false, false);
                    DesktopClient.ActivateInputFor(CurrentField.Name);
                    return;
                }
                if (!oResultLookupObj.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResultLookupObj.ErrorDescription, false, false, false);
                    DesktopClient.ActivateInputFor(CurrentField.Name);
                    return;
                }
                if (oResultLookupObj.RecordList.Count <= 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Alternate Parent Item " + strInput + " not found.", false, false, false);
                    DesktopClient.ActivateInputFor(CurrentField.Name);
                    return;
                }
                
                DesktopClient.PlaySuccess();
                // Only the first matching record is used.
                var _AltParentItem = oResultLookupObj.RecordList[0];
                CurrentItem.Valuation = _AltParentItem.Valuation;
                CurrentItem.IsAlternateParentItem = true;
                // With both quantities at zero, QuantityCompleted >= QuantityRequired holds after
                // every post, so QuantityProceedAsync then returns to the first item or ticket
                // field.
                CurrentItem.QuantityRequired = 0;
                CurrentItem.QuantityCompleted = 0;
                GetField("Item").Value = CurrentItem.ItemCode = _AltParentItem.ItemCode;
                GetField("ItemDescription").Value = CurrentItem.ItemCodeDesc = _AltParentItem.ItemCodeDesc;
                GetField("ItemDescription").Visible = true;
                GetField("UOM").Value = CurrentItem.SalesUnitOfMeasure = _AltParentItem.SalesUnitOfMeasure;
                GetField("UOM").Visible = true;
                CurrentLotCode = string.Empty;
                CurrentSerial = string.Empty;

                if (DeviceSettings.CurrentWarehouse.IsMultiBin && CurrentItem.MultiBinDisabled == false)
                    CurrentField = GetField("Bin");
                else SetCostMethodUse();
                DesktopClient.ActivateInputFor(CurrentField);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialCompletionApplication.AlternateParentItemProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Puts the description field right after ParentItem when working by item, and after Item
        /// otherwise. An index of -1 from IndexOf would insert it at position 0.
        /// </summary>
        protected virtual void RearrangeItemDescrField()
        {
            int index = -1;
            if (DeviceSettings.CurrentProfile.HasMakeToStockByItem)
                index = Fields.IndexOf(GetField("ParentItem"));
            else index = Fields.IndexOf(GetField("Item"));
            Fields.Insert(index + 1, _itemDescrField);
        }

        /// <summary>
        /// Chooses the entry field from CurrentItem.Valuation: with neither 5 nor 6 it goes to
        /// Quantity, with 5 to Lot, and with 6 to Serial, Lot and Serial being prefilled by
        /// FillAutoLotSerial. The checks are independent, so a valuation containing both ends on
        /// Serial. It is async void, so callers do not wait for the prefill.
        /// </summary>
        protected virtual async void SetInputAfterCostMethod()
        {
            if (!CurrentItem.Valuation.Contains("5") && !CurrentItem.Valuation.Contains("6"))
            {
                DisplayQuantities();
                CurrentField = GetField("Quantity");
            }
            if (CurrentItem.Valuation.Contains("5"))
            {
                CurrentField = GetField("Lot");
                var autoOut = await FillAutoLotSerial(true);
                CurrentField.Value = CurrentField.Text = autoOut;
            }
            if (CurrentItem.Valuation.Contains("6"))
            {
                DisplayQuantities();
                CurrentField = GetField("Serial");
                var autoOut = await FillAutoLotSerial(false);
                CurrentField.Value = CurrentField.Text = autoOut;
            }
            DesktopClient.ActivateInputFor(CurrentField.Name);
        }

        /// <summary>
        /// Returns the automatic lot (isLot true) or serial according to the profile's
        /// MakeToStockAutoLotSerial, or an empty string when no mode applies or the sequence call
        /// reports an error.
        /// </summary>
        private async Task<string> FillAutoLotSerial(bool isLot)
        {
            string oOut = string.Empty;
            var oItemsSvc = new ItemsService();
            switch (DeviceSettings.CurrentProfile.MakeToStockAutoLotSerial)
            {
                // WorkTicket: the lot is the ticket number, and serials stay empty.
                case EvtetroApplication.MakeToStockAutoLotSerial.WorkTicket:
                    if (isLot)
                        oOut = _workTicket.WTNumber;
                    break;
                case EvtetroApplication.MakeToStockAutoLotSerial.Sequence:
                case EvtetroApplication.MakeToStockAutoLotSerial.WorkTicketSequence:
                case EvtetroApplication.MakeToStockAutoLotSerial.IncrementLSOverWT:
                    // Only IncrementLSOverWT passes the ticket number to GetSequenceSuffix; the
                    // other two modes pass an empty string.
                    var oResponse = await oItemsSvc.GetSequenceSuffix(DeviceSettings.CurrentProfile.MakeToStockAutoLotSerial == EvtetroApplication.MakeToStockAutoLotSerial.IncrementLSOverWT ? _workTicket.WTNumber : String.Empty);
                    if (!oResponse.ErrorDescription.IsNullOrEmpty())
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription, false, false, false);
                        DesktopClient.UnlockScreen();
                        DesktopClient.ActivateInputFor(CurrentField);
                        return oOut;
                    }
                    // Sequence: the suffix is left-padded with zeros to 15 characters, so 42 gives
                    // 000000000000042.
                    if (DeviceSettings.CurrentProfile.MakeToStockAutoLotSerial == EvtetroApplication.MakeToStockAutoLotSerial.Sequence)
                        oOut = oResponse.DecimalValue.ToString().PadLeft(15, '0');
                    else
                    {
                        // The other modes put the ticket number, after RemoveAll('-'), in front of
                        // the suffix padded to 15 minus its length; a 6-character number and
                        // suffix 42 give the number followed by 000000042, 15 characters in all.
                        string wtStrict = _workTicket.WTNumber.RemoveAll('-');
                        String wtNumberSuffixStr = oResponse.DecimalValue.ToString();
                        wtNumberSuffixStr = oResponse.DecimalValue.ToString().PadLeft(15 - wtStrict.Length, '0');
                        oOut = wtStrict + wtNumberSuffixStr;
                    }
                    //With work ticket sequence, serial numbers are left empty for the user to enter
                    if (DeviceSettings.CurrentProfile.MakeToStockAutoLotSerial == EvtetroApplication.MakeToStockAutoLotSerial.WorkTicketSequence
                        && !isLot)
                        oOut = String.Empty;
                    break;
                // JulianDate applies to lots only: the UTC year followed by the day of year padded
                // to three digits, so day 7 gives 007 after the year.
                case EvtetroApplication.MakeToStockAutoLotSerial.JulianDate:
                    if (isLot)
                    {
                        DateTime dDate = DateTime.UtcNow;
                        oOut = String.Format("{0}{1}", dDate.Year, dDate.DayOfYear.ToString("D3"));
                    }
                    break;
                default: break;
            }
            return oOut;
        }

        /// <summary>
        /// Shows the cost method field. When the ticket's UsedCostMethod is a known method, it is
        /// set on CurrentItem, the field is locked and entry moves on at once; otherwise the field
        /// is emptied, unlocked and activated for the user.
        /// </summary>
        private void SetCostMethodUse()
        {
            CurrentField = GetField("CostingMethod");
            CurrentField.Visible = true;
            if (CostMethods.Contains(_workTicketInfo.UsedCostMethod))
            {
                CurrentItem.CostingMethod = CurrentField.Value = _workTicketInfo.UsedCostMethod;
                CurrentField.ReadOnly = true;
                SetInputAfterCostMethod();
            }
            else
            {
                // An empty CostingMethod on CurrentItem means lot, serial or quantity entry waits
                // until CostMethodProceedAsync accepts a method.
                CurrentItem.CostingMethod = string.Empty;
                CurrentField.ReadOnly = false;
                DesktopClient.ActivateInputFor(CurrentField);
            }
        }

        /// <summary>
        /// Asks the server for the next number of the current pallet type, builds the ID from the
        /// type plus the number trimmed to fit PalletLength, sets _IsNextPallet and moves to cost
        /// method.
        /// </summary>
        public override async Task NextPalletAsync()
        {
            try
            {
                var oResponse = await GetNextPalletAsync();
                // BinLocation, WarehouseCode and PalletDesc of the existing pallet object are
                // cleared before the reply is checked.
                if (CurrentPallet != null)
                {
                    CurrentPallet.BinLocation = string.Empty;
                    CurrentPallet.WarehouseCode = string.Empty;
                    CurrentPallet.PalletDesc = string.Empty;
                }
                if (oResponse == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while generating next pallet.", false, false, false);
                    DesktopClient.SetInputText(string.Empty);
                    return;
                }
                if (oResponse.ErrorDescription != null && !string.IsNullOrEmpty(oResponse.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription, false, false, false);
                    DesktopClient.SetInputText(string.Empty);
                    return;
                }
                if (oResponse.StringValue.Equals(String.Empty))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Unable to generate next Pallet number.", false, false, false);
                    DesktopClient.SetInputText(string.Empty);
                    return;
                }
                // The number keeps PalletLength minus the type length characters. Example:
                // PalletLength 10, type AB, reply 0000001234 of 10 characters gives 10 - 8 = 2,
                // Substring(2) gives 00001234, and the ID is AB00001234. A shorter reply gives a
                // negative value, which is clamped to 0, and the reply is used whole.
                int palletLockLen = oResponse.StringValue.Length - (DeviceSettings.CurrentCompany.PalletSetup.PalletLength - CurrentPallet.PalletType.Length);
                if (palletLockLen < 0)
                    palletLockLen = 0;
                // The new ID is written to the field value, its text and CurrentPallet.PalletID in
                // one step.
                CurrentField.Value = CurrentField.Text = CurrentPallet.PalletID = string.Format("{0}{1}", CurrentPallet.PalletType, oResponse.StringValue.Substring(palletLockLen));

                _IsNextPallet = true;
                CurrentField = GetField("CostingMethod"); SetCostMethodUse();
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialCompletionApplication.NextPallet", string.Format("Error raised: {0}", ex.Message), "None");
            }
        }

        /// <summary>
        /// Returns the server reply, or an empty ResponseSet when the call throws, so callers still
        /// check for null and for error text.
        /// </summary>
        protected async Task<ResponseSet> GetNextPalletAsync()
        {
            ResponseSet oResponse = new ResponseSet();
            try
            {
                oResponse = await DesktopClient.GetJsonAsync<ResponseSet>(string.Format("Pallet/GetNextPalletByType?palletType={0}&companyCode={1}",
                                ExtensionMethod.ToUrlFriendly(CurrentPallet.PalletType), DeviceSettings.CurrentCompanyCode),
                                "Please wait. Generating next pallet...", true, 50, CompressionRequestMode.GZipedString);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialCompletionApplication.GetNextPalletAsync", string.Format("Error raised: {0}", ex.Message), "None");
            }
            return oResponse;
        }

        /// <summary>
        /// Server check of a pallet type for the company; the type goes into the URL as given, and
        /// an exception yields an empty lookup.
        /// </summary>
        protected async Task<Lookup<PalletInfoSet>> ValidatePalletTypeAsync(string type)
        {
            var oLookup = new Lookup<PalletInfoSet>();
            try
            {
                oLookup = await DesktopClient.GetJsonAsync<Lookup<PalletInfoSet>>(string.Format("Pallet/ValidatePalletType?palletType={0}&companyCode={1}",
                                          type, DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()), "Please wait. Validating pallet type...", true, 50, CompressionRequestMode.GZipedString);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialCompletionApplication.ValidatePalletTypeAsync", string.Format("Error raised: {0}", ex.Message), "None");
            }
            return oLookup;
        }

        /// <summary>
        /// Reloads the pallet type cache: it is emptied first and replaced only by a reply with no
        /// error and at least one record, each failed case showing a message; exceptions are only
        /// logged.
        /// </summary>
        protected async Task GetPalletTypeLookupAsync()
        {
            Lookup<PalletInfoSet> oResponse = new Lookup<PalletInfoSet>();
            _PalletTypeRepository = new Lookup<PalletInfoSet>();
            try
            {
                oResponse = await DesktopClient.GetJsonAsync<Lookup<PalletInfoSet>>(string.Format("Pallet/PalletTypeLookup?companyCode={0}",
                                            DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()), "Please wait. Loading pallet types...", true, 50, CompressionRequestMode.GZipedString);
                if (oResponse == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while loading pallet types.", false, false, false);
                    return;
                }
                if (!oResponse.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription, false, false, false);
                    return;
                }
                if (oResponse.RecordList.Count == 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "No pallet types have been found.", false, false, false);
                    return;
                }
                _PalletTypeRepository = oResponse;
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialCompletionApplication.GetPalletTypeLookupAsync", string.Format("Error raised: {0}", ex.Message), "None");
            }
        }

        /// <summary>
        /// Looks the pallet up in CurrentBinCode of the current warehouse; an exception yields an
        /// empty lookup, which PalletProceedAsync handles the same way as an unknown pallet.
        /// </summary>
        protected async Task<Lookup<PalletInfoSet>> ValidatePalletAsync(string palletID)
        {
            Lookup<PalletInfoSet> oResponse = new Lookup<PalletInfoSet>();
            try
            {
                oResponse = await DesktopClient.GetJsonAsync<Lookup<PalletInfoSet>>(string.Format("MakeToStock/ValidatePallet?palletID={0}&binLocation={1}&warehouseCode={2}&companyCode={3}",
                                          palletID, CurrentBinCode, DeviceSettings.CurrentWarehouse.ERPCode, DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()), "Please wait. Validating  pallet...", true, 50, CompressionRequestMode.GZipedString);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialCompletionApplication.ValidatePalletAsync", string.Format("Error raised: {0}", ex.Message), "None");
            }
            return oResponse;
        }

        /// <summary>
        /// Lists pallets in CurrentBinCode of the current warehouse; an exception yields an empty
        /// lookup.
        /// </summary>
        protected virtual async Task<Lookup<PalletLookup>> GetPalletLookupAsync()
        {
            Lookup<PalletLookup> oResponse = new Lookup<PalletLookup>();
            try
            {
                oResponse = await DesktopClient.GetJsonAsync<Lookup<PalletLookup>>(string.Format("MakeToStock/PalletLookup?binLocation={0}&warehouseCode={1}&companyCode={2}",
                                          CurrentBinCode, DeviceSettings.CurrentWarehouse.ERPCode, DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()), "Please wait. Loading pallets...", true, 50, CompressionRequestMode.GZipedString);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialCompletionApplication.GetPalletLookupAsync", string.Format("Error raised: {0}", ex.Message), "None");
            }
            return oResponse;
        }

        /// <summary>
        /// Store data for the next printing operation
        /// </summary>
        /// <param name="lotSerialNo">Lot or serial number; empty when neither applies</param>
        protected void AddPrintDataToCache(string lotSerialNo)
        {
            // Replaces any earlier print data. LabelsQty starts at 0 and Quantity comes from
            // CurrentItem.QtyToPrint. The work ticket text joins order and ticket number with a
            // dash, so order 100 and ticket 7 give 100-7. Employee details are added only when an
            // employee is set, and GS1 data for the INV type is added last.
            ITPrintData = new ITPrintData
            {
                LabelsQty = 0
            };
            ITPrintData.UserID = DeviceSettings.CurrentUser.UserCode.Trim();
            ITPrintData.CompanyCode = DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString();
            ITPrintData.WarehouseCode = DeviceSettings.CurrentWarehouseCode.NullToEmptyString();
            ITPrintData.ItemCode = CurrentItem.ItemCode;
            ITPrintData.ItemDescription = CurrentItem.ItemCodeDesc;
            // UOM comes from the base CurrentUOM, not from CurrentItem.SalesUnitOfMeasure.
            ITPrintData.UOM = CurrentUOM;
            ITPrintData.BinLocation = CurrentBinCode.NullToEmptyString();
            ITPrintData.LotSerial = lotSerialNo;
            ITPrintData.Quantity = CurrentItem.QtyToPrint;

            if (CurrentEmployee != null)
            {
                ITPrintData.EmployeeNo = CurrentEmployee.ToString();
                ITPrintData.EmployeeDept = CurrentEmployee.DepartmentNumber;
                ITPrintData.EmployeeName = CurrentEmployee.EmployeeLastName + ", " + CurrentEmployee.EmployeeFirstName;
            }
            ITPrintData.WorkTicket = _workTicket.SalesOrderNo + "-" + _workTicket.WTNumber;
            ITPrintData.OrderNo = _workTicket.SalesOrderNo;
            ITPrintData.CostMethod = CurrentItem.CostingMethod;
            ITPrintData.PalletNo = CurrentPallet == null ? string.Empty : CurrentPallet.PalletID;
            AddGS1DataForPrint(PrintTransType.INV);
        }

        /// <summary>
        /// Wrapper used as the step lookup action; the task is not awaited.
        /// </summary>
        private void ScrapStepLookup()
        {
            ScrapStepLookupAsync();
        }

        /// <summary>
        /// Shows the steps loaded by ScrapChecked under a title built from the ticket and step
        /// labels; a pick goes to ScrapStepProceedAsync.
        /// </summary>
        private async Task ScrapStepLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                Lookup<WTStepLookup> oLookup = new Lookup<WTStepLookup>() { RecordList = wtStepRecordList };
                var oValue = await DesktopClient.ShowLookupAsync<WTStepLookup>(DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + " " + DeviceSettings.CurrentUser.MFProfile.StepFieldLabel + " Lookup", null, oLookup.RecordList.ToSortedBindingList());
                if (oValue != null)
                {
                    DesktopClient.SetInputText(oValue.WTStep);
                    await ScrapStepProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialCompletionApplication.ScrapStepLookupAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        private void ScrapStepProceed()
        {
            _ = ScrapStepProceedAsync();
        }

        /// <summary>
        /// Accepts a step only if it is in wtStepRecordList, writes it to the ScrapStep field and
        /// into _workTicket.WTNumber, then activates WorkTicket and re-runs WorkTicketProceedAsync.
        /// That method rebuilds _workTicket from the ticket input and, in ProductionManagement,
        /// copies the ScrapStep field into WTStep.
        /// </summary>
        public async Task ScrapStepProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                var strInputValue = DesktopClient.activeTextBox.Text.Trim();
                // The comparison is an exact string match.
                bool bIsFound = wtStepRecordList.Any(step => step.WTStep == strInputValue);
                if (bIsFound == false)
                {
                    CurrentField.Value = string.Empty;
                    await DesktopClient.ShowMessageBoxAsync("Error", "Invalid WorkTicket " + DeviceSettings.CurrentUser.MFProfile.StepFieldLabel, false, false, false);
                    return;
                }
                else
                {
                    CurrentField.Value = strInputValue;
                    _workTicket.WTNumber = strInputValue;
                    DesktopClient.ActivateInputFor(GetField("WorkTicket"));
                    await WorkTicketProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialCompletionApplication.ScrapStepProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Toggles scrap mode from the Scrap action. Turning it on loads the ticket's lookup
        /// entries, takes their steps, defaults to the last one and shows the ScrapStep field;
        /// turning it off clears the step and hides the field. The scrap icon then follows the new
        /// state.
        /// </summary>
        private async void ScrapChecked()
        {
            var scrapStepField = GetField("ScrapStep");
            DesktopClient.CurrentApplication.IsScrapSelected = !DesktopClient.CurrentApplication.IsScrapSelected;
            if (DesktopClient.CurrentApplication.IsScrapSelected)
            {
                DesktopClient.LockScreen("Loading... Please wait", true);
                var wtNumber = GetField("WorkTicket").Value.Trim();
                // Same query as WorkTicketLookupAsync but keyed by the WorkTicket field's value,
                // and LoadQueuedPages is called with true.
                var service = new WorkTicketBindingService(wtNumber, 74, DeviceSettings.CurrentProfile.HasMakeToStockByItem ? CurrentItem.ItemCode : "", false);
                await service.LoadQueuedPages(true);
                DesktopClient.UnlockScreen();
                var wtLookupList = service.Items.Select(wt => new WorkTicketLookup(wt.WorkTicket, true, DeviceSettings.CurrentCompany.ApplicationModule));
                wtStepRecordList = wtLookupList.Select(wt => new WTStepLookup { WTStep = wt.WTStep }).ToList();
                var wtStepValue = wtStepRecordList.Count > 0 ? wtStepRecordList.Last().WTStep : string.Empty;
                scrapStepField.Value = wtStepValue;
                scrapStepField.Visible = true;
                _workTicket.WTStep = wtStepValue;
                // With no step found, ScrapStep becomes current, so the final check activates
                // WorkTicket and re-runs WorkTicketProceedAsync.
                if (string.IsNullOrEmpty(wtStepValue)) { CurrentField = scrapStepField; }
            }
            else
            {
                _workTicket.WTStep = null;
                scrapStepField.Value = null;
                scrapStepField.Visible = false;
            }
            DesktopClient.SetScrapIcon(DesktopClient.CurrentApplication.IsScrapSelected);
            // If ScrapStep is not current, focus returns to the current field; otherwise
            // WorkTicket is activated and validated again.
            if (scrapStepField != CurrentField) { DesktopClient.ActivateInputFor(CurrentField); }
            else { DesktopClient.ActivateInputFor("WorkTicket"); await WorkTicketProceedAsync(); }
        }

        /// <summary>
        /// Runs once when the print screen closes: it detaches itself, drops the print data so the
        /// next print needs new data, and returns focus to the current field.
        /// </summary>
        protected virtual void DesktopClient_OnPrintApplicationClosing(object sender, EventArgs e)
        {
            DesktopClient.OnPrintApplicationClosing -= DesktopClient_OnPrintApplicationClosing;
            ITPrintData = null;//Reset print data
            DesktopClient.ActivateInputFor(CurrentField);
        }
        #endregion
    }
}
