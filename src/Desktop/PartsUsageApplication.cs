/*
 * Runs a parts-usage workflow. The operator may identify an employee, then picks a work ticket and
 * scans an item, and is led through unit of measure, transaction type, optional price, warehouse,
 * bin, pallet, lot or serial, and quantity before each line is posted to the server. Each Proceed
 * method reads the active text box, usually validates it against a server endpoint, and moves
 * CurrentField on, so the SetInputAfter chain fixes the prompt order. Lookup methods show a pick
 * list and send the choice back through the matching Proceed method. Init must run first because
 * it builds the fields that every step uses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Evtetro.Common;
using Evtetro.WMS.Desktop.DataAccess;
using static Evtetro.WMS.Desktop.PrintFactory;
using Evtetro.WMS.Desktop.Properties;
using Evtetro.WMS.Desktop.Repositories;
using Evtetro.WMS.Desktop.Services;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// Subclasses can change some steps: VerifyItemProceedAsync, OpenInventoryLookup,
    /// OpenInventoryLookupAsync and DesktopClient_OnPrintApplicationClosing are virtual. The second
    /// constructor lets a subclass pass its own title, key and mode.
    /// </summary>
    public class PartsUsageApplication : EvtetroApplication
    {
        /// <summary>
        /// Set only by WorkTicketProceedAsync. Every item, bin, lot, pallet and post step reads its
        /// SalesOrderNo, WTNumber, WTStep or ToString form, so a work ticket must be accepted
        /// before any item step runs.
        /// </summary>
        private WorkTicketLookup _workTicket;
        /// <summary>
        /// ItemProceedAsync searches this list by exact item code before it calls the server. The
        /// server's GetLines4SOItem request is made only when nothing here matches.
        /// </summary>
        protected List<SOItemLines> _soItems = new List<SOItemLines>();
        /// <summary>
        /// The order line the operator is working on. ItemProceedAsync sets it to null and then
        /// picks it again on each scan. Later steps change its QuantityAvailable, QuantityShipped,
        /// QtyScanned and QtyToPrint in place, so the counts shown reflect local posts without
        /// reloading the line.
        /// </summary>
        public SOItemLines _currentItem;
        /// <summary>
        /// True when the transaction type is anything other than the first entry of
        /// _TransactionType, or when the operator agrees to turn a negative issue into a return.
        /// SetInputAfterVerifyItem sets it back to false for each new item. It changes lot
        /// validation, the sign of posted quantities, the serial endpoint and whether the Scrap
        /// action is offered.
        /// </summary>
        protected bool _UseReturnTransaction;
        /// <summary>
        /// Marks the current item as not on the work ticket. When true, GetLines4SOItem gets a
        /// blank workTicket, the unit of measure becomes the standard one, and the checks against
        /// the remaining quantity are skipped. ItemProceedAsync resets it and then sets it again
        /// from the returned lines.
        /// </summary>
        protected bool _NonWTItem;
        /// <summary>
        /// Built once by CreateInputFields. They are kept as fields so a step can jump straight to
        /// a prompt, or change one, without looking it up by name.
        /// </summary>
        private Field employeeField, warehouseField, workTicketField, itemNumberField, itemDescriptionField, verifyItemField, uomField, tranTypeField, priceField,
                      binLocationField, palletField, qtyField, qtyAvailField, reqIssdQtyField, qtyRemainField, lotNumberField, serialNumberField;
        /// <summary>
        /// The order matters: index 0 is the default shown by SetInputAfterVerifyItem, and any
        /// other selected value sets _UseReturnTransaction. QuantityProceedAsync writes index 1
        /// into the TranType field when it switches to a return.
        /// </summary>
        protected List<string> _TransactionType = new List<string>() { "ISSUE", "RETURN" };
        /// <summary>
        /// Quantity on hand in stock units, used to limit issues. Item, warehouse, bin, pallet and
        /// lot validation each replace it in turn, so it holds the value for the most specific
        /// location validated last. LotProceedAsync sets it to 0 for returns, and
        /// SerialProceedAsync changes it by one per serial.
        /// </summary>
        public decimal QtyOH { get; private set; }

        /// <summary>
        /// Default entry point: uses the Parts Usage title and key and OneByOne mode.
        /// </summary>
        public PartsUsageApplication() : this("Parts Usage", "PartsUsage", ApplicationMode.OneByOne) { }

        public PartsUsageApplication(string title, string key, ApplicationMode mode) : base(title, key, mode)
        {
            // Starts with an empty application-level action list; the per-field actions are added
            // later in CreateInputFields.
            Actions = new List<FieldAction>();
        }

        /// <summary>
        /// The order of steps matters: base initialisation first, then the fields are created, and
        /// only then can warehouseField take the default warehouse, since it is null before
        /// CreateInputFields runs.
        /// </summary>
        public override async Task Init(string firstField = null, string firstFieldValue = null)
        {
            await base.Init(firstField, firstFieldValue);
            CreateInputFields();
            // A single assignment stores the default warehouse ERP code both as the device's
            // current warehouse code and in the warehouse field, turning a null default into an
            // empty string.
            warehouseField.Value = DeviceSettings.CurrentWarehouseCode = (DeviceSettings.DefaultWarehouseERPCode ?? "").NullToEmptyString();
            // Built once per session from the numeric PartsUsage transaction code and the company
            // ERP code. PostAsync sends a GET to this URL to submit everything collected.
            PostUrl = string.Format("Populate/ProceedManufacturingTransactions?tranCode={0}&companyCode={1}", (int)ExtensionMethod.TransactionCode.PartsUsage, DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString());
            // Clears any employee left from an earlier session, so posts and labels send an empty
            // employee number until EmployeeNoProceedAsync accepts one.
            CurrentEmployee = null;
        }

        // -------------------------------------------------------------------
        public override async Task EmployeeNoProceedAsync()
        {
            // Every handler in this class follows the same pattern: inside the try, errors are
            // logged and their message is kept, and the message box is shown only after the
            // try/catch has finished.
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                DesktopClient.Announce();

                string strInputValue = DesktopClient.activeTextBox.Text.Trim();

                EmployeeInquiryService service = new EmployeeInquiryService();
                // Validates the typed employee number against the PartsUsage transaction code. The
                // response is read either as error text or as a list of matching employees.
                var response = await service.ValidateEmployeeNumber(strInputValue, ExtensionMethod.TransactionCode.PartsUsage);

                // An error leaves focus on the employee prompt and clears bIsValidating, so
                // ItemProceedAsync's wait loop cannot block later scans.
                if (!response.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", response.ErrorDescription);
                    DesktopClient.UnlockScreen();
                    DesktopClient.ActivateInputFor(CurrentField);
                    bIsValidating = false;
                    return;
                }
                else if (response.RecordList.Count == 0)
                {
                    // With no matching employee the screen is unlocked, but input is not
                    // reactivated here, unlike the error branch above.
                    await DesktopClient.ShowMessageBoxAsync("Error", "Employee not found.");
                    DesktopClient.UnlockScreen();
                    bIsValidating = false;
                    return;
                }

                DesktopClient.PlaySuccess();

                // If several records come back, the first one is used. Its ToString form is what
                // the posts and print labels later send as the employee number.
                CurrentEmployee = response.RecordList.First();
                // The field shows the name as "Last, First", while CurrentEmployee keeps the full
                // record for later posts.
                CurrentField.Value = CurrentEmployee.EmployeeLastName + ", " + CurrentEmployee.EmployeeFirstName;
                // The next prompt is always the work ticket, whether or not the employee prompt
                // was shown.
                CurrentField = workTicketField;

                DesktopClient.ActivateInputFor(CurrentField);

            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsageApplication.EmployeeNumberProceedAsync", string.Format("Error raised: {0}", ex.Message));
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Loads employees that match the filter text and shows their names. The chosen record's
        /// number is fed back through EmployeeNoProceedAsync, so a pick from the list is validated
        /// just like a typed number.
        /// </summary>
        public override async Task EmployeeNoLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                // The stopwatch only measures load time for the log line below; it has no effect
                // on the flow.
                var stopwatch = Stopwatch.StartNew();
                DesktopClient.LockScreen("Loading... Please wait");

                string strFilter = DesktopClient.activeTextBox.FilterText.Trim();

                EmployeeBindingService service = new EmployeeBindingService(strFilter);
                Lookup<Employee> response = await service.GetEmployeeLookup();

                DesktopClient.UnlockScreen();

                stopwatch.Stop();
                LogWriterClass.WriteLog("PartsUsageApplication.EmployeeNumberLookupAsync", string.Format("Time to load items: {0}ms", stopwatch.ElapsedMilliseconds));

                // Each row shows "Last, First". HIDEME_EmployeeNo carries the record's ToString
                // value, and that is what gets put into the input box once a row is chosen.
                var lookupSource = from i in response.RecordList
                                   select new
                                   {
                                       Employee = i.EmployeeLastName + ", " + i.EmployeeFirstName,
                                       HIDEME_EmployeeNo = i.ToString()
                                   };

                var u = await DesktopClient.ShowLookupAsync<dynamic>("Employees", null, lookupSource);

                if (u != null)
                {
                    // The number is written into the input box because EmployeeNoProceedAsync
                    // reads the active text box, not a parameter.
                    DesktopClient.SetInputText(u.HIDEME_EmployeeNo);
                    await EmployeeNoProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsageApplication.EmployeeNumberLookupAsync", string.Format("Error raised: {0}", ex.Message));
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
            }
        }

        public override async Task WorkTicketProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                DesktopClient.Announce();

                string strInputValue = DesktopClient.activeTextBox.Text.Trim();

                // Asks the server to validate the typed ticket for PartsUsage with an empty third
                // argument. A null result or an empty record list counts as an invalid ticket.
                Lookup<WorkTicketInfo> wtLookup = await ValidateWorkTicketAsync(strInputValue, ExtensionMethod.TransactionCode.PartsUsage, "");

                if (wtLookup == null || wtLookup.RecordList.Count == 0)
                {
                    // The message uses the profile's label for work tickets, and the field is
                    // cleared so the operator types it again.
                    await DesktopClient.ShowMessageBoxAsync("Error", "Invalid " + DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + ".");
                    CurrentField.Value = string.Empty;
                    return;
                }

                // A server error text is checked only after there is at least one record, so a
                // response with records and an error is still rejected.
                if (!wtLookup.ErrorDescription.Equals(string.Empty))
                {
                    await DesktopClient.ShowMessageBoxAsync(Title, wtLookup.ErrorDescription);
                    CurrentField.Value = string.Empty;
                    return;
                }

                DesktopClient.PlaySuccess();

                // The WorkTicketLookup built from the typed text supplies SalesOrderNo, WTNumber
                // and WTStep to every later request, and its ToString form to GetLines4SOItem,
                // ItemNumberLookup and the companion app.
                _workTicket = new WorkTicketLookup(strInputValue, true, DeviceSettings.CurrentCompany.ApplicationModule);
                CurrentField.Value = _workTicket.ToString();

                // After a ticket is accepted the flow always moves on to the item prompt.
                CurrentField = itemNumberField;

                DesktopClient.ActivateInputFor(itemNumberField);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsage - WorkTicketProceedAsync", string.Format("Error raised: {0}", ex.Message));
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Preloads the pages of a bound work-ticket service filtered by the typed text, then shows
        /// a bound picker labelled with the profile's work-ticket label. The chosen ticket goes
        /// through WorkTicketProceedAsync for validation.
        /// </summary>
        public override async Task WorkTicketLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                DesktopClient.LockScreen("Loading... Please wait");

                string strFilter = DesktopClient.activeTextBox.FilterText.Trim();
                WorkTicketBindingService _service = new WorkTicketBindingService(strFilter);

                // Pages are loaded while the screen is locked, so the picker opens already filled.
                await _service.LoadQueuedPages(false);

                DesktopClient.UnlockScreen();

                stopwatch.Stop();
                LogWriterClass.WriteLog("PartsUsage.WorkTicketLookup", string.Format("Time to load items: {0}ms", stopwatch.ElapsedMilliseconds));

                WorkTicketLookupMicro wtLook = await DesktopClient.ShowBoundWorkTicketLookupAsync(DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel ?? "", _service);

                if (wtLook != null)
                {
                    DesktopClient.SetInputText(wtLook.WorkTicket);
                    await WorkTicketProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsage.WorkTicketLookup", string.Format("Error raised: {0}", ex.Message));
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
            }
        }

        public override async Task ItemProceedAsync()
        {
            // An empty line key means no line was chosen in advance. If the item matches several
            // order lines, the operator is then asked which one.
            await ItemProceedAsync(string.Empty);
        }

        /// <summary>
        /// Turns a scan into one order line. A local alias cache or server alias lookup gives the
        /// item code, local lines or GetLines4SOItem give the candidate lines, and a prompt settles
        /// duplicates. The result is cached as an alias, and the flow goes to item verification or
        /// to the unit of measure step. lineKey, when not empty, picks a line directly.
        /// ItemLookupAsync does this.
        /// </summary>
        public override async Task ItemProceedAsync(string lineKey)
        {
            DesktopClient.Announce();

            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                LogWriterClass.WriteLog("PartsUsage.ItemProceedAsync", "Begin... " + lineKey);

                // Another item validation may still be running. This polls every 500 ms until it
                // ends. Every early return below, and the catch, clear bIsValidating so this loop
                // can finish.
                if (bIsValidating)
                {
                    while (bIsValidating == true)
                    {
                        await Task.Delay(500);
                    }
                }

                bIsValidating = true;

                DesktopClient.LockScreen("Loading... Please wait");
                DesktopClient.Announce();

                // Resets the unit of measure and the alias before resolving, so the last item's
                // values cannot leak into this one.
                _CurrentUOM = new UnitOfMeasure();
                CurrentAliasCode = string.Empty;

                string strBarcode = DesktopClient.activeTextBox.Text.Trim();
                CurrentField.Value = strBarcode;

                LogWriterClass.WriteLog("PartsUsage.ItemProceedAsync", string.Format("Before ItemsAndRepository.Find {0}  time: {1}ms", strBarcode, stopwatch.ElapsedMilliseconds));
                // First tries the local item and alias repository. A hit replaces the input with
                // the real item code and records the scanned alias number.
                ItemWithAlias itemAlias = ItemsAndAliasesRepository.Find(strBarcode);
                LogWriterClass.WriteLog("PartsUsage.ItemProceedAsync", string.Format("After ItemsAndRepository.Find {0}  time: {1}ms itemalias: {2}", strBarcode, stopwatch.ElapsedMilliseconds, itemAlias != null));

                if (itemAlias != null)
                {
                    DesktopClient.activeTextBox.Text = CurrentField.Value = itemAlias.ItemCode;
                    CurrentAliasCode = itemAlias.AliasItemNo;
                    // Once the alias is resolved locally, strBarcode becomes a fixed literal, and
                    // that is what the aliasItemCode query parameter carries. It is replaced again
                    // after a line is chosen.
                    strBarcode = "*^RESOLVED^*";
                }
                else
                {
                    // With multi-item alias lists enabled the server is asked. Null stops the
                    // step. An empty string means no mapping, so the raw barcode stays as both
                    // input and alias. Any other value is the item code and goes into the input
                    // box, and the barcode becomes the alias if it differs, ignoring case. For
                    // example, scanning ABC-1 that maps to 12345 puts 12345 in the box.
                    if (DeviceSettings.HasAliasListMultiItems)
                    {
                        LogWriterClass.WriteLog("PartsUsage.ItemProceedAsync", string.Format("Before GetAvailableItems4Alias sending {0}  time: {1}ms", strBarcode, stopwatch.ElapsedMilliseconds));
                        string aliasData = await GetAvailItems4Alias(strBarcode, _workTicket.SalesOrderNo, ExtensionMethod.TransactionCode.PartsUsage);
                        LogWriterClass.WriteLog("PartsUsage.ItemProceedAsync", string.Format("After GetAvailableItems4Alias returned {0}  time: {1}ms", aliasData, stopwatch.ElapsedMilliseconds));

                        if (aliasData == null)
                        {
                            DesktopClient.UnlockScreen();
                            DesktopClient.ActivateInputFor(CurrentField.Name, "");
                            bIsValidating = false;
                            return;
                        }

                        if (!aliasData.Equals(string.Empty))
                        {
                            DesktopClient.SetInputText(aliasData);
                            if (!aliasData.Equals(strBarcode, StringComparison.OrdinalIgnoreCase))
                            {
                               CurrentAliasCode = strBarcode;
                            }
                        }
                        else
                        {
                            DesktopClient.SetInputText(strBarcode);
                            CurrentAliasCode = strBarcode;
                        }                        
                    }
                    else
                    {
                        // Without alias lists the scanned text is used as its own alias for now;
                        // the alias check after line selection clears it if it equals the item
                        // code.
                        CurrentAliasCode = strBarcode;
                    }
                }

                // The item field takes whatever the input box holds now: a resolved item code, or
                // the raw scan.
                itemNumberField.Value = DesktopClient.GetInputText().Trim();

                Lookup<SOItemLines> oValidationResult = new Lookup<SOItemLines>();
                bool test = false;
                // Clears the current line so that no failure path below leaves the previous item
                // selected.
                _currentItem = null;

                // Local lines are matched exactly and case-sensitively on the current field's
                // value. If any match, the server request below is skipped.
                oValidationResult = new Lookup<SOItemLines>()
                {
                    RecordList = _soItems.Where(l => l.ItemCode == CurrentField.Value).ToList(),
                };

                if (!oValidationResult.RecordList.Any() || !oValidationResult.ErrorDescription.IsNullOrEmpty())
                {
                    var errorDescription = string.Empty;
                    LogWriterClass.WriteLog("PartsUsage.ItemProceedAsync", string.Format("Before GetLines4SOItem {0}  time: {1}ms", strBarcode, stopwatch.ElapsedMilliseconds));

                    // Non-work-ticket items are sent with a blank work ticket. At this point
                    // _NonWTItem still holds the value set by an inventory or item lookup, or by
                    // the previous item.
                    var workTicket = !_NonWTItem ? _workTicket.ToString() : string.Empty;

                    // The URL-encoded text of the input box, with trailing spaces trimmed, goes in
                    // as itemCode. strBarcode goes in as aliasItemCode, and the two profile
                    // booleans are formatted as True or False. The variable named errorDescription
                    // holds this request URL.
                    errorDescription = string.Format("PartsUsage/GetLines4SOItem?itemCode={0}&companyCode={1}&workTicket={2}&aliasItemCode={3}&allowNonWTItems={4}&allowChargeParts={5}&appModule={6}", 
                                                                        DesktopClient.activeTextBox.Text.TrimEnd().ToUrlFriendly(), 
                                                                        DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(), 
                                                                        workTicket,
                                                                        strBarcode.ToUrlFriendly(),
                                                                        DeviceSettings.CurrentProfile.HasPartsUsageAllowNonWTItems,
                                                                        DeviceSettings.CurrentProfile.HasPartsUsageAllowChargeableParts,
                                                                        DeviceSettings.CurrentCompany.ApplicationModule);

                    if (!test)
                    {
                        // The server returns candidate lines for the item. A null result, an error
                        // text or an empty list each stop the step with a message and clear
                        // bIsValidating.
                        oValidationResult = await DesktopClient.GetJsonAsync<Lookup<SOItemLines>>(errorDescription, "");
                    }


                    LogWriterClass.WriteLog("PartsUsage.ItemProceedAsync", string.Format("After GetLines4SOItem {0}  time: {1}ms", "", stopwatch.ElapsedMilliseconds));

                    if (oValidationResult == null)
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating item.");
                        DesktopClient.UnlockScreen();
                        DesktopClient.ActivateInputFor(CurrentField);
                        bIsValidating = false;
                        return;
                    }

                    if (!string.IsNullOrEmpty(oValidationResult.ErrorDescription))
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", oValidationResult.ErrorDescription);
                        DesktopClient.UnlockScreen();
                        DesktopClient.ActivateInputFor(CurrentField);
                        bIsValidating = false;
                        return;
                    }

                    // On an empty list the screen is unlocked but input is not reactivated, unlike
                    // the other two failure branches.
                    if (oValidationResult.RecordList.Count == 0)
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", "Item not found.");
                        DesktopClient.UnlockScreen();
                        bIsValidating = false;
                        return;
                    }
                }


                // A line with an empty LineKey is not on the work ticket. Such lines count only
                // when the profile allows non-work-ticket items, and the operator must confirm
                // before _NonWTItem is set.
                _NonWTItem = false;
                bool bHasNonWTItems = oValidationResult.RecordList.Any(s => s.LineKey.IsNullOrEmpty()) && DeviceSettings.CurrentProfile.HasPartsUsageAllowNonWTItems;
                if (bHasNonWTItems)
                {
                    if (await DesktopClient.ShowMessageBoxAsync(Title, "Item is not in " + DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + ". Are you sure you want to proceed ? ", true) == DialogResult.No)
                    {
                        DesktopClient.UnlockScreen();
                        DesktopClient.ActivateInputFor(CurrentField);
                        bIsValidating = false;
                        return;
                    }

                    _NonWTItem = true;
                }

                // When several lines match, a preset lineKey from ItemLookupAsync chooses one
                // directly. If no line has that key, First throws and the catch below reports it.
                if (oValidationResult.RecordList.Count > 1)
                {
                    if (!lineKey.Equals(string.Empty))
                    {
                        _currentItem = oValidationResult.RecordList.First(s => s.LineKey == lineKey);
                        CurrentField.Value = _currentItem.ItemCode;
                        LineKey = lineKey;
                    }
                    else
                    {
                        DesktopClient.ActivateInputFor(CurrentField);
                        // For non-work-ticket items the keyless lines differ by warehouse.
                        // Quantities are shown in sales units: QuantityAvailable 24 with
                        // SalesUMConvFctr 12 shows 2.
                        if (bHasNonWTItems)
                        {
                            // Multiple warehouses
                            var source = from s in oValidationResult.RecordList
                                         where s.LineKey.IsNullOrEmpty()
                                         select new
                                         {
                                             Item = s.ItemCode,
                                             Display = string.Format("Warehouse: {0}\nQtyAvailable: {1}", s.WarehouseCode, (s.QuantityAvailable / s.SalesUMConvFctr).ToString(DeviceSettings.DigitPattern)),
                                             HIDEME_Warehouse = s.WarehouseCode
                                         };


                            LogWriterClass.WriteLog("PartsUsage.ItemProceedAsync", string.Format("Before showing mult item list: {0} items  time: {1}ms", source.Count(), stopwatch.ElapsedMilliseconds));

                            var selected = await DesktopClient.ShowLookupAsync<dynamic>("Item Warehouse Lookup", string.Format("Item exists more than in one Warehouse.\r\nPlease select Warehouse for item {0}", oValidationResult.RecordList[0].ItemCode), source.ToSortedBindingList());

                            if (selected != null)
                            {
                                // The chosen row is matched back by both item code and warehouse,
                                // because keyless lines have no LineKey to tell them apart.
                                _currentItem = oValidationResult.RecordList.First(s => s.ItemCode == selected.Item &&
                                                                                       s.WarehouseCode == selected.HIDEME_Warehouse);

                                CurrentField.Value = _currentItem.ItemCode;
                                // A non-work-ticket line has no line key, so the posts send an
                                // empty LineKey.
                                LineKey = string.Empty;
                            }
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
                            // For duplicate lines on the ticket, the required quantity is ordered
                            // minus backordered. Ordered 10 with 3 backordered shows QtyRequired
                            // 7, and QtyIssued is QuantityShipped.
                            var pickSource = from s in oValidationResult.RecordList
                                                select new
                                                {
                                                    LineKey = s.LineKey,
                                                    Display = string.Format("Warehouse: {0}\nQtyRequired: {1}\nQtyIssued: {2}", s.WarehouseCode, (s.QuantityOrdered - s.QuantityBackOrdered).ToString(DeviceSettings.DigitPattern), s.QuantityShipped.ToString(DeviceSettings.DigitPattern))
                                                };


                            LogWriterClass.WriteLog("PartsUsage.ItemProceedAsync", string.Format("Before showing mult item list: {0} items  time: {1}ms", pickSource.Count(), stopwatch.ElapsedMilliseconds));

                            dynamic selected = await DesktopClient.ShowLookupAsync<dynamic>("Line Key Lookup", string.Format("Item exists more than once in this Sales Order.\r\nPlease select line key for item {0}", oValidationResult.RecordList[0].ItemCode), pickSource.ToSortedBindingList());

                            if (selected != null)
                            {
                                _currentItem = oValidationResult.RecordList.First(s => s.LineKey == selected.LineKey);
                                CurrentField.Value = _currentItem.ItemCode;
                                LineKey = selected.LineKey;
                            }
                            else
                            {
                                DesktopClient.UnlockScreen();
                                DesktopClient.ActivateInputFor(CurrentField);
                                bIsValidating = false;
                                return;
                            }
                        }
                    }
                }
                else if (oValidationResult.RecordList.Count == 1)
                {
                    // With exactly one candidate, that line is taken without a prompt, and its
                    // line key is used even when empty.
                    _currentItem = oValidationResult.RecordList.First();
                    CurrentField.Value = _currentItem.ItemCode;
                    LineKey = _currentItem.LineKey;
                }

                // For a locally resolved alias, the alias quantity and description are copied onto
                // the line. strBarcode becomes the alias description when the alias quantity is
                // above 1, otherwise the alias number. That value then decides CurrentAliasCode
                // below.
                if (itemAlias != null)
                {
                    _currentItem.AliasQty = itemAlias.UDF_Alias_Qty;
                    _currentItem.AliasDescription = itemAlias.AliasItemDesc;

                    strBarcode = itemAlias.UDF_Alias_Qty > 1 ? itemAlias.AliasItemDesc.NullToEmptyString() : itemAlias.AliasItemNo.NullToEmptyString();
                }
                else
                {
                    // Otherwise the resolved pair is cached as a new alias entry, so scanning the
                    // same barcode again resolves locally in the repository lookup at the top of
                    // this method.
                    ItemWithAlias itemNalias = new ItemWithAlias()
                    {
                        ItemCode = _currentItem.ItemCode,
                        CompanyCode = DeviceSettings.CurrentCompanyCode,
                        ItemCodeDesc = _currentItem.ItemCodeDesc,
                        Valuation = _currentItem.Valuation,
                        AliasItemNo = strBarcode,
                        AliasItemDesc = _currentItem.AliasDescription,
                        UDF_Alias_Qty = _currentItem.AliasQty
                    };

                    // The cache ID joins item code, alias number and company code with "||", for
                    // example "12345||ABC-1||01". A null alias number becomes empty.
                    itemNalias.ID = itemNalias.ItemCode + "||" + itemNalias.AliasItemNo.NullToEmptyString() + "||" + itemNalias.CompanyCode;
                    LogWriterClass.WriteLog("PartsUsage.ItemProceedAsync", string.Format("Before adding to ItemsAndRepository {0}  time: {1}ms", itemNalias.ID, stopwatch.ElapsedMilliseconds));
                    ItemsAndAliasesRepository.Instance.AddNewRange(new List<ItemWithAlias>() { itemNalias });

                    LogWriterClass.WriteLog("PartsUsage.ItemProceedAsync", string.Format("Before ItemsAndRepository.Find {0}  time: {1}ms", itemNalias.ID, stopwatch.ElapsedMilliseconds));

                }

                SetCurrentItem(_currentItem);
                AdjustVisibleFields("Item");

                DesktopClient.PlaySuccess();
                // A new item starts with no scanned count, lot, serial or bin, so values from the
                // previous item are not posted again.
                QtyScannedEach = 0;
                CurrentLotCode = CurrentSerial = string.Empty;
                CurrentBinCode = string.Empty;
                // QtyOH starts as the line's available quantity. The warehouse, bin, pallet or lot
                // steps may narrow it later.
                QtyOH = _currentItem.QuantityAvailable;

                itemDescriptionField.Value = _currentItem.ItemCodeDesc;
                itemDescriptionField.Visible = true;
                // The alias is kept only when the scanned or alias value differs from the item
                // code. Scanning the plain item code leaves CurrentAliasCode empty.
                if (!strBarcode.Equals(_currentItem.ItemCode))
                {
                    CurrentAliasCode = strBarcode;
                }
                else
                {
                    CurrentAliasCode = string.Empty;
                }

                LogWriterClass.WriteLog("PartsUsage.ItemProceedAsync", string.Format("Before SetAliasUOM. time: {0}ms", stopwatch.ElapsedMilliseconds));

                // Cleared before the next prompt opens, so a new scan made from the verify or
                // later prompts does not wait in the polling loop above.
                bIsValidating = false;

                // Profiles that require certified material issue make the operator scan a
                // verification value first. Otherwise the flow goes straight on to the unit of
                // measure and transaction type setup.
                if (DeviceSettings.CurrentProfile.HasPartsUsageAllowCertifiedMaterialIssue)
                {
                    CurrentField = verifyItemField;
                    CurrentField.Value = string.Empty;
                    DesktopClient.ActivateInputFor(CurrentField);
                }
                else
                {
                    await SetInputAfterVerifyItem();
                }

                stopwatch.Stop();
            }
            catch (Exception ex)
            {
                // The catch unlocks the screen and clears bIsValidating. Without this, an
                // exception would leave later item scans stuck in the wait loop.
                LogWriterClass.WriteLog("PartsUsageApplication - ItemNumberProceed", string.Format("Error raised: {0}", ex.Message));
                bIsValidating = false;
                DesktopClient.UnlockScreen();
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
            }
        }


        /// <summary>
        /// Fills the three read-only quantity fields from _currentItem, QtyOH and _CurrentUOM.
        /// Callers do not await it, so errors show up as a message box raised from inside it.
        /// </summary>
        public override async void DisplayQuantities()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                qtyAvailField.Visible = true;
                // Quantity available is shown in sales units: QtyOH 24 with SalesUMConvFctr 12
                // shows 2.
                qtyAvailField.Value = (QtyOH / _currentItem.SalesUMConvFctr).ToString(DeviceSettings.DigitPattern);

                // Ordered 10, backordered 2, shipped 3 and DisplayConversion 1 show "8/3" as
                // required over issued, and 5 as remaining.
                decimal iTranQty = (_currentItem.QuantityOrdered - _currentItem.QuantityBackOrdered) * _CurrentUOM.DisplayConversion;
                decimal iShippedQty = _currentItem.QuantityShipped * _CurrentUOM.DisplayConversion;

                reqIssdQtyField.Visible = true;
                reqIssdQtyField.Value = String.Format("{0}/{1}", iTranQty.ToString(DeviceSettings.DigitPattern), iShippedQty.ToString(DeviceSettings.DigitPattern));

                qtyRemainField.Value = (iTranQty - iShippedQty).ToString(DeviceSettings.DigitPattern);
                // The remaining quantity is always computed, but it is visible only when the
                // profile enables it.
                qtyRemainField.Visible = DeviceSettings.CurrentProfile.HasPartsUsageDisplayQuantityRemainig;

            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsage.ItemLookupAsync", string.Format("Error raised: {0}", ex.Message));
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Lists the work ticket's unresolved lines that match the typed filter. The chosen line is
        /// passed to ItemProceedAsync with its line key, so no duplicate-line prompt is needed.
        /// </summary>
        public override async Task ItemLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                Stopwatch.StartNew();
                DesktopClient.LockScreen("Loading... Please wait");

                string strFilter = DesktopClient.activeTextBox.FilterText.TrimEnd();

                // Asks the server for the ticket's unresolved lines. A null or error result only
                // shows a message.
                Lookup<UnresolvedLine> oResponse = await GetUnresolvedLines();

                if (oResponse == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "The server did not response in a timely manner.\nPlease try again.");
                    return;
                }

                if (!string.IsNullOrEmpty(oResponse.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription);
                    return;
                }

                // Lines with CommentText "Scrap" are left out. Required, issued and remaining are
                // multiplied by the line's conversion factor: QtyOrdered 5 with factor 2 shows
                // Required 10. Backordered is listed only when above zero, and Qty Avail is shown
                // unconverted.
                var source = from s in oResponse.RecordList
                                where s.CommentText != "Scrap"
                                select new
                                {
                                   ItemCode = s.ItemCode,
                                   HIDEME_LineKey = s.LineKey,
                                   Display = string.Format("{0}\n  Line: {1}\n  Required: {2}{3}\n  Issued: {4}\n  Remaining: {5}\n  Qty Avail: {6}", s.ItemDescription, 
                              s.LineKey, 
                              (s.QtyOrdered * s.UnitOfMeasureConvFactor).ToString(DeviceSettings.DigitPattern), 
                              s.QtyBackordered > 0 ? "\n  BackOrd'd: " + s.QtyBackordered.ToString(DeviceSettings.DigitPattern) : "", 
                              (s.QtyShipped * s.UnitOfMeasureConvFactor).ToString(DeviceSettings.DigitPattern), 
                              (s.QtyLeft2Ship * s.UnitOfMeasureConvFactor).ToString(DeviceSettings.DigitPattern), 
                              s.QtyAvailable.ToString(DeviceSettings.DigitPattern))
                 };

                // The filter matches any part of the item code, ignoring case. An empty filter
                // matches every line.
                var filtered = from i in source
                    where i.ItemCode.ToUpper().Contains(strFilter.ToUpper())
                    select i;

                dynamic u;

                var lookupSource = filtered.ToSortedBindingList();
                // When nothing is left, the message mentions the filter only if one was typed.
                if (lookupSource.Count == 0)
                {
                    if (strFilter.IsNullOrEmpty())
                    {
                        await DesktopClient.ShowMessageBoxAsync("No Items Remaining", "All items have been collected for this Work Ticket.");
                    }
                    else
                    {
                        await DesktopClient.ShowMessageBoxAsync("No Items Remaining", string.Format("All items have been collected for this Work Ticket that match your filter '{0}'.", strFilter));
                    }
                    return;
                }

                u = await DesktopClient.ShowLookupAsync<dynamic>("Items Lookup", null, lookupSource);
                if (u != null)
                {
                    DesktopClient.SetInputText(u.ItemCode);
                    // A line picked from the ticket always starts as an issue on the ticket
                    // without scrap. The hidden line key then chooses the exact order line.
                    DesktopClient.CurrentApplication.IsScrapSelected = false;
                    _NonWTItem = false;
                    await ItemProceedAsync(u.HIDEME_LineKey);
                }
                else
                {
                    DesktopClient.ActivateInputFor(CurrentField);
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsage.ItemLookupAsync", string.Format("Error raised: {0}", ex.Message));
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Offers the fixed ISSUE and RETURN list. A pick goes through TranTypeProceedAsync, and
        /// cancelling clears the input.
        /// </summary>
        public override async Task TranTypeLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                var lookupSource = from r in _TransactionType
                                    select new
                                    {
                                        Type = r,
                                    };

                dynamic u = await DesktopClient.ShowLookupAsync<dynamic>("Transaction Type Lookup", null, lookupSource.ToSortedBindingList());

                if (u != null)
                {
                    DesktopClient.SetInputText(u.Type);
                    await TranTypeProceedAsync();
                }
                else
                {
                    DesktopClient.SetInputText(string.Empty);
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsage - TranTypeLookupAsync", string.Format("Error raised: {0}", ex.Message));
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
            }
        }

        public override async Task TranTypeProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                // The input is upper-cased and must equal a list entry exactly, so "return" is
                // accepted and "ret" is rejected.
                string tranType = _TransactionType.FirstOrDefault(t => t.Equals(DesktopClient.activeTextBox.Text.Trim().ToUpper()));

                if (!tranType.IsNullOrEmpty())
                {
                    CurrentField.Value = tranType;
                    // Any type other than the first entry, ISSUE, marks the session as a return.
                    _UseReturnTransaction = !tranType.Equals(_TransactionType.First());
                    DesktopClient.PlaySuccess();

                    // Chargeable parts (UDF_1 equal to "Y", ignoring case, on a profile that
                    // allows them) go to the price prompt. Everything else re-runs the warehouse
                    // step, so the later prompts follow the new type.
                    if (DeviceSettings.CurrentProfile.HasPartsUsageAllowChargeableParts && _currentItem.UDF_1.NullToEmptyString().ToUpper().Equals("Y"))
                    {
                        SetInputToPrice();
                    }
                    else
                    {
                        await SetInputAfterItem();
                    }
                }
                else
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Please select or type valid Transaction Type.");
                    CurrentField.Value = string.Empty;
                }

            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsage - TranTypeProceedAsync", string.Format("Error raised: {0}", ex.Message));
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
            }
        }

        public override async Task PriceProceedAsync()
        {
            DesktopClient.Announce();

            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                CurrentField.Value = DesktopClient.activeTextBox.Text.Trim();

                decimal price;
                // A failed parse leaves price at 0, so non-numeric text, zero and negative values
                // are all rejected by the check below. For example, "12.50" passes and "abc" does
                // not.
                decimal.TryParse(CurrentField.Value.ToString(), out price);

                if (price <= 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Not a valid price.");
                    DesktopClient.ActivateInputFor(priceField);
                    return;
                }

                DesktopClient.PlaySuccess();
                // The price is stored as a decimal on the field, and every post reads it from
                // priceField when the item is chargeable.
                CurrentField.ValueAsDecimal = price;

                await SetInputAfterItem();
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsage - PriceProceedAsync", string.Format("Error raised: {0}", ex.Message));
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
            }
        }

        public override async Task WarehouseLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                string strFilter = DesktopClient.activeTextBox.FilterText.Trim();

                // A filter of exactly three characters, the warehouse field's MaxLength, is
                // treated as no filter, so the whole list appears. A shorter filter narrows by
                // case-sensitive substring.
                if (!strFilter.IsNullOrEmpty() && strFilter.Length == 3)
                {
                    strFilter = "";
                }

                var source = from s in DeviceSettings.UserWarehouses
                             select new
                             {
                                 Warehouse = s.ERPCode,
                                 Description = s.Description
                             };

                var w = await DesktopClient.ShowLookupAsync<dynamic>("Warehouse Lookup", null, source.Where(x => x.Warehouse.Contains(strFilter)).ToSortedBindingList());

                if (w != null)
                {
                    DesktopClient.SetInputText(w.Warehouse);
                    await WarehouseProceedAsync();
                }
                else
                {
                    DesktopClient.SetInputText(string.Empty);
                }

            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsage - WarehouseLookupAsync", string.Format("Error raised: {0}", ex.Message));
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
            }
        }

        public override async Task WarehouseProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                // The typed code must exactly match the ERPCode of one of the user's warehouses.
                var found = DeviceSettings.UserWarehouses.FirstOrDefault(w => w.ERPCode == DesktopClient.activeTextBox.Text.Trim());
                if (found != null)
                {
                    // When the profile check fails, the warehouse value is cleared and focus goes
                    // back to the item prompt instead of staying here.
                    bool CanContinue = await IsWarehouseAllowedForProfileAsync(found.ERPCode.NullToEmptyString(), ExtensionMethod.TransactionCode.PartsUsage);
                    if (!CanContinue)
                    {
                        CurrentField.Value = string.Empty;
                        DesktopClient.ActivateInputFor(itemNumberField);
                        return;
                    }

                    DesktopClient.PlaySuccess();

                    CurrentField.Value = DeviceSettings.CurrentWarehouseCode = DesktopClient.GetInputText().Trim();

                    // UseMultiBin follows the chosen warehouse. The displayed text is "CODE | (MB)
                    // Description" for multi-bin warehouses and "CODE | Description" otherwise.
                    UseMultiBin = found.IsMultiBin;
                    CurrentField.Text = string.Format("{0} | {1}{2}", found.ERPCode, (found.IsMultiBin ? "(MB) " : ""), found.Description);

                    // Single-bin warehouses ask the server for the item's quantity available and
                    // store it both in QtyOH and on the line. Multi-bin warehouses leave that to
                    // bin validation.
                    if (!UseMultiBin)
                    {
                        ResponseSet oResponse = await GetItemWarehouseQtyAvailableAsync();
                        if (oResponse == null)
                        {
                            await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while retrieveng available quantity for item.");
                            CurrentField.Value = string.Empty;
                            return;
                        }

                        if (!oResponse.ErrorDescription.IsNullOrEmpty())
                        {
                            await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription);
                            CurrentField.Value = string.Empty;
                            return;
                        }

                        DesktopClient.PlaySuccess();
                        QtyOH = _currentItem.QuantityAvailable = oResponse.DecimalValue;
                    }

                    // Continues the chain to the bin or later prompts, then activates whatever
                    // field that chain left current.
                    SetInputAfterWarehouse();
                    DesktopClient.ActivateInputFor(CurrentField);
                }
                else
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Please select or type valid warehouse that you have access to.");
                }

            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsage - WarehouseProceed", string.Format("Error raised: {0}", ex.Message));
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
            }
        }

        public override async Task BinLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                string strFilter = DesktopClient.activeTextBox.FilterText.Trim();

                // GetBinLookupAsync catches its own exceptions and returns an empty list. A null
                // result here comes from the JSON call itself.
                Lookup<BinLookupMicro> oResponse = await GetBinLookupAsync();

                if (oResponse == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while loading Bin numbers.");
                    return;
                }

                if (oResponse.ErrorDescription != null && !string.IsNullOrEmpty(oResponse.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription);
                    return;
                }

                // Quantity on hand is shown in the current unit: QtyOnHand 36 with
                // ConversionFactor 12 shows 3.
                var source = from s in oResponse.RecordList
                             select new
                             {
                                 Bin = s.BinID,
                                 Display = string.Format("Qty Avail: {0}", (s.QtyOnHand / _CurrentUOM.ConversionFactor).ToString(DeviceSettings.DigitPattern))
                             };

                var filteredSource = from i in source
                                     where i.Bin.ContainsOrStartsWith(strFilter)
                                     select i;

                dynamic u = await DesktopClient.ShowLookupAsync<dynamic>("Bin Lookup", null, filteredSource.ToSortedBindingList());

                if (u != null)
                {
                    DesktopClient.SetInputText(u.Bin);
                    await BinProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsageApplication.BinLookupAsync", string.Format("Error raised: {0}", ex.Message));
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
            }
        }

        public override async Task BinProceedAsync()
        {
            DesktopClient.Announce();

            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                // Validates the typed bin without a pallet check. The returned DecimalValue
                // becomes QtyOH for the quantity check.
                ResponseSet oResponse = await GetValidateBinResponseAsync(DesktopClient.GetInputText().Trim(), false);

                if (oResponse == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating Bin location.");
                    CurrentField.Value = string.Empty;
                    return;
                }

                if (oResponse.ErrorDescription != null && !string.IsNullOrEmpty(oResponse.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription);
                    CurrentField.Value = string.Empty;
                    return;
                }

                DesktopClient.PlaySuccess();

                // The trimmed bin is stored as CurrentBinCode, and later lot, pallet and post
                // requests send it.
                CurrentBinCode = CurrentField.Value = DesktopClient.GetInputText().Trim();
                DesktopClient.SetInputText(CurrentBinCode);
                QtyOH = oResponse.DecimalValue;

                SetInputAfterBin();
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsage - BinProceedAsync", string.Format("Error raised: {0}", ex.Message));
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
            }
        }

        public override async Task PalletLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                // The pallet list filter uses the box's Text rather than FilterText, and matches
                // only case-sensitive prefixes.
                string strFilter = DesktopClient.activeTextBox.Text.Trim();

                Lookup<PalletLookup> oResponse = await GetPalletLookupAsync();

                if (oResponse == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while loading pallets.");
                    return;
                }

                if (oResponse.ErrorDescription != null && !string.IsNullOrEmpty(oResponse.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription);
                    return;
                }

                var source = from s in oResponse.RecordList
                             select new
                             {
                                 PalletID = s.PalletID
                             };

                var filteredSource = from i in source
                                     where i.PalletID.StartsWith(strFilter)
                                     select i;

                dynamic u = await DesktopClient.ShowLookupAsync<dynamic>("Pallet Lookup", null, filteredSource.ToSortedBindingList());

                if (u != null)
                {
                    DesktopClient.SetInputText(u.PalletID);
                    await PalletProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsageApplication.PalletLookupAsync", string.Format("Error raised: {0}", ex.Message));
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
            }
        }

        public override async Task PalletProceedAsync()
        {
            DesktopClient.Announce();

            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                DesktopClient.Announce();

                string strInputValue = DesktopClient.GetInputText().Trim();

                // An empty pallet means working without one. The bin is validated again with
                // skipPallet true to get its quantity, CurrentPallet is cleared, and the flow
                // moves on to the lot, serial or quantity prompt.
                if (strInputValue.IsNullOrEmpty())
                {
                    CurrentField.Value = strInputValue;
                    CurrentPallet = null;

                    ResponseSet response = await GetValidateBinResponseAsync(CurrentBinCode, true);

                    if (response == null)
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while retrieveng Bin quantity.");
                        CurrentField.Value = string.Empty;
                        return;
                    }

                    if (!response.ErrorDescription.IsNullOrEmpty())
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", response.ErrorDescription);
                        CurrentField.Value = string.Empty;
                        return;
                    }

                    DesktopClient.PlaySuccess();
                    QtyOH = response.DecimalValue;

                    SetInputAfterPallet();

                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                    return;
                }

                // The server can reject a pallet with error text, or with BooleanValue false and
                // no text. Both cases clear the field.
                ResponseSet oResponse = await ValidatePalletAsync(strInputValue);

                if (oResponse == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating pallet.");
                    CurrentField.Value = string.Empty;
                    return;
                }

                if (!oResponse.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription);
                    CurrentField.Value = string.Empty;
                    return;
                }

                if (!oResponse.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Invalid Pallet.");
                    CurrentField.Value = string.Empty;
                    return;
                }

                CurrentField.Value = strInputValue;
                // Only the pallet ID is kept. Lot requests, print data and the PalletID posted on
                // multi-bin pallet profiles read it from here.
                CurrentPallet = new PalletInfoSet() { PalletID = strInputValue };
                QtyOH = oResponse.DecimalValue;

                SetInputAfterPallet();

                DesktopClient.ActivateInputFor(CurrentField.Name, "");
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsage - PalletProceedAsync", string.Format("Error raised: {0}", ex.Message));
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Offers lots or serials for the current item, bin and pallet. Valuations containing "5"
        /// take the lot branch and everything else the serial branch. A pick goes through
        /// LotProceedAsync or SerialProceedAsync.
        /// </summary>
        public override async Task LotSerialLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                string strFilter = DesktopClient.activeTextBox.FilterText.Trim();

                Lookup<LotSnLookup> oResponse = await GetLotSerialLookupAsync();

                if (oResponse == null)
                {
                    // The failure message is chosen by the same valuation test that picks the
                    // branch below.
                    if (_currentItem.Valuation.Contains("5"))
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

                if (oResponse.ErrorDescription != null && !string.IsNullOrEmpty(oResponse.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription);
                    CurrentField.Value = string.Empty;
                    return;
                }

                // Lot quantities are divided by the current unit's conversion factor, while serial
                // quantities are shown raw.
                if (_currentItem.Valuation.Contains("5"))
                {
                    var source = from s in oResponse.RecordList
                                    select new
                                    {
                                        LotNo = s.LotSerialNo,
                                        Display = string.Format("Qty Avail: {0}", (s.QtyOnHand / _CurrentUOM.ConversionFactor).ToString(DeviceSettings.DigitPattern))
                                    };

                    var filteredSource = from i in source
                                            where i.LotNo.ContainsOrStartsWith(strFilter)
                                            select i;

                    var u = await DesktopClient.ShowLookupAsync<dynamic>("Lot", null, filteredSource.ToSortedBindingList());

                    // Cancelling the lot list also clears the field value. Cancelling the serial
                    // list below only reactivates the input.
                    if (u == null)
                    {
                        DesktopClient.ActivateInputFor(CurrentField.Name, "");
                        CurrentField.Value = string.Empty;
                        return;
                    }

                    DesktopClient.SetInputText(u.LotNo.Trim());
                    await LotProceedAsync();
                }
                else
                {
                    var source = from s in oResponse.RecordList
                                    select new
                                    {
                                        SerialNo = s.LotSerialNo,
                                        Display = string.Format("Qty Avail: {0}", s.QtyOnHand.ToString(DeviceSettings.DigitPattern))
                                    };

                    var filteredSource = from i in source
                                            where i.SerialNo.ContainsOrStartsWith(strFilter)
                                            select i;

                    dynamic u = await DesktopClient.ShowLookupAsync<dynamic>("Serial", null, filteredSource.ToSortedBindingList());

                    if (u == null)
                    {
                        DesktopClient.ActivateInputFor(CurrentField.Name, "");
                        return;
                    }

                    DesktopClient.SetInputText(u.SerialNo.Trim());
                    await SerialProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("ItemInquiryLite - LotSerialLookup", string.Format("Error raised: {0}", ex.Message));
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
            }
        }

        public override async Task LotProceedAsync()
        {
            DesktopClient.Announce();

            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                CurrentField.Value = DesktopClient.activeTextBox.Text.Trim();

                // Skip quantity on hand validation on Return transaction  
                if (_UseReturnTransaction)
                {
                    QtyOH = 0;
                }
                else
                {
                    ResponseSet response = await GetValidateLotSerialResponseAsync(DesktopClient.activeTextBox.Text.Trim());

                    if (response == null)
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating Lot number.");
                        return;
                    }

                    if (response.ErrorDescription != null && !string.IsNullOrEmpty(response.ErrorDescription))
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", response.ErrorDescription);
                        return;
                    }

                    // For issues, the lot's on-hand quantity from the server replaces QtyOH.
                    QtyOH = response.DecimalValue;
                }

                DesktopClient.PlaySuccess();
                CurrentLotCode = CurrentField.Value;
                // After a lot, the quantity prompt always comes next. The quantity fields are
                // refreshed before it is activated.
                CurrentField = qtyField;
                DisplayQuantities();
                SetQuantityForScanEach(_currentItem.ItemCode);
                DesktopClient.ActivateInputFor(CurrentField.Name, "");

                // In scan-each mode this enters a quantity of 1 and posts it at once, so each lot
                // scan issues one unit.
                SetQuantityForScanEachItem();
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsage - LotProceed", string.Format("Error raised: {0}", ex.Message));
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Checks the entered quantity against the stock on hand and the remaining line quantity,
        /// may turn a negative issue into a return, then posts the line one or more times. On
        /// success it caches print data, goes to the next prompt and prints when set to.
        /// </summary>
        public override async Task QuantityProceedAsync()
        {
            DesktopClient.Announce();

            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                CurrentField.Value = DesktopClient.activeTextBox.Text;
                // Decides how many identical posts the loop below makes. It also multiplies the
                // quantity used in the available-stock check.
                int iNumOfCalls = GetNumberOfPopulateCalls();

                bool valid = await QtyProceed(_currentItem, ShowsScanEach, DeviceSettings.CurrentProfile.HasPartsUsageAllowNegativeIssue);
                if (!valid) { return; }

                // In scan-each mode the quantity is always 1 and the typed text is not parsed.
                decimal iOrigQty = 1;
                if (!ScanEach && !decimal.TryParse(CurrentField.Value.ToString(), out iOrigQty))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Not a valid quantity.");
                    DesktopClient.ActivateInputFor(qtyField);
                    return;
                }

                // Converts to stock units for the check. 2 entered with ConversionFactor 12 and
                // one call gives 24, so QtyOH 20 is rejected, with the available quantity shown as
                // 20/12 through DigitPattern.
                decimal iValQty = iOrigQty * _CurrentUOM.ConversionFactor * iNumOfCalls;
                decimal iQtyOH = QtyOH / _CurrentUOM.ConversionFactor;

                // Available stock is enforced only for items with a valuation and only for issues.
                // Returns and items without a valuation pass.
                if (QtyOH < iValQty && !_currentItem.Valuation.IsNullOrEmpty() && _UseReturnTransaction == false)
                {
                    await DesktopClient.ShowMessageBoxAsync(Title, string.Format("Quantity {0} exceeds quantity available {1}.", iOrigQty.ToString(DeviceSettings.DigitPattern),
                        iQtyOH.ToString(DeviceSettings.DigitPattern)));
                    DesktopClient.ActivateInputFor(qtyField);
                    return;
                }

                // Remaining is in line units and is compared with the unconverted entry. Ordered
                // 10, backordered 0 and shipped 8 leave 2, so entering 3 trips the check. Returns,
                // off-ticket items and scrap skip it, and the profile decides whether to confirm
                // or block.
                decimal remQty = _currentItem.QuantityOrdered - _currentItem.QuantityBackOrdered - _currentItem.QuantityShipped;
                if ((remQty < iOrigQty) && (!_UseReturnTransaction) && (!_NonWTItem) && (!IsScrapSelected))
                {
                    if (DeviceSettings.CurrentProfile.HasPartsUsageAllowExceedQuantityRequired)
                    {
                        if (await DesktopClient.ShowMessageBoxAsync(Title, string.Format("Quantity {0} exceeds quantity remaining {1}. Continue?", iOrigQty.ToString(DeviceSettings.DigitPattern), remQty.ToString(DeviceSettings.DigitPattern)), true) == DialogResult.No)
                        {
                            DesktopClient.ActivateInputFor(qtyField);
                            return;
                        }
                    }
                    else
                    {
                        await DesktopClient.ShowMessageBoxAsync(Title, string.Format("Quantity {0} exceeds quantity remaining {1}.", iOrigQty.ToString(DeviceSettings.DigitPattern), remQty.ToString(DeviceSettings.DigitPattern)));
                        DesktopClient.ActivateInputFor(qtyField);
                        return;
                    }                    
                }
                
                // A negative issue on a profile that allows one becomes a return once confirmed.
                // The TranType field is set to RETURN and both quantities are made positive.
                // Declining clears the quantity and keeps the issue.
                if (DeviceSettings.CurrentProfile.HasPartsUsageAllowNegativeIssue && iValQty < 0 && _UseReturnTransaction == false)
                {
                    if (await DesktopClient.ShowMessageBoxAsync(Title, "Do you want to perform Return transaction?", true) == DialogResult.No)
                    {
                        DesktopClient.ActivateInputFor(qtyField);
                        CurrentField.Value = string.Empty;
                        _UseReturnTransaction = false;
                        return;
                    }
                    else
                    {
                        GetField("TranType").Value = _TransactionType[1];
                        _UseReturnTransaction = true;
                        iOrigQty = Math.Abs(iOrigQty);
                        iValQty = Math.Abs(iValQty);
                    }
                }

                // The field shows the final quantity, already made positive if the transaction
                // turned into a return.
                CurrentField.Value = iOrigQty.ToString();
                ResponseSet oResponse = new ResponseSet();
                // Each call posts the same payload, and only the last response is checked below.
                for (int i = 0; i < iNumOfCalls; i++)
                {
                    // Posts are made only when ConnectItVersion is at least 16.0602 or the app is
                    // not in live mode. Otherwise the empty ResponseSet created above is what the
                    // checks see.
                    if (DesktopClient.ConnectItVersion() >= 16.0602 || !DesktopClient.AppHeaderModel.IsLiveMode)
                    {
                        // The UOM sent is the standard unit. Scan-each posts plus or minus one
                        // ConversionFactor, and other posts go through GetPopulateQty. PalletID is
                        // sent only for pallet-enabled multi-bin work, Price only for chargeable
                        // items, and IsScrap as "Y" or "N".
                        PopulatePartsUsageItem oPopPartsUsageItem = new PopulatePartsUsageItem()
                        {
                            MasUserID = DeviceSettings.CurrentUser.UserCode,
                            DeviceID = DeviceSettings.DeviceId,
                            WarehouseCode = DeviceSettings.CurrentWarehouseCode,
                            ItemCode = _currentItem.ItemCode,
                            LineKey = LineKey,
                            Valuation = _currentItem.Valuation,                            
                            UOM = StandardUOM,
                            Qty = ScanEach ? _UseReturnTransaction ? -_CurrentUOM.ConversionFactor : _CurrentUOM.ConversionFactor : GetPopulateQty(iValQty),
                            BinLocation = CurrentBinCode,
                            Lotsn = CurrentLotCode,
                            CompanyCode = DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(),
                            AccumulateQty = false,
                            BatchComment = CurrentBatchComment,
                            SONumber = _workTicket.SalesOrderNo,
                            WTNumber = _workTicket.WTNumber,
                            WTStep = _workTicket.WTStep,
                            EnableAutoSend = DeviceSettings.CurrentProfile.HasPartsUsageAutoSend,
                            EmployeeNumber = CurrentEmployee == null ? string.Empty : CurrentEmployee.ToString(),                            
                            PalletID = DeviceSettings.CurrentProfile.HasPartsUsageAllowUsePallets && UseMultiBin ? palletField.Value.NullToEmptyString() : string.Empty,
                            Price = DeviceSettings.CurrentProfile.HasPartsUsageAllowChargeableParts && _currentItem.UDF_1.NullToEmptyString().ToUpper().Equals("Y") ? priceField.ValueAsDecimal : 0,
                            IsScrap = DesktopClient.CurrentApplication.IsScrapSelected ? "Y" : "N"
                        };

                    oResponse = await DesktopClient.PostJsonResponseSetAsync(string.Format("Populate/PostPopulatePartsUsageTransaction?companyCode={0}&appModule={1}",
                        DeviceSettings.CurrentCompanyCode, DeviceSettings.CurrentCompany.ApplicationModule), oPopPartsUsageItem, "Writing collected data..");
                    }
                }

                // A null response and BooleanValue false both stop the step before local counts or
                // print data change.
                if (oResponse == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while collecting data.");
                    DesktopClient.UnlockScreen();
                    return;
                }

                if (!oResponse.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription);
                    DesktopClient.UnlockScreen();
                    return;
                }

                DesktopClient.PlaySuccess();

                // The server returns the line's running scanned quantity, which replaces the local
                // value.
                _currentItem.QtyScanned = oResponse.DecimalValue;

                // Print data gets the lot only for lot-tracked items (valuation containing "5").
                // Other items print with an empty lot or serial.
                AddPrintDataToCache(CurrentItem.Valuation.Contains("5") ? CurrentLotCode : string.Empty);

                await QuantitySerialProceedAsync(_currentItem);

                // Printing starts automatically only for the Auto and Prompt methods. Manual
                // printing waits for the print action.
                if (DeviceSettings.PrinterConfig.PrintMethod == DataAccess.PrintConfig.LabelPrintMethod.Auto || DeviceSettings.PrinterConfig.PrintMethod == DataAccess.PrintConfig.LabelPrintMethod.Prompt)
                    await DoPrintAsync();
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsage - QuantityProceed", string.Format("Error raised: {0}", ex.Message));
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Issues or returns one serial at a time. It checks the remaining quantity, validates the
        /// serial, posts it, and updates QtyOH and the line's counts locally, so consecutive scans
        /// respect the limits without reloading.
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

                // A serial is always one unit: 1 for an issue and -1 for a return.
                decimal iQty = _UseReturnTransaction ? -1 : 1;

                if (!IsScrapSelected)
                {
                    // Ordered 5, backordered 0 and shipped 5 leave 0, so another issue either asks
                    // for confirmation or is blocked, depending on the profile. Scrap, returns and
                    // off-ticket items skip this check.
                    decimal remQty = (_currentItem.QuantityOrdered - _currentItem.QuantityBackOrdered - _currentItem.QuantityShipped);
                    if ((remQty < iQty) && (!_UseReturnTransaction) && (!_NonWTItem))
                    {
                        if (DeviceSettings.CurrentProfile.HasPartsUsageAllowExceedQuantityRequired)
                        {
                            if (await DesktopClient.ShowMessageBoxAsync(Title, string.Format("Quantity {0} exceeds quantity remaining {1}. Continue?", iQty.ToString(DeviceSettings.DigitPattern), remQty.ToString(DeviceSettings.DigitPattern)), true) == DialogResult.No)
                            {
                                CurrentField.Value = string.Empty;
                                return;
                            }
                        }
                        else
                        {
                            await DesktopClient.ShowMessageBoxAsync(Title, string.Format("Quantity {0} exceeds quantity remaining {1}.", iQty.ToString(DeviceSettings.DigitPattern), remQty.ToString(DeviceSettings.DigitPattern)));
                            CurrentField.Value = string.Empty;
                            return;
                        }
                    }
                }

                // For returns, GetValidateLotSerialResponseAsync switches to the return-specific
                // serial endpoint.
                ResponseSet oResponse = await GetValidateLotSerialResponseAsync(serial);

                if (oResponse == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating Serial number.");
                    CurrentField.Value = string.Empty;
                    return;
                }

                if (oResponse.ErrorDescription != null && !string.IsNullOrEmpty(oResponse.ErrorDescription))
                {
                    // Any server error whose text contains "duplicated" is replaced by a short
                    // message saying the serial already exists.
                    if (oResponse.ErrorDescription.Contains("duplicated"))
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", "Serial already exists!");
                    }
                    else
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription);
                    }
                    CurrentField.Value = string.Empty;
                    return;
                }

                CurrentSerial = CurrentField.Value;

                oResponse = new ResponseSet();
                if (DesktopClient.ConnectItVersion() >= 16.0602 || !DesktopClient.AppHeaderModel.IsLiveMode)
                {
                    // Unlike the quantity post, this one sends the current unit rather than the
                    // standard unit, and the serial number as Lotsn.
                    PopulatePartsUsageItem oPopAlternateItem = new PopulatePartsUsageItem()
                    {
                        MasUserID = DeviceSettings.CurrentUser.UserCode,
                        DeviceID = DeviceSettings.DeviceId,
                        WarehouseCode = DeviceSettings.CurrentWarehouseCode,
                        ItemCode = _currentItem.ItemCode,
                        Valuation = _currentItem.Valuation,
                        UOM = CurrentUOM,
                        Qty = iQty,
                        BinLocation = CurrentBinCode,
                        Lotsn = CurrentSerial,
                        CompanyCode = DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(),
                        AccumulateQty = false,
                        SONumber = _workTicket.SalesOrderNo,
                        WTNumber = _workTicket.WTNumber,
                        WTStep = _workTicket.WTStep,
                        LineKey = LineKey,
                        EnableAutoSend = DeviceSettings.CurrentProfile.HasPartsUsageAutoSend,
                        EmployeeNumber = CurrentEmployee == null ? string.Empty : CurrentEmployee.ToString(),                        
                        PalletID = DeviceSettings.CurrentProfile.HasPartsUsageAllowUsePallets && UseMultiBin ? palletField.Value.NullToEmptyString() : string.Empty,
                        Price = DeviceSettings.CurrentProfile.HasPartsUsageAllowChargeableParts && _currentItem.UDF_1.NullToEmptyString().ToUpper().Equals("Y") ? priceField.ValueAsDecimal : 0,
                        IsScrap = DesktopClient.CurrentApplication.IsScrapSelected ? "Y" : "N"
                    };

                    oResponse = await DesktopClient.PostJsonResponseSetAsync(string.Format("Populate/PostPopulatePartsUsageTransaction?companyCode={0}&appModule={1}",
                        DeviceSettings.CurrentCompanyCode, DeviceSettings.CurrentCompany.ApplicationModule), oPopAlternateItem, "Writing collected data..");
                }

                if (oResponse == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while collecting data.");
                    DesktopClient.UnlockScreen();
                    CurrentField.Value = string.Empty;
                    return;
                }

                if (oResponse.ErrorDescription != null && !string.IsNullOrEmpty(oResponse.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription);
                    CurrentField.Value = string.Empty;
                    return;
                }

                // The server can reject a post with BooleanValue false and no error text, which is
                // checked separately from the error text above.
                if (!oResponse.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription);
                    DesktopClient.UnlockScreen();
                    CurrentField.Value = string.Empty;
                    return;
                }

                DesktopClient.PlaySuccess();

                // Subtracting -1 on a return adds the unit back to QtyOH. Scrap posts leave the
                // line's shipped and scanned counts unchanged.
                QtyOH -= iQty;
                if (!IsScrapSelected)
                {
                    _currentItem.QtyScanned = oResponse.DecimalValue;
                    // Increasing QuantityShipped here is what lets IsItemCompleted detect, after
                    // the last serial, that the line is done.
                    _currentItem.QuantityShipped += iQty;
                }

                AddPrintDataToCache(CurrentSerial);

                await QuantitySerialProceedAsync(_currentItem);

                if (DeviceSettings.PrinterConfig.PrintMethod == DataAccess.PrintConfig.LabelPrintMethod.Auto || DeviceSettings.PrinterConfig.PrintMethod == DataAccess.PrintConfig.LabelPrintMethod.Prompt)
                    await DoPrintAsync();
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsage - SerialProceed", string.Format("Error raised: {0}", ex.Message));
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
            }
        }

        /// <summary>
        /// Chooses the prompt after a successful post. Outside scan-each mode it goes back to the
        /// item prompt, except that serial items stay on the serial prompt until the line is
        /// complete. In scan-each mode it either returns to item scanning or stays on quantity.
        /// </summary>
        public override async Task QuantitySerialProceedAsync(CurrentItemModel currentItem)
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                if (!DesktopClient.CurrentApplication.ScanEach)
                {
                    CurrentField.Visible = false;
                    DesktopClient.activeTextBox.Text = "";
                    // The branches are tested in order (lot, then serial, then bin), so a lot item
                    // with a bin still takes the lot branch and clears only the lot.
                    if (CurrentLotCode.Length > 0)
                    {
                        CurrentLotCode = "";
                        CurrentField = GetField("Item");
                        CurrentField.Value = "";
                        AdjustVisibleFields(CurrentField.Name);
                        DesktopClient.ActivateInputFor(CurrentField.Name, "");
                    }
                    else if (CurrentSerial.NullToEmptyString().Length > 0)
                    {
                        // Counts each serial and stays on the serial prompt. With ordered 5 and 5
                        // shipped, IsItemCompleted returns true and the flow goes back to the item
                        // prompt.
                        QtyScanned++;
                        GetField("QtyScanned").Value = QtyScanned.ToString(DeviceSettings.DigitPattern);
                        CurrentField.Value = "";
                        DisplayQuantities();

                        if (IsItemCompleted())
                        {
                            CurrentField = GetField("Item");
                            CurrentField.Value = "";
                            AdjustVisibleFields(CurrentField.Name);
                        }

                        DesktopClient.ActivateInputFor(CurrentField.Name, "");
                    }
                    else if (CurrentBinCode.NullToEmptyString().Length > 0)
                    {
                        CurrentBinCode = "";
                        CurrentField = GetField("Item");
                        CurrentField.Value = "";
                        AdjustVisibleFields(CurrentField.Name);
                        DesktopClient.ActivateInputFor(CurrentField.Name, "");
                    }
                    else
                    {
                        CurrentField = GetField("Item");
                        CurrentField.Value = "";
                        AdjustVisibleFields(CurrentField.Name);
                        DesktopClient.ActivateInputFor(CurrentField.Name, "");
                    }
                    return;
                }

                CurrentField.Value = "";
                // Scan-each-item mode, or serial items while scan-each is on, count the unit and
                // go back to item scanning. Otherwise the quantity prompt stays current and shows
                // the scanned count.
                if (ScanEachItem || (currentItem.Valuation.Contains("6") && ScanEach))
                {
                    QtyScanned++;
                    GetField("QtyScanned").Value = QtyScanned.ToString(DeviceSettings.DigitPattern);
                    GetField("QtyScanned").Visible = true;
                    CurrentField = GetField("Item");
                    AdjustVisibleFields("Item");
                    CurrentField.Value = "";
                }
                else
                {
                    CurrentField = GetField("Quantity");
                    if (Fields.Any(f => f.Name.Equals("QtyScanned")))
                    {
                        GetField("QtyScanned").Visible = ScanEach;
                        GetField("QtyScanned").Value = QtyScanned.ToString(DeviceSettings.DigitPattern);
                        DisplayQuantities();
                    }
                }

                DesktopClient.ActivateInputFor(CurrentField.Name, "");
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsage - QuantitySerialProceedAsync", string.Format("Error raised: {0}", ex.Message));
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
            }
        }

        public override async Task PostAsync()
        {
            // Declining clears the current input and keeps the operator on the same prompt,
            // without contacting the server.
            var iResult = await DesktopClient.ShowMessageBoxAsync("Confirmation", "Do you want to submit the data you have collected to the server?", true);

            if (iResult == DialogResult.No)
            {
                DesktopClient.ActivateInputFor(CurrentField.Name, "");
                CurrentField.Value = string.Empty;
                DesktopClient.SetInputText(string.Empty);
                return;
            }

            // Sends a GET to PostUrl. BooleanValue false shows the server's message, Int32Value
            // above zero leads to the transaction status check, and zero means nothing was
            // collected.
            ResponseSet oResponse = await DesktopClient.GetJsonAsync<ResponseSet>(PostUrl);

            if (oResponse != null)
            {
                if (!oResponse.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Server Error", string.Format("The server returned this message while trying to submit your collected data:\n{0}", oResponse.ErrorDescription));
                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                }
                else if (oResponse.Int32Value > 0)
                {
                    await CheckTranStatus(ExtensionMethod.TransactionCode.PartsUsage, "Collected data was sent to be imported. Press OK to continue or Results to see order status.");
                }
                else
                {
                    await DesktopClient.ShowMessageBoxAsync("No Data", "You must specify " + DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + " before submitting to the server.");
                }
            }

            // After any answer from the server, including none, the flow returns to the work
            // ticket prompt with empty input.
            AdjustVisibleFields("WorkTicket");
            DesktopClient.ActivateInputFor("WorkTicket", "");
            CurrentField.Value = string.Empty;
            DesktopClient.SetInputText(string.Empty);
        }

        public override async Task OpenReviewAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                CurrentField.Value = "";
                DesktopClient.activeTextBox.Text = "";

                // Opens the registered companion application for this screen and passes the
                // current work ticket's ToString form to it.
                DesktopClient.RunApplication(DesktopClient.RegisterReviewApp("PartsUsageReview"), false, _workTicket.ToString());
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsageApplication - OpenReviewAsync", string.Format("Error raised: {0}", ex.Message));
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
            }
        }

        public override async Task DoPrintAsync()
        {
            // With no cached print data, manual-print profiles are asked whether to turn printing
            // off, by setting the method to NotDefined. Other profiles are just told there is
            // nothing to print.
            if(this.ITPrintData == null && DeviceSettings.PrinterConfig.PrintMethod == DataAccess.PrintConfig.LabelPrintMethod.Manual)
            {
                if (await DesktopClient.ShowMessageBoxAsync("Print", "Would you like to turn off manual printing?", true) == DialogResult.Yes)
                    DeviceSettings.PrinterConfig.PrintMethod = DataAccess.PrintConfig.LabelPrintMethod.NotDefined;
            }
            else if (this.ITPrintData == null)
            {
                await DesktopClient.ShowMessageBoxAsync("Print", "There is no data to print.");
            }
            else
            {
                bool isPrintDataSet = false;

                if (this.PrintFactory != null)
                    isPrintDataSet = await this.PrintFactory.SetPrintData((int)PrintTransType.INV, this.ITPrintData);

                // Prints directly only when the data was accepted, the factory auto-approves and
                // the method is Auto. A null PrintFactory leaves isPrintDataSet false, so the
                // factory is never read and the prepare screen opens instead.
                if (isPrintDataSet && this.PrintFactory.AutoApproved && DeviceSettings.PrinterConfig.PrintMethod == DataAccess.PrintConfig.LabelPrintMethod.Auto)
                {
                    this.PrintFactory.PrintExecute();
                    DesktopClient.ActivateInputFor(this.CurrentField);
                }

                else
                {
                    // The handler removes itself when the print screen closes, so each prepare
                    // screen adds exactly one subscription.
                    DesktopClient.OnPrintApplicationClosing += DesktopClient_OnPrintApplicationClosing;
                    DesktopClient.ShowPrintPrepare();
                }
            }
        }

        /// <summary>
        /// Converts the validated quantity into what is posted. Without a successfully parsed GS1
        /// barcode it uses PopulateConversion, which SetInputAfterVerifyItem sets to 1, so 24 posts
        /// as 24. A GS1 quantity of 3 with ConversionFactor 12 posts 36. Returns on negative-issue
        /// profiles are made negative.
        /// </summary>
        public override decimal GetPopulateQty(decimal scannedQty)
        {
            decimal iQty = scannedQty;
            if (GS1Barcode == null || !GS1Barcode.ParseStatusOK)
            {
                // In scan-each mode the quantity passed in is ignored and one PopulateConversion
                // is posted.
                iQty = ScanEach ? _CurrentUOM.PopulateConversion : scannedQty * _CurrentUOM.PopulateConversion;
            }
            else if (GS1Barcode.Quantity == 0)
            {
                iQty = scannedQty * _CurrentUOM.ConversionFactor;
            }
            else
            {
                iQty = GS1Barcode.Quantity * _CurrentUOM.ConversionFactor;
            }

            // Negates only positive values, so a quantity that is already negative keeps its sign.
            if (DeviceSettings.CurrentProfile.HasPartsUsageAllowNegativeIssue && _UseReturnTransaction && iQty > 0)
            {
                iQty = -iQty;
            }

            // The posted quantity is also stored for printing, and AddPrintDataToCache copies it
            // onto the label data.
            CurrentItem.QtyToPrint = iQty;
            return iQty;
        }



        private void CreateInputFields()
        {
            // Employee Number
            employeeField = new Field()
            {
                Name = "EmployeeNum",
                ReadOnly = false,
                Visible = true,
                Label = "Employee",
                Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, EmployeeNoProceed),
                    DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupEmployeeNumber, EmployeeNoLookup),
                    new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)
                }
            };

            // Work Ticket
            workTicketField = new Field(new EventHandler(ShowImage))
            {
                Name = "WorkTicket",
                Visible = false,
                Label = DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel,
                ReadOnly = false,
                Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, WorkTicketProceed),
                    DesktopClient.CreateLookupAction(true, WorkTicketLookup),
                    DesktopClient.CreateSubmitAction(Post, DeviceSettings.CurrentProfile.HasPartsUsageEnableSendButton),
                    DesktopClient.CreatePrintAction(DeviceSettings.CurrentUser.MFProfile.HasPartsUsageAllowPrint && DeviceSettings.PrinterConfig.AllowINVPrint, PrintQuantity),
                    new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)
                }
            };

            // Item
            itemNumberField = new Field(new EventHandler(ShowImage))
            {
                Name = "Item",
                Visible = false,
                Label = "Item Number",
                ReadOnly = false,
                Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, ItemProceed),
                    DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupItemNumber, ItemLookup),
                    DesktopClient.CreateSubmitAction(Post, DeviceSettings.CurrentProfile.HasPartsUsageEnableSendButton),
                    DesktopClient.CreatePrintAction(DeviceSettings.CurrentUser.MFProfile.HasPartsUsageAllowPrint && DeviceSettings.PrinterConfig.AllowINVPrint, PrintQuantity),
                    new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard),
                    DesktopClient.CreateScanEachAction(ShowsScanEachOption, ToggleScanEachAtItemPrompt)
                },
                ContextActions = new List<FieldAction>()
                {
                    new FieldAction("Review", Resources.Review_btn, OpenReview)
                }
            };

            // Item Description
            itemDescriptionField = new Field()
            {
                Name = "ItemDescription",
                Visible = false,
                ReadOnly = true,
                Actions = new List<FieldAction>()
            };

            // Verify Item
            verifyItemField = new Field()
            {
                Name = "VerifyItem",
                Label = "Verify Item",
                Visible = false,
                ReadOnly = false,
                ReadString = "verify item",
                Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, VerifyItemProceed),
                    new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)
                }
            };

            // UOM
            uomField = new Field()
            {
                Name = "UOM",
                Label = "UOM",
                Visible = false,
                ReadOnly = true,
                ReadString = "unit of measure",
                Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, UOMProceed),
                    DesktopClient.CreateLookupAction(true, UOMLookup),
                }
            };

            // TranType
            tranTypeField = new Field()
            {
                Name = "TranType",
                Label = "Tran Type",
                Visible = false,
                ReadOnly = false,
                ReadString = "transaction type",
                Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, TranTypeProceed),
                    DesktopClient.CreateLookupAction(true, TranTypeLookup)

                }
            };

            // Price
            priceField = new Field()
            {
                Name = "Price",
                Label = "Price",
                Visible = false,
                ReadOnly = false,
                ReadString = "part price",
                AllowsEmpty = false,
                Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, PriceProceed),
                    new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)                    
                }
            };

            // Warehouse
            warehouseField = new Field()
            {
                Name = "Warehouse",
                ReadOnly = !DeviceSettings.CurrentProfile.HasPartsUsageAllowMultipleWarehouse,
                Visible = false,
                Label = "Warehouse",
                MaxLength = 3,
                NeedPadding0 = true,
                Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, WarehouseProceed),
                    DesktopClient.CreateLookupAction(true, WarehouseLookup),
                    new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)
                }
            };

            // Bin Location
            binLocationField = new Field()
            {
                Name = "Bin",
                Visible = false,
                ReadOnly = false,
                Label = "Bin",
                Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, BinProceed),
                    DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupBinNumber, BinLookup),
                    new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)
                }
            };

            // Pallet
            palletField = new Field()
            {
                Name = "PalletNo",
                Visible = false,
                ReadOnly = false,
                Label = "Pallet No",
                AllowsEmpty = true,
                ReadString = "pallet number",
                IsWidePrompt = true,
                MaxLength = DeviceSettings.CurrentCompany.PalletSetup?.PalletLength ?? 0,
                Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, PalletProceed),
                    DesktopClient.CreateLookupAction(true, PalletLookup),
                    new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)
                }
            };

            // Qty
            qtyField = new Field()
            {
                Name = "Quantity",
                Visible = false,
                ReadOnly = false,
                Label = "Quantity",
                Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, QuantityProceed),
                    new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard),                    
                    DesktopClient.CreateScrapAction(DeviceSettings.CurrentProfile.HasMakeToStockAllowScrap, ScrapChecked)
                }
            };

            // Qty Avail
            qtyAvailField = new Field()
            {
                Name = "QtyAvail",
                Visible = false,
                ReadOnly = true,
                Label = "Qty Avail",
                Actions = new List<FieldAction>()
            };

            // ReqIsd
            reqIssdQtyField = new Field()
            {
                Name = "ReqIssdQty",
                Visible = false,
                ReadOnly = true,
                Label = "QtyReq/QtyIssued",
                Actions = new List<FieldAction>()
            };

            // QtyRemain
            qtyRemainField = new Field()
            {
                Name = "QtyRemain",
                Visible = false,
                ReadOnly = true,
                Label = "Qty Remaining",
                Actions = new List<FieldAction>()
            };

            // Lot Number
            lotNumberField = new Field()
            {
                Name = "LotNumber",
                Visible = false,
                ReadOnly = false,
                Label = "Lot Number",
                Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, LotProceed),
                    DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupLotNumber, LotSerialLookup),
                    new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard),
                    DesktopClient.CreateScrapAction(DeviceSettings.CurrentProfile.HasMakeToStockAllowScrap, ScrapChecked)
                }
            };

            //Serial Number
            serialNumberField = new Field()
            {
                Name = "SerialNumber",
                Visible = false,
                ReadOnly = false,
                Label = "Serial Number",
                Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, SerialProceed),
                    DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupSerialNumber, LotSerialLookup),
                    DesktopClient.CreateSubmitAction(Post, DeviceSettings.CurrentProfile.HasPartsUsageEnableSendButton),
                    new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard),
                    DesktopClient.CreateScrapAction(DeviceSettings.CurrentProfile.HasMakeToStockAllowScrap, ScrapChecked)
                }

            };

            // Lists every prompt, all hidden except the first. The SetInputAfter chain, not this
            // order, decides which prompt comes next.
            Fields = new List<Field>()
            {
                employeeField,                
                workTicketField,
                itemNumberField,
                itemDescriptionField,                
                verifyItemField,
                uomField,
                tranTypeField,
                priceField,
                warehouseField,
                binLocationField,
                palletField,
                qtyAvailField,
                reqIssdQtyField,
                qtyRemainField,
                lotNumberField,
                serialNumberField,
                qtyField
            };

            if (!DeviceSettings.CurrentProfile.HasPartsUsagePromptEmployee)
            {
                // Without the employee prompt the work ticket field becomes the first entry, and
                // so the starting prompt.
                Fields.Remove(Fields[0]);
            }
            
            if (DeviceSettings.CurrentProfile.HasPartsUsageAllowNonWTItems)
            {
                // Profiles that allow off-ticket items get an extra Inventory context action on
                // the item prompt, which opens the item catalogue instead of the ticket's lines.
                itemNumberField.ContextActions.Add(new FieldAction("Inventory", Resources.barcode_laser, OpenInventoryLookup, "Inventory"));
            }

            if (!DeviceSettings.CurrentProfile.HasPartsUsageAllowReview)
            {
                // Profiles without that permission lose the context action with this name from
                // every field, which here is the item prompt's.
                Fields.ForEach(f => f.ContextActions.RemoveAll(a => a.Name.Equals("Review")));
            }

            // The session starts on the employee prompt, or on the work ticket when no employee is
            // asked for.
            CurrentField = Fields[0];
            CurrentField.Visible = true;
        }

        protected void VerifyItemProceed()
        {
            // Adapts the async step to the parameterless FieldAction callback. The task is not
            // awaited, and errors are handled by the async method's own catch.
            VerifyItemProceedAsync();
        }

        protected virtual async Task VerifyItemProceedAsync()
        {
            DesktopClient.Announce();

            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                CurrentField.Value = DesktopClient.activeTextBox.Text.Trim();

                // The expected scan is the profile's trimmed prefix followed by the item code,
                // compared exactly and case-sensitively. For example, prefix CM and item 12345
                // expect CM12345.
                string strInputValue = DeviceSettings.CurrentProfile.CertifiedMaterialIssuePrefix.Trim() + _currentItem.ItemCode;

                if (!CurrentField.Value.Equals(strInputValue))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Item is not verified. Please scan correct value.");
                    CurrentField.Value = string.Empty;
                    DesktopClient.ActivateInputFor(CurrentField);
                    return;
                }

                DesktopClient.PlaySuccess();
                CurrentField.Value = string.Empty;
                // After a good verification the prompt is hidden, and the flow goes on to the unit
                // of measure and transaction type setup.
                CurrentField.Visible = false;
                await SetInputAfterVerifyItem();
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsage - VerifyItemProceedAsync", string.Format("Error raised: {0}", ex.Message));
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
            }
        }

        private async Task<Lookup<BinLookupMicro>> GetBinLookupAsync()
        {
            // Starts from an empty list, and a thrown error is logged and this empty list
            // returned, so callers see no records rather than null.
            Lookup<BinLookupMicro> oResponse = new Lookup<BinLookupMicro>() { RecordList = new List<BinLookupMicro>() };
            try
            {
                // The request carries the sales order and line key, the return flag, and
                // allowPallets, which is true only on pallet-enabled profiles in a multi-bin
                // warehouse.
                oResponse = await DesktopClient.GetJsonAsync<Lookup<BinLookupMicro>>(string.Format("PartsUsage/BinLookup?companyCode={0}&warehouseCode={1}&itemCode={2}&workTicket={3}&lineKey={4}&appModule={5}&isReturnTransaction={6}&allowPallets={7}",
                                                                        DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(),
                                                                        DeviceSettings.CurrentWarehouseCode,
                                                                        _currentItem.ItemCode.ToUrlFriendly(),
                                                                        _workTicket.SalesOrderNo,
                                                                        _currentItem.LineKey,
                                                                        DeviceSettings.CurrentCompany.ApplicationModule,
                                                                        _UseReturnTransaction,
                                                                        DeviceSettings.CurrentProfile.HasPartsUsageAllowUsePallets && UseMultiBin), "Please wait. Loading Bin locations...");
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsage - GetBinLookupAsync", string.Format("Error raised: {0}", ex.Message));
            }

            return oResponse;
        }

        private async Task<ResponseSet> GetValidateBinResponseAsync(string binCode, bool skipPallet)
        {
            ResponseSet oResponse = new ResponseSet();
            try
            {
                // skipPallet true is used when no pallet was entered, so the bin's quantity is
                // returned without a pallet check. Errors are logged and an empty ResponseSet
                // returned.
                oResponse = await DesktopClient.GetJsonAsync<ResponseSet>(string.Format("PartsUsage/ValidateBin?warehouseCode={0}&itemCode={1}&binCode={2}&skipPallet={3}&companyCode={4}&workTicket={5}&lineKey={6}&appModule={7}&isReturnTransaction={8}",
                                                                        DeviceSettings.CurrentWarehouseCode,
                                                                        _currentItem.ItemCode.ToUrlFriendly(),
                                                                        binCode.ToUrlFriendly(),
                                                                        skipPallet,
                                                                        DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(),
                                                                        _workTicket.SalesOrderNo,
                                                                        _currentItem.LineKey,
                                                                        DeviceSettings.CurrentCompany.ApplicationModule,
                                                                        _UseReturnTransaction), "Please wait. Validating Bin...");
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsage - GetValidateBinResponseAsync", string.Format("Error raised: {0}", ex.Message));
            }

            return oResponse;
        }

        protected virtual void OpenInventoryLookup()
        {
            // Adapts the async inventory lookup to the FieldAction callback without awaiting it.
            OpenInventoryLookupAsync();
        }

        protected virtual async Task OpenInventoryLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                var stopwatch = Stopwatch.StartNew();
                DesktopClient.LockScreen("Loading... Please wait");

                string strFilter = DesktopClient.activeTextBox.FilterText.Trim();

                // Loads catalogue items for PartsUsage. The last argument is true when the profile
                // does not allow exceeding the required quantity.
                ItemBindingService _service = new ItemBindingService(strFilter, string.Empty, (int)ExtensionMethod.TransactionCode.PartsUsage, !DeviceSettings.CurrentProfile.HasPartsUsageAllowExceedQuantityRequired);

                await _service.LoadQueuedPages();

                DesktopClient.UnlockScreen();
                stopwatch.Stop();
                LogWriterClass.WriteLog("PartsUsageApplication-OpenInventoryLookupAsync", string.Format("Time to load items: {0}ms", stopwatch.ElapsedMilliseconds));

                ItemLookupMicro i = await DesktopClient.ShowBoundItemLookupAsync("Inventory Item Lookup", _service);

                if (i != null)
                {
                    DesktopClient.SetInputText(i.ItemCode);
                    // Anything chosen from the catalogue is marked as off the ticket before the
                    // item step runs, so GetLines4SOItem gets a blank work ticket.
                    _NonWTItem = true;
                    ItemProceed();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsageApplication - OpenInventoryLookupAsync", string.Format("Error raised: {0}", ex.Message));
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg);
            }
        }

        // -------------------------------------------------------------------
        private async Task SetInputAfterItem()
        {
            // The warehouse is fixed unless the profile allows several warehouses. Even then it is
            // read-only for keyless lines, unless the item code starts with "/".
            warehouseField.Visible = true;
            CurrentField = warehouseField;

            if (!DeviceSettings.CurrentProfile.HasPartsUsageAllowMultipleWarehouse)
            {
                CurrentField.ReadOnly = true;
            }
            else
            {
                CurrentField.ReadOnly = _currentItem.LineKey.IsNullOrEmpty() && !_currentItem.ItemCode.StartsWith("/");
            }

            // Default Warehouse
            if (_currentItem.WarehouseCode.IsNullOrEmpty())
            {
                CurrentField.Value = string.Empty;
            }
            else
            {
                // A known warehouse becomes DeviceSettings.CurrentWarehouse. The flow then goes
                // straight to the bin chain, with no server quantity refresh, so QtyOH keeps the
                // line's available quantity.
                var foundWhse = DeviceSettings.UserWarehouses.FirstOrDefault(w => w.ERPCode == _currentItem.WarehouseCode.Trim());
                if (foundWhse != null)
                {
                    bool CanContinue = await IsWarehouseAllowedForProfileAsync(foundWhse.ERPCode.NullToEmptyString(), ExtensionMethod.TransactionCode.PartsUsage);
                    if (!CanContinue)
                    {
                        CurrentField.Value = string.Empty;
                        DesktopClient.ActivateInputFor(itemNumberField);
                        return;
                    }

                    DeviceSettings.CurrentWarehouse = foundWhse;
                    CurrentField.Value = foundWhse.ERPCode;

                    UseMultiBin = foundWhse.IsMultiBin;
                    CurrentField.Text = string.Format("{0} | {1}{2}", foundWhse.ERPCode, (foundWhse.IsMultiBin ? "(MB) " : ""), foundWhse.Description);
                    SetInputAfterWarehouse();
                }
                else
                {
                    // An unknown warehouse is reported. Off-ticket lines return to an empty item
                    // prompt, while ticket lines stay on the warehouse prompt.
                    await DesktopClient.ShowMessageBoxAsync("Error", "Please select or type valid warehouse that you have access to.");
                    if (_currentItem.LineKey.IsNullOrEmpty())
                    {
                        CurrentField = itemNumberField;
                        CurrentField.Value = string.Empty;
                        AdjustVisibleFields(CurrentField);
                        DesktopClient.ActivateInputFor(itemNumberField);
                    }
                    return;
                }
            }

            // Activates whatever field the chain left current, which may already be the bin,
            // pallet, lot, serial or quantity prompt.
            DesktopClient.ActivateInputFor(CurrentField);

        }

        protected async Task SetInputAfterVerifyItem()
        {
            uomField.Visible = true;
            CurrentField = GetField("UOM");

            // Ticket lines use the sales unit and off-ticket items the standard unit.
            // ConversionFactor comes from UomEachQty, while the populate and display conversions
            // start at 1.
            _CurrentUOM = new UnitOfMeasure()
            {

                UOM = !_NonWTItem ? _currentItem.SalesUnitOfMeasure : _currentItem.StandardUnitOfMeasure,
                UOMType = UnitOfMeasure.Type.Sales,
                ConversionFactor = _currentItem.UomEachQty,
                PopulateConversion = 1,
                DisplayConversion = 1
            };

            CurrentField.Value = CurrentUOM = _CurrentUOM.UOM;
            // StandardUOM is what quantity posts send, while CurrentUOM is shown and sent with
            // serial posts.
            StandardUOM = _currentItem.StandardUnitOfMeasure;

            CurrentField = tranTypeField;

            // Every new item starts as an issue. The type prompt shows ISSUE only on profiles that
            // allow negative issues, and otherwise stays hidden and blank.
            _UseReturnTransaction = false;
            if (DeviceSettings.CurrentProfile.HasPartsUsageAllowNegativeIssue)
            {
                CurrentField.Value = _TransactionType.First();
                CurrentField.ReadOnly = false;
                CurrentField.Visible = true;
            }
            else
            {
                CurrentField.Value = string.Empty;
                CurrentField.ReadOnly = true;
                CurrentField.Visible = false;
            }

            // The tran type field is prepared but not focused here. Chargeable items go to price
            // and everything else to the warehouse step.
            if (DeviceSettings.CurrentProfile.HasPartsUsageAllowChargeableParts && _currentItem.UDF_1.NullToEmptyString().ToUpper().Equals("Y"))
            {
                SetInputToPrice();
            }
            else
            {
                await SetInputAfterItem();
            }
        }

        private void SetInputAfterWarehouse()
        {
            binLocationField.Visible = true;
            CurrentField = binLocationField;

            // The bin is asked for only in a multi-bin warehouse, for items whose code does not
            // start with "/" or "*" and whose multi-bin handling is not disabled. Otherwise the
            // line's default bin is used silently.
            if (DeviceSettings.CurrentWarehouse.IsMultiBin && !_currentItem.ItemCode.StartsWith("/") && !_currentItem.ItemCode.StartsWith("*") && !_currentItem.MultiBinDisabled)
            {
                CurrentField.ReadOnly = false;
                CurrentField.Focusable = true;
                CurrentField.Visible = true;
                CurrentField.Value = _currentItem.WhseBinLocation ?? "";
            }
            else
            {
                // A fixed bin also becomes CurrentBinCode directly, because BinProceedAsync, which
                // normally sets it, is skipped.
                binLocationField.Value = CurrentBinCode = _currentItem.WhseBinLocation ?? "";
                binLocationField.ReadOnly = true;
                binLocationField.Focusable = false;
                binLocationField.Visible = false;
                SetInputAfterBin();
                return;
            }

            // With an editable bin prompt current, this only activates the bin field.
            SetQuantityForScanEachItem();
        }

        private void SetInputAfterBin()
        {
            // Every new bin starts without a pallet. Pallets are asked for under the same
            // multi-bin conditions as the bin, and only on pallet-enabled profiles.
            CurrentPallet = null;

            if (DeviceSettings.CurrentProfile.HasPartsUsageAllowUsePallets
                && DeviceSettings.CurrentWarehouse.IsMultiBin && !_currentItem.ItemCode.StartsWith("/") && !_currentItem.ItemCode.StartsWith("*") && !_currentItem.MultiBinDisabled)
            {
                CurrentField = palletField;
            }
            else
            {
                SetInputAfterPallet();
            }

            DesktopClient.ActivateInputFor(CurrentField);

        }

        private void SetInputAfterPallet()
        {
            // Scrap is switched off for each new location, and the Scrap action is added or
            // removed to match the current transaction type.
            IsScrapSelected = false;
            UpdateScrapAction();

            // Valuation decides the final prompt: containing "5" means the lot prompt, containing
            // "6" the serial prompt, and neither the plain quantity prompt. If both are present,
            // the serial prompt wins because it is assigned last.
            if (!_currentItem.Valuation.Contains("5") && !_currentItem.Valuation.Contains("6"))
            {
                CurrentField = qtyField;
            }

            if (_currentItem.Valuation.Contains("5"))
            {
                CurrentField = lotNumberField;
            }

            if (_currentItem.Valuation.Contains("6"))
            {
                // Serial actions are rebuilt before the serial prompt is shown, so they match the
                // current issue or return mode.
                SetSerialFieldActions();
                CurrentField = serialNumberField;
            }
            DisplayQuantities();
        }

        private void UpdateScrapAction()
        {
            // Returns cannot be scrapped, so the action is removed from the quantity, lot and
            // serial prompts. Issues add it back only where it is missing, which keeps it from
            // appearing twice. The check relies on the action being named "Scrap".
            if (_UseReturnTransaction)
            {
                var action = qtyField.Actions.FirstOrDefault(fa => fa.Name == "Scrap");
                if (action != null) qtyField.Actions.Remove(action);

                action = lotNumberField.Actions.FirstOrDefault(fa => fa.Name == "Scrap");
                if (action != null) lotNumberField.Actions.Remove(action);

                action = serialNumberField.Actions.FirstOrDefault(fa => fa.Name == "Scrap");
                if (action != null) serialNumberField.Actions.Remove(action);
            } else {
                if (!qtyField.Actions.Any(fa => fa.Name == "Scrap"))
                    qtyField.Actions.Add(DesktopClient.CreateScrapAction(
                        DeviceSettings.CurrentProfile.HasPartsUsageAllowScrap, ScrapChecked));

                if (!lotNumberField.Actions.Any(fa => fa.Name == "Scrap"))
                    lotNumberField.Actions.Add(DesktopClient.CreateScrapAction(
                        DeviceSettings.CurrentProfile.HasPartsUsageAllowScrap, ScrapChecked));

                if (!serialNumberField.Actions.Any(fa => fa.Name == "Scrap"))
                    serialNumberField.Actions.Add(DesktopClient.CreateScrapAction(
                        DeviceSettings.CurrentProfile.HasPartsUsageAllowScrap, ScrapChecked));
            }
        }

        private void SetInputToPrice()
        {
            CurrentField = priceField;
            // Profiles with a default chargeable price start from the line's UDF_D1 value (null
            // counts as zero). Other profiles start from an empty price.
            CurrentField.Value = DeviceSettings.CurrentProfile.HasPartsUsageDefaultChargeablePrice ? _currentItem.UDF_D1.NullToZeroDecimal().ToString(DeviceSettings.DigitPattern) : string.Empty;
            CurrentField.Visible = true;
            DesktopClient.ActivateInputFor(CurrentField);
        }

        private void SetQuantityForScanEachItem()
        {
            // In scan-each mode, reaching the quantity prompt enters 1 and posts it immediately.
            // Any other prompt is just activated.
            if (ScanEach && CurrentField == qtyField)                      
            {
                CurrentField.Value = "1";
                QuantityProceed();
            }
            else
            {
                DesktopClient.ActivateInputFor(CurrentField.Name, "");
            }
        }

        private async Task<Lookup<LotSnLookup>> GetLotSerialLookupAsync()
        {
            Lookup<LotSnLookup> oResponse = new Lookup<LotSnLookup>() { RecordList = new List<LotSnLookup>() };
            try
            {
                string strMsg = string.Empty;
                // The pallet ID is sent only when a pallet was chosen. Item and bin are
                // URL-encoded, and the line key and sales order narrow the results to the ticket
                // line.
                string url = string.Format("PartsUsage/LotSnLookup?warehouseCode={0}&itemCode={1}&binCode={2}&palletNo={3}&companyCode={4}&workTicket={5}&lineKey={6}&appModule={7}",
                                                                        DeviceSettings.CurrentWarehouseCode,
                                                                        _currentItem.ItemCode.ToUrlFriendly(),
                                                                        CurrentBinCode.ToUrlFriendly(),
                                                                        CurrentPallet == null ? "" : CurrentPallet.PalletID,
                                                                        DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(),
                                                                        _workTicket.SalesOrderNo,
                                                                        _currentItem.LineKey,
                                                                        DeviceSettings.CurrentCompany.ApplicationModule);

                if (_currentItem.Valuation.Contains("5"))
                {
                    strMsg = "Please wait. Loading Lot numbers...";                    
                }
                else
                {
                    strMsg = "Please wait. Loading Serial numbers...";                    
                }

                oResponse = await DesktopClient.GetJsonAsync<Lookup<LotSnLookup>>(url, strMsg);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsage - GetLotSerialLookupAsync", string.Format("Error raised: {0}", ex.Message));
            }

            return oResponse;
        }

        private async Task<ResponseSet> GetValidateLotSerialResponseAsync(string lotSerialNo)
        {
            ResponseSet oResponse = new ResponseSet();
            try
            {
                string strMsg = string.Empty;
                string url = string.Format("PartsUsage/ValidateLotSerial?warehouseCode={0}&itemCode={1}&binCode={2}&lotSerialNo={3}&palletNo={4}&companyCode={5}&workTicket={6}&lineKey={7}&appModule={8}",
                                                                        DeviceSettings.CurrentWarehouseCode,
                                                                        _currentItem.ItemCode.ToUrlFriendly(),
                                                                        CurrentBinCode.ToUrlFriendly(),
                                                                        lotSerialNo.ToUrlFriendly(),
                                                                        CurrentPallet == null ? "" : CurrentPallet.PalletID,
                                                                        DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(),
                                                                        _workTicket.SalesOrderNo,
                                                                        _currentItem.LineKey,
                                                                        DeviceSettings.CurrentCompany.ApplicationModule);
                if (_currentItem.Valuation.Contains("5"))
                {
                    strMsg = "Please wait. Validating Lot number...";                    
                }
                else
                {
                    // Serial returns use the return validation endpoint, by replacing that path
                    // segment in the URL that was already built. Lots use the same endpoint for
                    // returns and issues.
                    if (_UseReturnTransaction)
                    {
                        url = url.Replace("ValidateLotSerial", "ValidateSerial4Return");
                    }

                    strMsg = "Please wait. Validating Serial number...";                    
                }

                oResponse = await DesktopClient.GetJsonAsync<ResponseSet>(url, strMsg);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsage - GetValidateLotSerialResponseAsync", string.Format("Error raised: {0}", ex.Message));
            }

            return oResponse;
        }

        private async Task<Lookup<UnresolvedLine>> GetUnresolvedLines()
        {
            // No try/catch here, so a thrown error reaches ItemLookupAsync's catch. The work
            // ticket is sent in its ToString form.
            return await DesktopClient.GetJsonAsync<Lookup<UnresolvedLine>>(string.Format("PartsUsage/ItemNumberLookup?companyCode={0}&tranCode={1}&workTicket={2}&allowChargeParts={3}&appModule={4}", 
                                                                            DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(), (int)ExtensionMethod.TransactionCode.PartsUsage, _workTicket.ToString(), 
                                                                            DeviceSettings.CurrentProfile.HasPartsUsageAllowChargeableParts, 
                                                                            DeviceSettings.CurrentCompany.ApplicationModule));
        }

        private async Task<Lookup<PalletLookup>> GetPalletLookupAsync()
        {
            Lookup<PalletLookup> oResponse = new Lookup<PalletLookup>();
            try
            {
                // Lists the pallets in the current bin for this item. The return flag lets the
                // server answer for returns as well as issues.
                oResponse = await DesktopClient.GetJsonAsync<Lookup<PalletLookup>>(string.Format("PartsUsage/PalletLookup?warehouseCode={0}&binLocation={1}&itemCode={2}&companyCode={3}&isReturnTransaction={4}",
                                                                        DeviceSettings.CurrentWarehouseCode,
                                                                        CurrentBinCode,
                                                                        _currentItem.ItemCode,
                                                                        DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(),
                                                                        _UseReturnTransaction), "Please wait. Loading pallets...");
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsage - GetPalletLookupAsync", string.Format("Error raised: {0}", ex.Message));
            }

            return oResponse;
        }

        protected async Task<ResponseSet> ValidatePalletAsync(string palletNo)
        {
            ResponseSet oResponse = new ResponseSet();
            try
            {
                // The response's BooleanValue tells whether the pallet is valid, and its
                // DecimalValue gives the quantity used as QtyOH.
                oResponse = await DesktopClient.GetJsonAsync<ResponseSet>(string.Format("PartsUsage/ValidatePallet?warehouseCode={0}&binLocation={1}&itemCode={2}&palletNo={3}&companyCode={4}&workTicket={5}&lineKey={6}&appModule={7}&isReturnTransaction={8}",
                                                                        DeviceSettings.CurrentWarehouseCode,
                                                                        CurrentBinCode,
                                                                        _currentItem.ItemCode,
                                                                        palletNo,
                                                                        DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(),
                                                                        _workTicket.SalesOrderNo,
                                                                        _currentItem.LineKey,
                                                                        DeviceSettings.CurrentCompany.ApplicationModule,
                                                                        _UseReturnTransaction), "Please wait. Validating  pallet...");
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsage - ValidatePalletAsync", string.Format("Error raised: {0}", ex.Message));
            }

            return oResponse;
        }

        protected async Task<ResponseSet> GetItemWarehouseQtyAvailableAsync()
        {
            ResponseSet oResponse = new ResponseSet();
            try
            {
                // Quantity available for the item in the whole warehouse. WarehouseProceedAsync
                // uses it only for single-bin warehouses.
                oResponse = await DesktopClient.GetJsonAsync<ResponseSet>(string.Format("PartsUsage/GetItemWarehouseQtyAvailable?warehouseCode={0}&itemCode={1}&companyCode={2}", DeviceSettings.CurrentWarehouseCode, _currentItem.ItemCode, DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()), "Please wait. Retrieving available quantity...");
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("PartsUsage - GetItemWarehouseQtyAvailableAsync", string.Format("Error raised: {0}", ex.Message));
            }

            return oResponse;
        }

        protected void SetSerialFieldActions()
        {
            // The list is cleared and then replaced, so it never carries actions left over from
            // the other mode.
            serialNumberField.Actions.Clear();

            if (_UseReturnTransaction)
            {
                // In return mode the serial prompt drops the lookup and scrap actions and keeps
                // Enter, Submit and Keys. Submit is always present here, whatever the send-button
                // setting.
                serialNumberField.Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, SerialProceed),
                    new FieldAction("Submit", Resources.Tool_Process, Post),
                    new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard)
                };
            }
            else
            {
                serialNumberField.Actions = new List<FieldAction>()
                {
                    new FieldAction("Enter", Resources.Tool_Enter, SerialProceed),
                    DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupLotNumber, LotSerialLookup),
                    new FieldAction("Submit", Resources.Tool_Process, Post),
                    new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard),
                    DesktopClient.CreateScrapAction(DeviceSettings.CurrentProfile.HasPartsUsageAllowScrap, ScrapChecked)
                };
            }
        }

        protected bool IsItemCompleted()
        {
            // The line is complete once issued reaches required: ordered 10 and backordered 2 need
            // 8, so 8 shipped returns true.
            decimal remQty = ((_currentItem.QuantityOrdered - _currentItem.QuantityBackOrdered) * _CurrentUOM.DisplayConversion);
            decimal shippedQty = (_currentItem.QuantityShipped * _CurrentUOM.DisplayConversion);

            return shippedQty >= remQty;
        }

        protected void AddPrintDataToCache(string lotSerialNo)
        {
            // Each post replaces the cached label data. LabelsQty starts at 0, and the quantity is
            // the last value GetPopulateQty stored.
            ITPrintData = new ITPrintData();
            ITPrintData.LabelsQty = 0;
            ITPrintData.UserID = DeviceSettings.CurrentUser.UserCode.Trim();
            ITPrintData.CompanyCode = DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString();
            ITPrintData.WarehouseCode = DeviceSettings.CurrentWarehouseCode.NullToEmptyString();
            ITPrintData.ItemCode = CurrentItem.ItemCode;
            ITPrintData.ItemDescription = CurrentItem.ItemCodeDesc;
            ITPrintData.UOM = CurrentUOM;
            ITPrintData.BinLocation = CurrentBinCode.NullToEmptyString();
            ITPrintData.LotSerial = lotSerialNo;
            ITPrintData.Quantity = CurrentItem.QtyToPrint;
            if (CurrentEmployee != null)
            {
                ITPrintData.EmployeeNo = CurrentEmployee.ToString();
                ITPrintData.EmployeeDept = CurrentEmployee.DepartmentNumber;
                ITPrintData.EmployeeName = CurrentEmployee.EmployeeLastName + ", "+ CurrentEmployee.EmployeeFirstName;
            }
            // The label's work ticket is "salesorder-WTnumber", while WTStep holds the ticket's
            // full ToString form.
            ITPrintData.WorkTicket = _workTicket.SalesOrderNo + "-" + _workTicket.WTNumber;
            ITPrintData.WTStep = _workTicket.ToString();
            ITPrintData.OrderNo = _workTicket.SalesOrderNo;            
            ITPrintData.PalletNo = CurrentPallet == null ? string.Empty : CurrentPallet.PalletID;

            // GS1 label data is added last, after all the plain fields are set.
            AddGS1DataForPrint(PrintTransType.INV);
        }

        private void ScrapChecked()
        {
            // The scrap flag lives on the client's current application and toggles on each press,
            // and the icon follows it.
            DesktopClient.CurrentApplication.IsScrapSelected = !DesktopClient.CurrentApplication.IsScrapSelected;
            DesktopClient.SetScrapIcon(DesktopClient.CurrentApplication.IsScrapSelected);
            DesktopClient.ActivateInputFor(CurrentField);
        }

        protected virtual void DesktopClient_OnPrintApplicationClosing(object sender, EventArgs e)
        {
            // Unsubscribes itself, so a later DoPrintAsync adds exactly one handler. The data is
            // cleared so a new print with no new post reports nothing to print.
            DesktopClient.OnPrintApplicationClosing -= DesktopClient_OnPrintApplicationClosing;
            ITPrintData = null;
            DesktopClient.ActivateInputFor(CurrentField);
        }
    }
}
