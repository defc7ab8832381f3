/*
 * Drives a fixed sequence of input prompts for issuing parts to a work ticket, or returning them,
 * and posts each scanned line to the server as it is entered. The prompts run from an optional
 * employee, through work ticket, item, optional item verification, transaction type and optional
 * price, to warehouse, bin, pallet, and finally lot, serial or quantity. Each Proceed method
 * validates its input, usually with a server call, then moves CurrentField to the next prompt;
 * each Lookup method shows a picker and feeds the chosen value back through the matching Proceed
 * method. The steps share _workTicket, _currentItem, _CurrentUOM, QtyOH and the return and
 * non-work-ticket flags, so they only work in the order the prompts enforce. PostAsync later
 * submits the whole collected batch through PostUrl.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Linq;
using Evtetro.WMS.Desktop.DataAccess;
using static Evtetro.WMS.Desktop.PrintFactory;
using Evtetro.WMS.Desktop.Services;
using Evtetro.Common;
using Evtetro.WMS.Desktop.Repositories;
using Evtetro.WMS.Native;
using Xamarin.Forms;
using Evtetro.WMS.Desktop.Properties;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// Holds the prompt fields and per-item state for one issuing session. The Proceed methods
    /// replace most fields and flags as the user moves from one item to the next.
    /// </summary>
    public class MaterialIssuesApplication : EvtetroApplication
    {
        /// <summary>
        /// Set only after WorkTicketProceedAsync accepts a ticket. Every later server URL and
        /// posted line reads its SalesOrderNo, WTNumber, WTStep or ToString, so the item prompts
        /// depend on it being set first.
        /// </summary>
        private WorkTicketLookup _workTicket;
        /// <summary>
        /// The work-ticket or sales-order line resolved by ItemProceedAsync. The warehouse, bin,
        /// lot, serial and quantity steps read it and update it, for example its QuantityAvailable
        /// and QuantityShipped.
        /// </summary>
        public SOItemLines _currentItem;
        /// <summary>
        /// True once RETURN is chosen, or once a negative quantity is confirmed as a return. It
        /// switches several server calls to their return variants and skips the stock-available and
        /// quantity-remaining checks.
        /// </summary>
        protected bool _UseReturnTransaction;
        /// <summary>
        /// Marks an item that is not on the work ticket. OpenInventoryLookupAsync sets it before
        /// ItemProceed, so the GetLines4SOItem request goes out with an empty workTicket.
        /// ItemProceedAsync then recomputes it from the returned lines.
        /// </summary>
        protected bool _NonWTItem;

        /// <summary>
        /// CreateInputFields builds each of these prompt fields. Visibility, ReadOnly and Value
        /// change as CurrentField moves through them.
        /// </summary>
        private Field employeeField;
        private Field warehouseField;
        private Field workTicketField;
        private Field itemNumberField;
        private Field itemDescriptionField;        
        private Field isScrapField;
        private Field verifyItemField;
        private Field uomField;        
        private Field tranTypeField;
        private Field priceField;
        private Field binLocationField;
        private Field palletField;
        private Field qtyField;
        private Field qtyAvailField;
        private Field reqIssdQtyField;
        private Field qtyRemainField;
        private Field lotNumberField;
        private Field serialNumberField;

        /// <summary>
        /// A local source of candidate lines, filtered by item code before any server request. When
        /// it holds no line for the scanned code, ItemProceedAsync asks the server instead.
        /// </summary>
        protected List<SOItemLines> _soItems = new List<SOItemLines>();
        /// <summary>
        /// Order matters: index 0 is treated as ISSUE by TranTypeProceedAsync through First(), and
        /// QuantityProceedAsync writes index 1 into the TranType field when it turns a negative
        /// issue into a return.
        /// </summary>
        protected List<string> _TransactionType = new List<string>() { "ISSUE", "RETURN" };

        /// <summary>
        /// Uses the default title and key, and one-by-one mode, for the material issue screen.
        /// </summary>
        public MaterialIssuesApplication() : this("Material Issues", "MaterialIssues", ApplicationMode.OneByOne) { }
        
        public MaterialIssuesApplication(string title, string key, ApplicationMode mode) : base(title, key, mode)
        {
            // Starts with no application-level actions; each field carries its own action list
            // instead.
            Actions = new List<FieldAction>();            
        }

        /// <summary>
        /// Quantity on hand in stock units for the current item and location. It is overwritten at
        /// each narrowing step: item, warehouse, bin, pallet and lot. QuantityProceedAsync checks
        /// the entered quantity against it.
        /// </summary>
        public decimal QtyOH { get; private set; }

        /// <summary>
        /// The base Init must run first, because CreateInputFields and the PostUrl format read
        /// DeviceSettings and DesktopClient state.
        /// </summary>
        public override async Task Init(string firstField = null, string firstFieldValue = null)
        {
            await base.Init(firstField, firstFieldValue);
            CreateInputFields();
            // PostUrl carries the parts-usage transaction code as an integer and the company ERP
            // code, with a null code sent as an empty string. PostAsync calls this URL to submit
            // the batch.
            PostUrl = string.Format("Populate/ProceedManufacturingTransactions?tranCode={0}&companyCode={1}", (int)ExtensionMethod.TransactionCode.PartsUsage, DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString());
            // Clearing the employee means a previous session's employee is not attached to new
            // posts or labels until the employee prompt succeeds again.
            CurrentEmployee = null;
        }

        #region ==== Inputs Proceed / Lookup Methods ====
        /// <summary>
        /// Validates the typed employee number against the parts-usage transaction. On success it
        /// shows the employee's name in the field and moves on to the work ticket prompt.
        /// </summary>
        public async override Task EmployeeNoProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                DesktopClient.Announce();

                string employeeNo = DesktopClient.activeTextBox.Text.Trim();
                EmployeeInquiryService service = new EmployeeInquiryService();
                Lookup<Employee> oResult = await service.ValidateEmployeeNumber(employeeNo, ExtensionMethod.TransactionCode.PartsUsage);

                // A server error is checked before the record count, so a rejection message takes
                // precedence over "Employee not found".
                if (!oResult.ErrorDescription.IsNullOrEmpty())
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResult.ErrorDescription, false, false, false);
                    DesktopClient.UnlockScreen();
                    DesktopClient.ActivateInputFor(CurrentField);
                    bIsValidating = false;
                    return;
                }

                if (oResult.RecordList.Count == 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Employee not found.", false, false, false);
                    DesktopClient.UnlockScreen();
                    bIsValidating = false;
                    return;
                }

                DesktopClient.PlaySuccess();
                CurrentEmployee = oResult.RecordList.First();
                // An employee flagged IsEmpty shows its ToString form. Any other employee shows as
                // "Last, First", for example "Smith, Ann".
                CurrentField.Value = (CurrentEmployee.IsEmpty) ? CurrentEmployee.ToString() : CurrentEmployee.EmployeeLastName + ", " + CurrentEmployee.EmployeeFirstName;

                // The next prompt is always the work ticket, whether or not the employee field is
                // present.
                CurrentField = workTicketField;
                DesktopClient.ActivateInputFor(CurrentField);                
            }
            catch (Exception ex)
            {
                // Exceptions are logged here and reported only once, by the message box after the
                // try block, titled with Title plus " Error".
                LogWriterClass.WriteLog("MaterialIssuesApplication.EmployeeNumberProceedAsync", String.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Loads employees matching the field's filter text, shows them in a picker, and passes the
        /// choice through EmployeeNoProceedAsync so the same validation and field advance apply.
        /// </summary>
        public async override Task EmployeeNoLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                System.Diagnostics.Stopwatch _timer = System.Diagnostics.Stopwatch.StartNew();
                // The screen stays locked only for the data load. It is unlocked before the picker
                // opens, so the picker can take input.
                DesktopClient.LockScreen("Loading... Please wait", true);

                EmployeeBindingService service = new EmployeeBindingService(DesktopClient.activeTextBox.FilterText.Trim());
                Lookup<Employee> oResult = await service.GetEmployeeLookup();

                DesktopClient.UnlockScreen();
                _timer.Stop();
                LogWriterClass.WriteLog("MaterialIssuesApplication.EmployeeNumberLookupAsync", String.Format("Time to load items: {0}ms", _timer.ElapsedMilliseconds), "None");

                // The picker shows the formatted EmployeeName; HIDEME_EmployeeNo carries the
                // number that is written back into the input box.
                var result = await DesktopClient.ShowLookupAsync("Employees", null,
                    oResult.RecordList.Select(i => new { EmployeeName = i.IsEmpty ? i.ToString() : i.EmployeeLastName + ", " + i.EmployeeFirstName,
                                                         HIDEME_EmployeeNo = i.ToString() }));
                if (result != null)
                {                    
                    DesktopClient.SetInputText(result.HIDEME_EmployeeNo);
                    await EmployeeNoProceedAsync();
                }                
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.EmployeeNumberLookupAsync", String.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Validates the typed work ticket for parts usage. On success it builds _workTicket and
        /// moves to the item prompt; on any rejection it clears the field and stays on it.
        /// </summary>
        public async override Task WorkTicketProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                DesktopClient.Announce();                
                string strInputValue = DesktopClient.activeTextBox.Text.Trim();
                Lookup<WorkTicketInfo> oResult = await ValidateWorkTicketAsync(strInputValue, ExtensionMethod.TransactionCode.PartsUsage, "");

                // A null result and an empty result both show the same invalid-ticket message,
                // which uses the profile's own label for work tickets.
                if (oResult == null || oResult.RecordList.Count == 0) 
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Invalid " + DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + ".", false, false, false);
                    CurrentField.Value = string.Empty;
                    return;
                }
                if (!oResult.ErrorDescription.Equals(string.Empty))
                {
                    await DesktopClient.ShowMessageBoxAsync(Title, oResult.ErrorDescription, false, false, false);
                    CurrentField.Value = string.Empty;
                    return;
                }

                DesktopClient.PlaySuccess();                    
                // The lookup object is built from the raw input, and its ToString becomes the
                // displayed field value. Every later request and label reads this same object.
                _workTicket = new WorkTicketLookup(strInputValue, true, DeviceSettings.CurrentCompany.ApplicationModule);
                CurrentField.Value = _workTicket.ToString();
                CurrentField = this.itemNumberField;
                DesktopClient.ActivateInputFor(itemNumberField);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.WorkTicketProceedAsync", String.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Preloads a paged work ticket list for the filter text, shows it in a bound picker, and
        /// passes the chosen ticket back through WorkTicketProceedAsync.
        /// </summary>
        public async override Task WorkTicketLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                System.Diagnostics.Stopwatch _timer = System.Diagnostics.Stopwatch.StartNew();
                DesktopClient.LockScreen("Loading... Please wait", true);

                string strFilter = DesktopClient.activeTextBox.FilterText.Trim();
                WorkTicketBindingService _service = new WorkTicketBindingService(strFilter);
                await _service.LoadQueuedPages();

                DesktopClient.UnlockScreen();
                _timer.Stop();
                LogWriterClass.WriteLog("MaterialIssuesApplication.WorkTicketLookup", String.Format("Time to load items: {0}ms", _timer.ElapsedMilliseconds), "None");

                WorkTicketLookupMicro oWTResult = await DesktopClient.ShowBoundWorkTicketLookupAsync(
                    DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel ?? "", _service);

                if (oWTResult != null)
                {                    
                    DesktopClient.SetInputText(oWTResult.WorkTicket);
                    await WorkTicketProceedAsync();
                }                
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.WorkTicketLookup", String.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }
       
        /// <summary>
        /// With no line key, ItemProceedAsync asks the user to choose when the item matches more
        /// than one line.
        /// </summary>
        public async override Task ItemProceedAsync()
        {
            await ItemProceedAsync(string.Empty);
        }

        /// <summary>
        /// Resolves a scanned or typed code to one work-ticket line. It tries GS1 parsing, the
        /// local item and alias repository, alias resolution, the local line list, and then the
        /// server. It then asks the user to pick a line or warehouse when several match, caches any
        /// new alias, resets the per-item state, and goes on to item verification or straight to
        /// the UOM and warehouse steps. lineKey selects a line directly when the caller already
        /// knows it.
        /// </summary>
        public async override Task ItemProceedAsync(string lineKey)
        {
            DesktopClient.Announce();

            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
                LogWriterClass.WriteLog("MaterialIssuesApplication.ItemProceedAsync", "Begin... " + lineKey, "None");
                // Waits in 500 ms steps while another validation holds the flag, then claims it.
                // Each early return below clears the flag again, so a later scan is not held up
                // indefinitely.
                if (bIsValidating)
                {
                    while (bIsValidating)
                        await Task.Delay(500);
                }
                bIsValidating = true;

                DesktopClient.LockScreen("Loading... Please wait", true);
                DesktopClient.Announce();

                // Clears the UOM and alias left by the previous item, before any early return can
                // leave them in place.
                _CurrentUOM = new UnitOfMeasure();
                this.CurrentAliasCode = string.Empty;

                string strBarcode = DesktopClient.activeTextBox.Text.Trim();
                // A GS1 scan gives the item by its GTIN (01); its lot, serial and quantity are read later.
                this.GS1Barcode = new GS1Barcode(strBarcode);
                // When the GS1 parse yields an item code, that code replaces both the input box
                // text and strBarcode, so the remaining steps see a plain item code.
                if (!this.GS1Barcode.ItemCode.IsNullOrEmpty()) DesktopClient.activeTextBox.Text = strBarcode = this.GS1Barcode.ItemCode;
                this.CurrentField.Value = strBarcode;
                Evtetro.Common.LogWriterClass.WriteLog("MaterialIssuesApplication.ItemProceedAsync", string.Format("Before ItemsAndRepository.Find {0}  time: {1}ms", strBarcode, sw.ElapsedMilliseconds), "None");
                // A local hit gives both the item code and the alias. strBarcode is then set to a
                // marker value, which is what the server call below receives as aliasItemCode. The
                // marker is replaced later from the alias record, before the alias comparison.
                ItemWithAlias itemalias = Repositories.ItemsAndAliasesRepository.Find(strBarcode);
                Evtetro.Common.LogWriterClass.WriteLog("MaterialIssuesApplication.ItemProceedAsync", string.Format("After ItemsAndRepository.Find {0}  time: {1}ms itemalias: {2}", strBarcode, sw.ElapsedMilliseconds, itemalias != null), "None");

                if (itemalias != null)
                {
                    this.CurrentField.Value = DesktopClient.activeTextBox.Text = itemalias.ItemCode;
                    this.CurrentAliasCode = itemalias.AliasItemNo;
                    strBarcode = "*^RESOLVED^*";
                }
                else
                {
                    // Only when the device allows an alias to map to several items is the server
                    // asked to resolve the code against the sales order. Otherwise the scanned
                    // text itself is kept as the alias candidate.
                    if (DeviceSettings.HasAliasListMultiItems) //Use Alias List or disabled
                    {
                        LogWriterClass.WriteLog("MaterialIssuesApplication.ItemProceedAsync", $"Before GetAvailableItems4Alias sending {strBarcode}  time: {sw.ElapsedMilliseconds}ms", "None");
                        string strResult = await GetAvailItems4Alias(strBarcode, this._workTicket.SalesOrderNo, ExtensionMethod.TransactionCode.PartsUsage);
                        LogWriterClass.WriteLog("MaterialIssuesApplication.ItemProceedAsync", $"After GetAvailableItems4Alias returned {strResult}  time: {sw.ElapsedMilliseconds}ms", "None");
                        // A null answer means the alias step was abandoned, so the prompt is reset
                        // and nothing else runs. An empty answer means no mapping was found, and
                        // the scanned text is used as is.
                        if (strResult == null)
                        {
                            DesktopClient.UnlockScreen();
                            DesktopClient.ActivateInputFor(this.CurrentField.Name, "");
                            bIsValidating = false;
                            return;
                        }
                        else if (!strResult.Equals(string.Empty))
                        {
                            DesktopClient.SetInputText(strResult);
                            // If the server returned a different code, for example a scanned
                            // "BOX12" resolved to "A100", the scanned text is remembered as the
                            // alias. If it returned the same code, there is no alias.
                            if (!strResult.Equals(strBarcode, StringComparison.InvariantCultureIgnoreCase))
                                this.CurrentAliasCode = strBarcode;
                        }
                        else
                        {
                            DesktopClient.SetInputText(strBarcode);
                            this.CurrentAliasCode = strBarcode;
                        }
                    }
                    else
                    {                        
                        this.CurrentAliasCode = strBarcode;
                    }
                }

                // The item field takes whatever the alias step left in the input box, which is the
                // resolved item code when one was found.
                itemNumberField.Value = DesktopClient.GetInputText().Trim();
                Lookup<SOItemLines> oValidationResult = new Lookup<SOItemLines>();
                // Stays false, so the server request below runs whenever the local list has
                // nothing for this code.
                bool bLocalValidation = false;
                _currentItem = null;

                // Matches local lines by exact item code. Only when nothing matches does the
                // server lookup run.
                oValidationResult = new Lookup<SOItemLines>() { RecordList = this._soItems.Where(l => l.ItemCode == this.CurrentField.Value).ToList() };
                if (!oValidationResult.RecordList.Any() || !oValidationResult.ErrorDescription.IsNullOrEmpty())
                {
                    string urlParam = string.Empty;
                    LogWriterClass.WriteLog("MaterialIssuesApplication.ItemProceedAsync", string.Format("Before GetLines4SOItem {0}  time: {1}ms", strBarcode, sw.ElapsedMilliseconds), "None");
                    // Non-work-ticket items send an empty workTicket, so the server looks the item
                    // up without restricting it to the ticket.
                    string strWorkTicket = (!_NonWTItem) ? _workTicket.ToString() : string.Empty;
                    // The request also passes the profile's non-work-ticket and chargeable-part
                    // permissions and the application module, so the server can decide which lines
                    // it may return.
                    urlParam = string.Format("PartsUsage/GetLines4SOItem?itemCode={0}&companyCode={1}&workTicket={2}&aliasItemCode={3}&allowNonWTItems={4}&allowChargeParts={5}&appModule={6}",
                        (DesktopClient.activeTextBox.Text.TrimEnd()).ToUrlFriendly(), ExtensionMethod.NullToEmptyString(DeviceSettings.CurrentCompany.ERPCode),
                        strWorkTicket, strBarcode.ToUrlFriendly(), DeviceSettings.CurrentProfile.HasPartsUsageAllowNonWTItems, DeviceSettings.CurrentProfile.HasPartsUsageAllowChargeableParts, DeviceSettings.CurrentCompany.ApplicationModule);
                    if (!bLocalValidation)
                    {
                        // Uses a 50-unit timeout and light compression. Its result replaces the
                        // empty local result.
                        oValidationResult = await DesktopClient.GetJsonAsync<Lookup<SOItemLines>>(urlParam, "", false, 50, CompressionRequestMode.Light);
                    }
                    LogWriterClass.WriteLog("MaterialIssuesApplication.ItemProceedAsync", string.Format("After GetLines4SOItem {0}  time: {1}ms", "", sw.ElapsedMilliseconds), "None");

                    // A null server answer, an error text and an empty list each show their own
                    // message and return, leaving the item prompt active for another try.
                    if (oValidationResult == null)
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating item.", false, false, false);
                        DesktopClient.UnlockScreen();
                        DesktopClient.ActivateInputFor(CurrentField);
                        bIsValidating = false;
                        return;
                    }
                    if (oValidationResult.ErrorDescription != null && !string.IsNullOrEmpty(oValidationResult.ErrorDescription))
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
                }

                // Recomputed for every item, so a previous non-work-ticket choice does not carry
                // over to the next item.
                this._NonWTItem = false;

                // Lines with an empty LineKey are items outside the work ticket. They count only
                // when the profile allows such items, and the user must confirm before continuing.
                bool bHasNonWTItems = oValidationResult.RecordList.Any(s => s.LineKey.Equals(string.Empty)) && 
                    DeviceSettings.CurrentProfile.HasPartsUsageAllowNonWTItems;
                if (bHasNonWTItems)
                {
                    if (await DesktopClient.ShowMessageBoxAsync(Title, "Item is not in " + DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + ". Are you sure you want to proceed ? ", true, false, false) == DialogResult.No)
                    {
                        DesktopClient.UnlockScreen();
                        DesktopClient.ActivateInputFor(CurrentField);
                        bIsValidating = false;
                        return;
                    }
                    this._NonWTItem = true;
                }
                // Several matching lines need a choice. A known lineKey picks its line directly,
                // and First throws when that key is not among the results; the shared catch
                // handles that case.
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

                        if (bHasNonWTItems)
                        {
                            // For an item outside the work ticket that is stocked in several
                            // warehouses, the picker lists only the lines without a line key.
                            // Available quantity is shown in sales units: QuantityAvailable 24
                            // with SalesUMConvFctr 12 shows 2.
                            var itemList = oValidationResult.RecordList.Where(s => s.LineKey.IsNullOrEmpty()).Select(s => new
                                {
                                    Item = s.ItemCode, // This anonymous property must have the same name as MasterPropertyName: See ShowLookup
                                    Details = string.Format("Warehouse: {0}\nQtyAvailable: {1}", s.WarehouseCode, (s.QuantityAvailable / s.SalesUMConvFctr).ToString(DeviceSettings.DigitPattern)),
                                    HIDEME_Warehouse = s.WarehouseCode
                                });
                            LogWriterClass.WriteLog("MaterialIssuesApplication.ItemProceedAsync", string.Format("Before showing mult item list: {0} items  time: {1}ms", itemList.Count(), sw.ElapsedMilliseconds), "None");
                            var result = await DesktopClient.ShowLookupAsync("Item Warehouse Lookup", "Item exists more than in one Warehouse.\r\nPlease select Warehouse for item " + oValidationResult.RecordList[0].ItemCode,
                                itemList.ToSortedBindingList());
                            
                            if (result != null)
                            {
                                // The chosen row is matched back by both item code and warehouse,
                                // because only that pair is unique among these lines. A
                                // non-work-ticket line has no line key.
                                _currentItem = oValidationResult.RecordList.First(s => s.ItemCode == result.Item && s.WarehouseCode == result.HIDEME_Warehouse);
                                CurrentField.Value = _currentItem.ItemCode;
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
                            // For an item on several ticket lines, each row shows required as
                            // ordered minus backordered, plus the quantity already issued. For
                            // example, ordered 10 and backordered 2 show QtyRequired 8.
                            var lineList = oValidationResult.RecordList.Select(s => new
                                {
                                    LineKey = s.LineKey,
                                    Details = string.Format("Warehouse: {0}\nQtyRequired: {1}\nQtyIssued: {2}", s.WarehouseCode,
                                        (s.QuantityOrdered - s.QuantityBackOrdered).ToString(DeviceSettings.DigitPattern), s.QuantityShipped.ToString(DeviceSettings.DigitPattern))
                                });
                            LogWriterClass.WriteLog("MaterialIssuesApplication.ItemProceedAsync", string.Format("Before showing mult item list: {0} items  time: {1}ms", lineList.Count(), sw.ElapsedMilliseconds), "None");
                            var result = await DesktopClient.ShowLookupAsync("Line Key Lookup", "Item exists more than once in this Sales Order.\r\nPlease select line key for item " + oValidationResult.RecordList[0].ItemCode, 
                                lineList.ToSortedBindingList());

                            if (result != null)
                            {
                                // The chosen line key identifies the line, and it becomes LineKey
                                // for the bin, lot and post requests that follow.
                                _currentItem = oValidationResult.RecordList.First(s => s.LineKey == result.LineKey);
                                CurrentField.Value = _currentItem.ItemCode;
                                LineKey = result.LineKey;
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
                    _currentItem = oValidationResult.RecordList.First();
                    CurrentField.Value = _currentItem.ItemCode;
                    LineKey = _currentItem.LineKey;
                }
                // Copies the alias quantity and description onto the line. When the alias packs
                // more than one unit, strBarcode becomes the alias description; otherwise it
                // becomes the alias number, and that value is what the alias comparison below
                // checks.
                if (itemalias != null)
                {
                    _currentItem.AliasQty = itemalias.UDF_Alias_Qty;
                    _currentItem.AliasDescription = itemalias.AliasItemDesc;                    
                    strBarcode = (itemalias.UDF_Alias_Qty > decimal.One) ? itemalias.AliasItemDesc.NullToEmptyString() : itemalias.AliasItemNo.NullToEmptyString() ;
                }
                else
                {
                    // Caches the code just resolved by the server as a new alias entry, so the
                    // next scan of the same code is found by the local repository. The ID joins
                    // item, alias and company with "||", for example "A100||BOX12||C01".
                    ItemWithAlias itemalias2 = new ItemWithAlias() { ItemCode = _currentItem.ItemCode, CompanyCode = DeviceSettings.CurrentCompanyCode, ItemCodeDesc = _currentItem.ItemCodeDesc, Valuation = _currentItem.Valuation, AliasItemNo = strBarcode, AliasItemDesc = _currentItem.AliasDescription, UDF_Alias_Qty = _currentItem.AliasQty };
                    itemalias2.ID = itemalias2.ItemCode + "||" + itemalias2.AliasItemNo.NullToEmptyString() + "||" + itemalias2.CompanyCode;
                    Evtetro.Common.LogWriterClass.WriteLog("MaterialIssuesApplication.ItemProceedAsync", string.Format("Before adding to ItemsAndRepository {0}  time: {1}ms", itemalias2.ID, sw.ElapsedMilliseconds), "None");
                    ItemsAndAliasesRepository.Instance.AddNewRange(new List<ItemWithAlias>() { itemalias2 });
                    Evtetro.Common.LogWriterClass.WriteLog("MaterialIssuesApplication.ItemProceedAsync", string.Format("Before ItemsAndRepository.Find {0}  time: {1}ms", itemalias2.ID, sw.ElapsedMilliseconds), "None");

                }

                // Registers the line with the base application before the display and quantity
                // fields are reset for it.
                SetCurrentItem(_currentItem);                               
                AdjustVisibleFields("Item");                                
                DesktopClient.PlaySuccess();
                // Clears the scan-each count, lot, serial and bin from the previous item, so the
                // later steps start empty.
                this.QtyScannedEach = 0;
                this.CurrentLotCode = "";
                this.CurrentSerial = "";
                this.CurrentBinCode = string.Empty;
                // Starts QtyOH from the line's own available quantity. The warehouse, bin, pallet
                // or lot step may narrow it further.
                QtyOH = _currentItem.QuantityAvailable;
                itemDescriptionField.Value = _currentItem.ItemCodeDesc;
                itemDescriptionField.Visible = true;
                // Scrap lines show "Yes" in a read-only field that is visible only for them.
                isScrapField.Value = (_currentItem.IsScrap) ? "Yes" : string.Empty;
                isScrapField.Visible = _currentItem.IsScrap;

                // Compares the code left in strBarcode with the resolved item code. A different
                // value is kept as the alias sent with this item; when the scan was the item code
                // itself, the alias is cleared.
                if (!(strBarcode.Equals(_currentItem.ItemCode)))  //Bar contained Alias...
                {                    
                    this.CurrentAliasCode = strBarcode;
                }
                else
                    this.CurrentAliasCode = string.Empty;

                Evtetro.Common.LogWriterClass.WriteLog("MaterialIssuesApplication.ItemProceedAsync", string.Format("Before SetAliasUOM. time: {0}ms", sw.ElapsedMilliseconds), "None");
                // The validation flag is released before the next prompt opens, because that
                // prompt may start another Proceed call.
                bIsValidating = false;
                // With certified material issue on, the user must scan a verification code before
                // the UOM and warehouse steps. Otherwise those steps start at once.
                if (DeviceSettings.CurrentProfile.HasPartsUsageAllowCertifiedMaterialIssue)
                {
                    CurrentField = verifyItemField;
                    CurrentField.Value = string.Empty;
                    DesktopClient.ActivateInputFor(CurrentField);
                }
                else
                    await SetInputAfterVerifyItem();

                sw.Stop();
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.ItemNumberProceed", string.Format("Error raised: {0}", ex.Message), "None");
                // Unlocks the screen and releases the flag on failure, so the item prompt can be
                // used again after the error message.
                DesktopClient.UnlockScreen();
                bIsValidating = false;
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Refreshes the read-only quantity fields from QtyOH and the current line. Available is
        /// QtyOH divided by SalesUMConvFctr. Required and issued are scaled by DisplayConversion:
        /// ordered 10, backordered 2 and shipped 3 show "8/3", with 5 remaining.
        /// </summary>
        public async override void DisplayQuantities()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                qtyAvailField.Visible = true;
                qtyAvailField.Value = (QtyOH / _currentItem.SalesUMConvFctr).ToString(DeviceSettings.DigitPattern);
                decimal tQtyOrdered = (_currentItem.QuantityOrdered - _currentItem.QuantityBackOrdered) * _CurrentUOM.DisplayConversion;
                decimal tQtyShipped = _currentItem.QuantityShipped * _CurrentUOM.DisplayConversion;
                reqIssdQtyField.Visible = true;
                reqIssdQtyField.Value = string.Format("{0}/{1}", tQtyOrdered.ToString(DeviceSettings.DigitPattern), tQtyShipped.ToString(DeviceSettings.DigitPattern));
                qtyRemainField.Value = (tQtyOrdered - tQtyShipped).ToString(DeviceSettings.DigitPattern);
                // Remaining quantity is always computed, but it is shown only when the profile
                // asks for it.
                qtyRemainField.Visible = DeviceSettings.CurrentProfile.HasPartsUsageDisplayQuantityRemainig;
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.DisplayQuantities", String.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }
        
        /// <summary>
        /// Lists the work ticket's unresolved lines whose item code contains the filter text,
        /// ignoring case. The choice goes to ItemProceedAsync with its line key, so no second line
        /// picker appears.
        /// </summary>
        public async override Task ItemLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                Stopwatch sw = Stopwatch.StartNew();

                DesktopClient.LockScreen("Loading... Please wait", true);
                string lkupFilter = DesktopClient.activeTextBox.FilterText.TrimEnd();
                Lookup<UnresolvedLine> oResult = await GetUnresolvedLines();
                // A null result is reported as a server that did not answer in time; a server
                // error text is shown as it stands.
                if (oResult == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "The server did not response in a timely manner.\nPlease try again.", false, false, false);
                    return;
                }
                if (!string.IsNullOrEmpty(oResult.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResult.ErrorDescription, false, false, false);
                    return;
                }
                //Filter
                var results = oResult.RecordList.Select(s => new
                {
                    ItemCode = s.ItemCode,
                    HIDEME_LineKey = s.LineKey,
                    ItemDesc = string.Format("{0}\n  Line: {1}\n  {7}Required: {2}{3}\n  Issued: {4}\n  Remaining: {5}\n  Qty Avail: {6}", s.ItemDescription, s.LineKey,
                    (s.QtyOrdered * s.UnitOfMeasureConvFactor).ToString(DeviceSettings.DigitPattern), 
                    (s.QtyBackordered > decimal.Zero) ? string.Format("\n  BackOrd'd: {0}", s.QtyBackordered.ToString(DeviceSettings.DigitPattern)) : "",
                    (s.QtyShipped * s.UnitOfMeasureConvFactor).ToString(DeviceSettings.DigitPattern), (s.QtyLeft2Ship * s.UnitOfMeasureConvFactor).ToString(DeviceSettings.DigitPattern), s.QtyAvailable.ToString(DeviceSettings.DigitPattern),
                    s.IsScrap ? "IsScrap : Yes\n  " : string.Empty)
                }).Where(i => i.ItemCode.ToUpper().Contains(lkupFilter.ToUpper())).ToSortedBindingList();

                // An empty list means every line matching the filter is already collected. The
                // message names the filter when one was typed.
                if (results.Count == 0)
                {
                    if (!lkupFilter.IsNullOrEmpty())
                        await DesktopClient.ShowMessageBoxAsync("No Items Remaining", string.Format("All items have been collected for this Work Ticket that match your filter '{0}'.", lkupFilter), false, false, false);
                    else
                        await DesktopClient.ShowMessageBoxAsync("No Items Remaining", "All items have been collected for this Work Ticket.", false, false, false);
                }
                else
                {
                    var result = await DesktopClient.ShowLookupAsync("Items Lookup", null, results);
                    if (result != null)
                    {
                        DesktopClient.SetInputText(result.ItemCode);
                        // Clears any scrap selection and the non-work-ticket flag, so the chosen
                        // ticket line is processed as an ordinary issue.
                        DesktopClient.CurrentApplication.IsScrapSelected = false;
                        this._NonWTItem = false;
                        await ItemProceedAsync(result.HIDEME_LineKey);                        
                    }
                    else
                    {
                        DesktopClient.ActivateInputFor(CurrentField);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.ItemLookupAsync", String.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);

        }

        /// <summary>
        /// Shows ISSUE and RETURN in a picker. A choice goes through TranTypeProceedAsync;
        /// cancelling clears the input.
        /// </summary>
        public async override Task TranTypeLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                var tranTypeList = _TransactionType.Select(t => new { Type = t }).ToList();                
                var result = await DesktopClient.ShowLookupAsync("Transaction Type Lookup", null, tranTypeList.ToSortedBindingList());

                if (result != null)
                {                    
                    DesktopClient.SetInputText(result.Type);
                    await TranTypeProceedAsync();
                }
                else
                    DesktopClient.SetInputText(string.Empty);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.TranTypeLookupAsync", String.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Accepts the input only when its trimmed upper-case form equals a listed type exactly,
        /// for example "return " becomes "RETURN". Any type other than the first sets the return
        /// flag.
        /// </summary>
        public async override Task TranTypeProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                string tranType = _TransactionType.FirstOrDefault(t => t.Equals(DesktopClient.activeTextBox.Text.Trim().ToUpper()));
                if (!tranType.IsNullOrEmpty())
                {
                    CurrentField.Value = tranType;
                    _UseReturnTransaction = (tranType.Equals(_TransactionType.First())) ? false : true;
                    DesktopClient.PlaySuccess();
                    // Chargeable parts, flagged "Y" in UDF_1 when the profile allows them, ask for
                    // a price before the warehouse. Other parts go straight to the warehouse step.
                    if (DeviceSettings.CurrentProfile.HasPartsUsageAllowChargeableParts && _currentItem.UDF_1.NullToEmptyString().ToUpper().Equals("Y"))
                        SetInputToPrice();
                    else
                        await SetInputAfterItem();
                }
                else
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Please select or type valid Transaction Type.", false, false, false);
                    CurrentField.Value = string.Empty;
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.TranTypeProceedAsync", String.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Accepts only a positive price. A failed parse leaves the value at 0, so "abc" is
        /// rejected the same way as "0"; "12.50" is stored as ValueAsDecimal and later posted as
        /// the line price.
        /// </summary>
        public async override Task PriceProceedAsync()
        {
            DesktopClient.Announce();

            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                CurrentField.Value = DesktopClient.activeTextBox.Text.Trim();
                Decimal parsedPrice;
                Decimal.TryParse(CurrentField.Value.ToString(), out parsedPrice);
                if (parsedPrice <= 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Not a valid price.", false, false, false);
                    DesktopClient.ActivateInputFor(priceField);
                    return;
                }
                DesktopClient.PlaySuccess();
                CurrentField.ValueAsDecimal = parsedPrice;                
                await SetInputAfterItem();
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.PriceProceedAsync", String.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Shows the user's warehouses whose ERP code contains the filter. A choice goes through
        /// WarehouseProceedAsync; cancelling clears the input.
        /// </summary>
        public async override Task WarehouseLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                string strFilter = DesktopClient.activeTextBox.FilterText.Trim();
                // Three characters equal the warehouse field's MaxLength, so that filter is
                // dropped and the full list is shown.
                if (!strFilter.IsNullOrEmpty() && strFilter.Length == 3)    //Hit end...
                    strFilter = "";
                var result = await DesktopClient.ShowLookupAsync("Warehouse Lookup", null, DeviceSettings.UserWarehouses
                    .Select(s => new { Warehouse = s.ERPCode, Description = s.Description})
                    .Where(w => w.Warehouse.Contains(strFilter)).ToSortedBindingList());

                if (result != null)
                {
                    DesktopClient.SetInputText(result.Warehouse);
                    await WarehouseProceedAsync();
                }
                else
                    DesktopClient.SetInputText(string.Empty);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.WarehouseLookupAsync", String.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Accepts only a warehouse from the user's list that the profile also allows for parts
        /// usage. It records the code as the device's current warehouse and its multi-bin setting.
        /// For a single-bin warehouse it refreshes available stock from the server before going on
        /// to the bin step.
        /// </summary>
        public async override Task WarehouseProceedAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                Warehouse foundWhse = DeviceSettings.UserWarehouses.FirstOrDefault(w => w.ERPCode == DesktopClient.activeTextBox.Text.Trim());
                if (foundWhse != null)
                {
                    if (!await IsWarehouseAllowedForProfileAsync(foundWhse.ERPCode.NullToEmptyString(), ExtensionMethod.TransactionCode.PartsUsage, false))
                    {
                        CurrentField.Value = string.Empty;
                        // A warehouse not allowed by the profile clears the field and moves focus
                        // to the item field.
                        DesktopClient.ActivateInputFor(itemNumberField);
                        return;
                    }

                    DesktopClient.PlaySuccess();                    
                    // One chained assignment stores the code both on the device settings and in
                    // the field, so later URLs read DeviceSettings.CurrentWarehouseCode.
                    DeviceSettings.CurrentWarehouseCode = this.CurrentField.Value = DesktopClient.GetInputText().Trim();
                    this.UseMultiBin = foundWhse.IsMultiBin;
                    // The text shown is "code | (MB) description" for multi-bin warehouses and
                    // "code | description" otherwise, for example "001 | (MB) Main".
                    this.CurrentField.Text = string.Format("{0} | {1}{2}", foundWhse.ERPCode, (foundWhse.IsMultiBin) ? "(MB) " : "", foundWhse.Description);
                    if (!this.UseMultiBin)
                    {
                        ResponseSet oResult = await GetItemWarehouseQtyAvailableAsync();
                        if (oResult == null)
                        {
                            await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while retrieveng available quantity for item.", false, false, false);
                            CurrentField.Value = string.Empty;
                            return;
                        }
                        if (!oResult.ErrorDescription.IsNullOrEmpty())
                        {
                            await DesktopClient.ShowMessageBoxAsync("Error", oResult.ErrorDescription, false, false, false);
                            CurrentField.Value = string.Empty;
                            return;
                        }

                        DesktopClient.PlaySuccess();
                        // Single-bin warehouses have no bin step to supply a quantity, so the
                        // item-in-warehouse total replaces both QtyOH and the line's
                        // QuantityAvailable.
                        QtyOH = _currentItem.QuantityAvailable = oResult.DecimalValue;
                    }

                    SetInputAfterWarehouse();
                    DesktopClient.ActivateInputFor(CurrentField);
                }
                else
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Please select or type valid warehouse that you have access to.", false, false, false);                    
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.WarehouseProceed", String.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Lists bins for the current item, warehouse and line, keeping those whose ID matches the
        /// filter through ContainsOrStartsWith. On-hand is shown divided by the UOM conversion
        /// factor: 24 on hand with factor 12 shows 2.
        /// </summary>
        public async override Task BinLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                string strFilter = DesktopClient.activeTextBox.FilterText.Trim();

                Lookup<BinLookupMicro> oResult = await GetBinLookupAsync();
                // A null result and a server error text each show a message and leave the bin
                // prompt as it was.
                if (oResult == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while loading Bin numbers.", false, false, false);
                    return;
                }
                if (oResult.ErrorDescription != null && !string.IsNullOrEmpty(oResult.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResult.ErrorDescription, false, false, false);
                    return;
                }
                //Filter
                var results = oResult.RecordList.Select(s => new
                { 
                    Bin = s.BinID,
                    QtyAvail = "Qty Avail: " + (s.QtyOnHand / _CurrentUOM.ConversionFactor).ToString(DeviceSettings.DigitPattern)
                }).Where(i => i.Bin.ContainsOrStartsWith(strFilter)).ToSortedBindingList();

                var result = await DesktopClient.ShowLookupAsync("Bin Lookup", null, results);
                if (result != null)
                {
                    DesktopClient.SetInputText(result.Bin);
                    await BinProceedAsync();
                }
            }            
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.BinLookupAsync", String.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Validates the entered bin without skipping the pallet check. On success it stores the
        /// bin as CurrentBinCode, takes QtyOH from the response, and goes on to the pallet or lot,
        /// serial or quantity step.
        /// </summary>
        public async override Task BinProceedAsync()
        {
            DesktopClient.Announce();

            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                ResponseSet oResponse = await GetValidateBinResponseAsync(DesktopClient.GetInputText().Trim(), false);
                if (oResponse == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating Bin location.", false, false, false);
                    CurrentField.Value = string.Empty;
                    return;
                }
                else if (oResponse.ErrorDescription != null && !string.IsNullOrEmpty(oResponse.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription, false, false, false);
                    CurrentField.Value = string.Empty;
                    return;
                }

                DesktopClient.PlaySuccess();
                CurrentBinCode = CurrentField.Value = DesktopClient.GetInputText().Trim();
                DesktopClient.SetInputText(CurrentBinCode);
                // Kept in stock units, as the quantity check compares it with them.
                QtyOH = oResponse.DecimalValue;
                SetInputAfterBin();
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.BinProceedAsync", String.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Lists pallets for the current bin and item. Unlike the other lookups, it filters on the
        /// input Text rather than FilterText, and keeps IDs that start with it.
        /// </summary>
        public async override Task PalletLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                string strFilter = DesktopClient.activeTextBox.Text.Trim();
                Lookup<PalletLookup> oResult = await GetPalletLookupAsync();
                if (oResult == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while loading pallets.", false, false, false);
                    return;
                }
                if (oResult.ErrorDescription != null && !string.IsNullOrEmpty(oResult.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResult.ErrorDescription, false, false, false);
                    return;
                }

                var results = oResult.RecordList.Select(s => new { PalletID = s.PalletID }).Where(i => i.PalletID.StartsWith(strFilter)).ToSortedBindingList();

                var result = await DesktopClient.ShowLookupAsync("Pallet Lookup", null, results);
                if (result != null)
                {
                    DesktopClient.SetInputText(result.PalletID);
                    await PalletProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.PalletLookupAsync", String.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// An empty entry skips the pallet. The bin is then checked again with skipPallet true, to
        /// get the quantity outside pallets. A typed pallet must be confirmed by BooleanValue, and
        /// its quantity becomes QtyOH.
        /// </summary>
        public async override Task PalletProceedAsync()
        {
            DesktopClient.Announce();

            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                DesktopClient.Announce();
                string strInputValue = DesktopClient.GetInputText().Trim();                

                if (strInputValue.IsNullOrEmpty())	// Skip Pallet...<Enter> only
                {
                    CurrentField.Value = strInputValue;
                    // Clearing CurrentPallet makes the lot, serial and print requests send an
                    // empty pallet number.
                    CurrentPallet = null;

                    ResponseSet oResult = await GetValidateBinResponseAsync(CurrentBinCode, true);
                    if (oResult == null)
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while retrieveng Bin quantity.", false, false, false);
                        CurrentField.Value = string.Empty;
                        return;
                    }
                    if (!oResult.ErrorDescription.IsNullOrEmpty())
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", oResult.ErrorDescription, false, false, false);
                        CurrentField.Value = string.Empty;
                        return;
                    }

                    DesktopClient.PlaySuccess();
                    QtyOH = oResult.DecimalValue;
                    SetInputAfterPallet();
                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                }                
                else
                {
                    ResponseSet oResult = await ValidatePalletAsync(strInputValue);
                    if (oResult == null)
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating pallet.", false, false, false);
                        CurrentField.Value = string.Empty;
                        return;
                    }
                    if (!oResult.ErrorDescription.IsNullOrEmpty())
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", oResult.ErrorDescription, false, false, false);
                        CurrentField.Value = string.Empty;
                        return;
                    }
                    if (!oResult.BooleanValue)
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", "Invalid Pallet.", false, false, false);
                        CurrentField.Value = string.Empty;
                        return;
                    }

                    CurrentField.Value = strInputValue;
                    // Only the ID is kept. Later lot and serial requests and print data read
                    // CurrentPallet.PalletID.
                    CurrentPallet = new PalletInfoSet() { PalletID = strInputValue };
                    QtyOH = oResult.DecimalValue;
                    SetInputAfterPallet();
                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.PalletProceedAsync", String.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Lists lot or serial numbers for the current item, warehouse, bin and pallet. Items whose
        /// Valuation contains "5" get the Lot picker and messages; all others get Serial. The
        /// choice goes through LotProceedAsync or SerialProceedAsync.
        /// </summary>
        public async override Task LotSerialLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                string strFilter = DesktopClient.activeTextBox.FilterText.Trim();

                Lookup<LotSnLookup> oResult = await GetLotSerialLookupAsync();
                if (oResult == null)
                {
                    if (_currentItem.Valuation.Contains("5"))
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while loading Lot numbers.", false, false, false);
                    }
                    else
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while loading Serial numbers.", false, false, false);
                    }
                    CurrentField.Value = string.Empty;
                    return;
                }
                if (oResult.ErrorDescription != null && !string.IsNullOrEmpty(oResult.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResult.ErrorDescription, false, false, false);
                    CurrentField.Value = string.Empty;
                    return;
                }

                // Lot quantities are divided by the UOM conversion factor; serial quantities are
                // shown as returned, without conversion.
                if (_currentItem.Valuation.Contains("5"))
                {
                    //Filter
                    var results = oResult.RecordList.Select(s => new
                    {
                        LotNo = s.LotSerialNo,
                        QtyAvail = "Qty Avail: " + (s.QtyOnHand / _CurrentUOM.ConversionFactor).ToString(DeviceSettings.DigitPattern)
                    }).Where(i => i.LotNo.ContainsOrStartsWith(strFilter)).ToSortedBindingList();

                    var result = await DesktopClient.ShowLookupAsync("Lot", null, results);
                    if (result == null)
                    {
                        DesktopClient.ActivateInputFor(CurrentField.Name, "");
                        CurrentField.Value = string.Empty;
                        return;
                    }

                    DesktopClient.SetInputText(result.LotNo.Trim());
                    await LotProceedAsync();
                }
                else
                {
                    //Filter
                    var results = oResult.RecordList.Select(s => new
                    {
                        SerialNo = s.LotSerialNo,
                        QtyAvail = "Qty Avail: " + s.QtyOnHand.ToString(DeviceSettings.DigitPattern)
                    }).Where(i => i.SerialNo.ContainsOrStartsWith(strFilter)).ToSortedBindingList();

                    var result = await DesktopClient.ShowLookupAsync("Serial", null, results);
                    if (result == null)
                    {
                        DesktopClient.ActivateInputFor(CurrentField.Name, "");
                        return;
                    }

                    DesktopClient.SetInputText(result.SerialNo.Trim());
                    await SerialProceedAsync();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.LotSerialLookup", String.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Accepts the lot and moves to the quantity prompt. For issues the lot is validated and
        /// its quantity becomes QtyOH. For returns no validation runs and QtyOH is set to 0, which
        /// the return path never checks against.
        /// </summary>
        public async override Task LotProceedAsync()
        {
            DesktopClient.Announce();

            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                CurrentField.Value = DesktopClient.activeTextBox.Text.Trim();

                if (_UseReturnTransaction)
                {
                    QtyOH = 0;
                }
                else
                {
                    ResponseSet oValidateResult = await GetValidateLotSerialResponseAsync(DesktopClient.activeTextBox.Text.Trim());
                    if (oValidateResult == null)
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating Lot number.", false, false, false);
                        return;
                    }
                    if (oValidateResult.ErrorDescription != null && !string.IsNullOrEmpty(oValidateResult.ErrorDescription))
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", oValidateResult.ErrorDescription, false, false, false);
                        return;
                    }

                    QtyOH = oValidateResult.DecimalValue;
                }

                DesktopClient.PlaySuccess();                
                CurrentLotCode = CurrentField.Value;                
                // The quantity field becomes current before the scan-each helpers run, because
                // SetQuantityForScanEachItem only posts automatically when CurrentField is
                // qtyField.
                CurrentField = qtyField;
                DisplayQuantities();
                SetQuantityForScanEach(_currentItem.ItemCode);
                DesktopClient.ActivateInputFor(CurrentField.Name, "");
                // In scan-each mode this submits a quantity of 1 at once; otherwise it just leaves
                // the quantity prompt active.
                SetQuantityForScanEachItem();                
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.LotProceed", String.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }
        
        /// <summary>
        /// Validates the entered quantity, checks it against available stock and the quantity
        /// remaining, optionally turns a negative issue into a return, and then posts the line to
        /// the server. After a successful post it caches print data, moves to the next prompt, and
        /// prints when the print method is Auto or Prompt.
        /// </summary>
        public async override Task QuantityProceedAsync()
        {
            DesktopClient.Announce();

            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                // The number of post calls comes from the base application. It multiplies the
                // quantity checked against stock, and the post loop below repeats that many times.
                int iNumOfCalls = GetNumberOfPopulateCalls();

                // The base QtyProceed check runs first. When it fails, it is taken to have
                // reported the problem already, so this method only returns.
                if (!(await QtyProceed(_currentItem, ShowsScanEach, DeviceSettings.CurrentProfile.HasPartsUsageAllowNegativeIssue, false, DesktopClient.activeTextBox.Text.Trim())) )
                {
                    return;
                }

                CurrentField.Value = DesktopClient.activeTextBox.Text.Trim();
                // In scan-each mode the quantity is always 1 and the text is not parsed.
                decimal iOrigQty = decimal.One;
                if (!ScanEach)
                {
                    CurrentField.FormatText(DeviceSettings.CurrentCompany.NumberOfDecimalPlacesInQty);
                    if (!decimal.TryParse(CurrentField.Value.ToString(), out iOrigQty))
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", "Not a valid quantity.", false, false, false);
                        DesktopClient.ActivateInputFor(qtyField);
                        return;
                    }
                }

                // Converts the entered quantity to stock units for the stock check. For example, 2
                // entered with factor 12 and one call gives 24; with QtyOH 20, the message reports
                // 2 against 20 / 12 available.
                decimal iValQty = iOrigQty * _CurrentUOM.ConversionFactor * iNumOfCalls;
                decimal iOrigOH = QtyOH / _CurrentUOM.ConversionFactor;
                // The stock check is skipped for items with an empty Valuation and for returns.
                if (QtyOH < iValQty && !_currentItem.Valuation.IsNullOrEmpty() && !this._UseReturnTransaction)
                {                    
                    await DesktopClient.ShowMessageBoxAsync(Title, string.Format("Quantity {0} exceeds quantity available {1}.", iOrigQty.ToString(DeviceSettings.DigitPattern), iOrigOH.ToString(DeviceSettings.DigitPattern)), false, false, false);
                    DesktopClient.ActivateInputFor(qtyField);
                    return;
                }

                // Remaining is ordered minus backordered minus shipped, and it is compared with
                // the quantity as entered, before conversion. For example, 10 ordered, 2
                // backordered and 7 shipped leave 1, so entering 3 either asks for confirmation or
                // is refused, depending on the profile. Returns, items outside the ticket and
                // scrap skip this check.
                decimal iQtyRemain = _currentItem.QuantityOrdered - _currentItem.QuantityBackOrdered - _currentItem.QuantityShipped;
                if (!_UseReturnTransaction && iQtyRemain < iOrigQty && !this._NonWTItem && !this.IsScrapSelected)
                {
                    if (DeviceSettings.CurrentProfile.HasPartsUsageAllowExceedQuantityRequired)
                    {
                        if (await DesktopClient.ShowMessageBoxAsync(Title, string.Format("Quantity {0} exceeds quantity remaining {1}. Continue?", iOrigQty.ToString(DeviceSettings.DigitPattern), iQtyRemain.ToString(DeviceSettings.DigitPattern)), true, false, false) == DialogResult.No)
                        {
                            DesktopClient.ActivateInputFor(qtyField);
                            return;
                        }
                    }
                    else
                    {
                        await DesktopClient.ShowMessageBoxAsync(Title, string.Format("Quantity {0} exceeds quantity remaining {1}.", iOrigQty.ToString(DeviceSettings.DigitPattern), iQtyRemain.ToString(DeviceSettings.DigitPattern)), false, false, false);
                        DesktopClient.ActivateInputFor(qtyField);
                        return;
                    }
                }

                // With negative issues allowed, a negative quantity on an issue asks whether to
                // turn it into a return. Yes sets the TranType field to RETURN, sets the return
                // flag, and makes both quantities positive; No clears the quantity.
                if (DeviceSettings.CurrentProfile.HasPartsUsageAllowNegativeIssue && iValQty < decimal.Zero && !this._UseReturnTransaction)
                {
                    if (await DesktopClient.ShowMessageBoxAsync(Title, "Do you want to perform Return transaction?", true, false, false) == DialogResult.No)
                    {
                        DesktopClient.ActivateInputFor(qtyField);
                        CurrentField.Value = string.Empty;
                        this._UseReturnTransaction = false;
                        return;
                    }
                    else
                    {
                        GetField("TranType").Value = _TransactionType[1];
                        this._UseReturnTransaction = true;
                        iOrigQty = Math.Abs(iOrigQty);
                        iValQty = Math.Abs(iValQty);
                    }
                }

                // The field shows the final entered quantity, now positive if it was converted to
                // a return.
                CurrentField.Value = iOrigQty.ToString();

                ResponseSet oResponse = new ResponseSet();
                // The loop runs once for each populate call, and only the last response is kept
                // for the checks below. A post is made only when ConnectItVersion is at or above
                // the threshold in the condition, or when the client is not in live mode.
                for (int i = 0; i < iNumOfCalls; i++)
                {
                    if (DesktopClient.ConnectItVersion() >= 16.0602 || !DesktopClient.AppHeaderModel.IsLiveMode)
                    {
                        // Scan-each posts one conversion factor of stock units, negated for
                        // returns. Other entries go through GetPopulateQty. Scrap drops the line
                        // key. The pallet is sent only when pallets are allowed in a multi-bin
                        // warehouse, and the price only for chargeable parts.
                        PopulatePartsUsageItem ItemToPost = new PopulatePartsUsageItem()
                        {
                            MasUserID = DeviceSettings.CurrentUser.UserCode,
                            DeviceID = DeviceSettings.DeviceId,
                            WarehouseCode = DeviceSettings.CurrentWarehouseCode,
                            ItemCode = _currentItem.ItemCode,
                            LineKey = (IsScrapSelected) ? string.Empty : LineKey,
                            Valuation = _currentItem.Valuation,
                            UOM = StandardUOM,
                            Qty = (ScanEach) ? ((_UseReturnTransaction) ? -_CurrentUOM.ConversionFactor : _CurrentUOM.ConversionFactor) : GetPopulateQty(iValQty),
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
                            PalletID = (DeviceSettings.CurrentProfile.HasPartsUsageAllowUsePallets && UseMultiBin) ? palletField.Value.NullToEmptyString() : string.Empty,
                            Price = (DeviceSettings.CurrentProfile.HasPartsUsageAllowChargeableParts && _currentItem.UDF_1.NullToEmptyString().ToUpper().Equals("Y")) ? priceField.ValueAsDecimal : decimal.Zero,
                            IsScrap = DesktopClient.CurrentApplication.IsScrapSelected || _currentItem.IsScrap ? "Y" : "N"

                        };
                        oResponse = await DesktopClient.PostJsonResponseSetAsync($"Populate/PostPopulatePartsUsageTransaction?companyCode={DeviceSettings.CurrentCompanyCode}&appModule={DeviceSettings.CurrentCompany.ApplicationModule}",
                            ItemToPost, "Writing collected data..", true, 45);
                    }
                }

                // A missing response, or one whose BooleanValue is false, shows an error and
                // leaves the quantity prompt unposted and unadvanced.
                if (oResponse == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while collecting data.", false, false, false);
                    DesktopClient.UnlockScreen();
                    return;
                }

                if (!oResponse.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription, false, false, false);
                    DesktopClient.UnlockScreen();
                    return;
                }

                DesktopClient.PlaySuccess();
                // The server's running total for the line replaces the local scanned quantity.
                _currentItem.QtyScanned = oResponse.DecimalValue;
                // Lot-tracked items, whose Valuation contains "5", put the lot on the label; other
                // items get an empty lot/serial.
                AddPrintDataToCache((CurrentItem.Valuation.Contains("5")) ? CurrentLotCode : string.Empty);                
                // Moves to the next prompt before printing, so the print step activates the prompt
                // that follows this line.
                await QuantitySerialProceedAsync(this._currentItem);
                if (DeviceSettings.PrinterConfig.PrintMethod == PrintConfig.LabelPrintMethod.Auto | DeviceSettings.PrinterConfig.PrintMethod == PrintConfig.LabelPrintMethod.Prompt)
                    await DoPrintAsync();
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.QuantityProceed", String.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Posts one serial as one unit, or minus one for a return. It first checks the quantity
        /// remaining, then validates the serial, and posts in the current UOM. After a successful
        /// post it updates local totals, so IsItemCompleted can end the serial loop.
        /// </summary>
        public async override Task SerialProceedAsync()
        {
            DesktopClient.Announce();

            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                CurrentField.Value = DesktopClient.activeTextBox.Text.Trim();
                string serial = DesktopClient.GetInputText().Trim();
                decimal iQty = (_UseReturnTransaction) ? -1 : 1;

                // Remaining is ordered minus backordered minus shipped. For example, 5 ordered and
                // 5 shipped leave 0, which is less than 1, so the serial is refused or needs
                // confirmation, depending on the profile.
                decimal iQtyRemain = _currentItem.QuantityOrdered - _currentItem.QuantityBackOrdered - _currentItem.QuantityShipped;
                if (iQtyRemain < iQty && !_UseReturnTransaction && !this._NonWTItem)
                {
                    if (DeviceSettings.CurrentProfile.HasPartsUsageAllowExceedQuantityRequired)
                    {
                        if (await DesktopClient.ShowMessageBoxAsync(Title, string.Format("Quantity {0} exceeds quantity remaining {1}. Continue?", iQty.ToString(DeviceSettings.DigitPattern), iQtyRemain.ToString(DeviceSettings.DigitPattern)), true, false, false) == DialogResult.No)
                        {
                            CurrentField.Value = string.Empty;
                            return;
                        }
                    }
                    else
                    {
                        await DesktopClient.ShowMessageBoxAsync(Title, string.Format("Quantity {0} exceeds quantity remaining {1}.", iQty.ToString(DeviceSettings.DigitPattern), iQtyRemain.ToString(DeviceSettings.DigitPattern)), false, false, false);
                        CurrentField.Value = string.Empty;
                        return;
                    }
                }

                ResponseSet oResponse = await GetValidateLotSerialResponseAsync(serial);
                if (oResponse == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while validating Serial number.", false, false, false);
                    CurrentField.Value = string.Empty;
                    return;
                }
                if (oResponse.ErrorDescription != null && !string.IsNullOrEmpty(oResponse.ErrorDescription))
                {
                    // Any server error containing "duplicated" is shown as "Serial already
                    // exists!"; other errors are shown as returned.
                    if (oResponse.ErrorDescription.Contains("duplicated"))
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", "Serial already exists!", false, false, false);
                    }
                    else
                    {
                        await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription, false, false, false);
                    }
                    CurrentField.Value = string.Empty;
                    return;
                }

                CurrentSerial = CurrentField.Value;
                oResponse = new ResponseSet();
                // The same version or non-live condition as the quantity post decides whether this
                // serial is actually sent.
                if (DesktopClient.ConnectItVersion() >= 16.0602 || !DesktopClient.AppHeaderModel.IsLiveMode)
                {
                    PopulatePartsUsageItem ItemToPost = new PopulatePartsUsageItem()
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
                        LineKey = (IsScrapSelected) ? string.Empty : LineKey,
                        EnableAutoSend = DeviceSettings.CurrentProfile.HasPartsUsageAutoSend,
                        EmployeeNumber = CurrentEmployee == null ? string.Empty : CurrentEmployee.ToString(),
                        PalletID = (DeviceSettings.CurrentProfile.HasPartsUsageAllowUsePallets && UseMultiBin) ? palletField.Value.NullToEmptyString() : string.Empty,
                        Price = (DeviceSettings.CurrentProfile.HasPartsUsageAllowChargeableParts && _currentItem.UDF_1.NullToEmptyString().ToUpper().Equals("Y")) ? priceField.ValueAsDecimal : decimal.Zero,
                        IsScrap = DesktopClient.CurrentApplication.IsScrapSelected || _currentItem.IsScrap ? "Y" : "N"

                    };
                    oResponse = await DesktopClient.PostJsonResponseSetAsync($"Populate/PostPopulatePartsUsageTransaction?companyCode={DeviceSettings.CurrentCompanyCode}&appModule={DeviceSettings.CurrentCompany.ApplicationModule}",
                        ItemToPost, "Writing collected data..", true, 45);
                }
                if (oResponse == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while collecting data.", false, false, false);
                    DesktopClient.UnlockScreen();
                    CurrentField.Value = string.Empty;
                    return;
                }

                // An error text and a false BooleanValue are checked separately. Both clear the
                // field, but only the BooleanValue case also unlocks the screen.
                if (oResponse.ErrorDescription != null && !string.IsNullOrEmpty(oResponse.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription, false, false, false);
                    CurrentField.Value = string.Empty;
                    return;
                }

                if (!oResponse.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", oResponse.ErrorDescription, false, false, false);
                    DesktopClient.UnlockScreen();
                    CurrentField.Value = string.Empty;
                    return;
                }

                DesktopClient.PlaySuccess();
                // Lowers local stock by the posted unit. Because iQty is -1 for a return, a return
                // raises it by one.
                QtyOH -= iQty;

                // Scrap serials do not count toward the line. Otherwise, for example, shipped 4 of
                // 5 becomes 5, and IsItemCompleted then returns to the item prompt.
                if (!IsScrapSelected)
                {
                    _currentItem.QtyScanned = oResponse.DecimalValue;
                    _currentItem.QuantityShipped += iQty;
                }
                // Labels a serial-tracked unit with its own serial.
                AddPrintDataToCache(CurrentSerial);                
                await QuantitySerialProceedAsync(this._currentItem);
                if (DeviceSettings.PrinterConfig.PrintMethod == PrintConfig.LabelPrintMethod.Auto | DeviceSettings.PrinterConfig.PrintMethod == PrintConfig.LabelPrintMethod.Prompt)
                    await DoPrintAsync();
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.SerialProceed", String.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Chooses the prompt after a successful post. Outside scan-each mode, a lot, bin or plain
        /// quantity sends the user back to the item prompt, while serials stay on the serial prompt
        /// until the line is complete. In scan-each mode, serial items or ScanEachItem count the
        /// scan and return to the item prompt; other items stay on Quantity with the count shown.
        /// </summary>
        public async override Task QuantitySerialProceedAsync(CurrentItemModel currentItem)
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                if (!DesktopClient.CurrentApplication.ScanEach)
                {
                    CurrentField.Visible = false;
                    DesktopClient.activeTextBox.Text = "";
                    // A lot entry ends the item, so the lot is cleared before the next item
                    // starts.
                    if (CurrentLotCode.Length > 0)
                    {
                        CurrentLotCode = "";
                        CurrentField = GetField("Item");
                    }
                    else if (CurrentSerial.NullToEmptyString().Length > 0)
                    {
                        // Counts one serial and shows the running count. The prompt stays on the
                        // serial field unless the line's shipped quantity has reached its required
                        // quantity.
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
                        return;
                    }
                    else if (CurrentBinCode.NullToEmptyString().Length > 0)
                    {
                        CurrentBinCode = "";
                        CurrentField = GetField("Item");
                    }
                    else
                        CurrentField = GetField("Item");
                    CurrentField.Value = "";
                    AdjustVisibleFields(CurrentField.Name);
                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                    return;
                }
                CurrentField.Value = "";
                // Valuation containing "6" marks serial items, which are counted one scan at a
                // time in scan-each mode.
                if (this.ScanEachItem || (currentItem.Valuation.Contains("6") && this.ScanEach))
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
                    // The QtyScanned field is updated only if the fields include one by that name.
                    if (this.Fields.Any(f => f.Name.Equals("QtyScanned")))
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
                LogWriterClass.WriteLog("MaterialIssuesApplication.QuantitySerialProceedAsync", String.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Asks for confirmation, then sends PostUrl to submit the collected batch. BooleanValue
        /// false shows the server's message; a positive Int32Value hands over to the transaction
        /// status check; zero means there was nothing to submit. Unless the user declined, the
        /// screen always returns to an empty work ticket prompt.
        /// </summary>
        public async override Task PostAsync()
        {
            DialogResult result = await DesktopClient.ShowMessageBoxAsync("Confirmation", "Do you want to submit the data you have collected to the server?", true, false, false);
            if (result == DialogResult.No)
            {
                DesktopClient.ActivateInputFor(CurrentField.Name, "");
                CurrentField.Value = string.Empty;
                DesktopClient.SetInputText(string.Empty);
                return;
            }

            // Waits up to 50 timeout units with light compression. A null result skips the
            // messages but still resets to the work ticket prompt.
            ResponseSet oResult = await DesktopClient.GetJsonAsync<ResponseSet>(PostUrl, "", true, 50, CompressionRequestMode.Light);
            if (oResult != null)
            {
                if (!oResult.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Server Error", string.Format("The server returned this message while trying to submit your collected data:\n{0}", oResult.ErrorDescription), false, false, false);
                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                }
                else if (oResult.Int32Value > 0)
                {
                    await CheckTranStatus(ExtensionMethod.TransactionCode.PartsUsage, string.Format("Collected data was sent to be imported. Press OK to continue or Results to see order status.")); 
                }
                else
                {
                    await DesktopClient.ShowMessageBoxAsync("No Data", "You must specify " + DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel + " before submitting to the server.", false, false, false);
                }
            }
            AdjustVisibleFields("WorkTicket");
            DesktopClient.ActivateInputFor("WorkTicket", "");
            CurrentField.Value = string.Empty;
            DesktopClient.SetInputText(string.Empty);
        }

        /// <summary>
        /// Clears the current input and opens the registered review application, passing the work
        /// ticket's string form as its argument.
        /// </summary>
        public async override Task OpenReviewAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {                
                CurrentField.Value = "";
                DesktopClient.activeTextBox.Text = "";
                DesktopClient.RunApplication(DesktopClient.RegisterReviewApp("MaterialIssuesReview"), false, _workTicket.ToString());
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.OpenReviewAsync", String.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Runs when print data exists or a print method is set. Manual mode only offers to turn
        /// manual printing off. Auto mode prints at once when the print factory accepts the data
        /// and auto-approves it. Every other case opens the print preparation screen and waits for
        /// it to close.
        /// </summary>
        public async override Task DoPrintAsync()
        {
            if (ITPrintData != null || DeviceSettings.PrinterConfig.PrintMethod != PrintConfig.LabelPrintMethod.NotDefined)
            {
                if (DeviceSettings.PrinterConfig.PrintMethod == PrintConfig.LabelPrintMethod.Manual)
                {
                    if (await DesktopClient.ShowMessageBoxAsync("Print", "Would you like to turn off manual printing?", true, false, false) == DialogResult.Yes)
                        DeviceSettings.PrinterConfig.PrintMethod = PrintConfig.LabelPrintMethod.NotDefined;
                    return;
                }
                else
                {
                    if (PrintFactory != null && await PrintFactory.SetPrintData((int)PrintTransType.INV, ITPrintData, null, null, null) && PrintFactory.AutoApproved
                        && DeviceSettings.PrinterConfig.PrintMethod == PrintConfig.LabelPrintMethod.Auto)
                    {
                        PrintFactory.PrintExecute();
                        DesktopClient.ActivateInputFor(CurrentField);
                    }
                    else
                    {
                        // Subscribes before opening the screen, so the closing handler can
                        // unsubscribe itself and clear the cached print data.
                        DesktopClient.OnPrintApplicationClosing += DesktopClient_OnPrintApplicationClosing;
                        DesktopClient.ShowPrintPrepare();
                    }
                }
            }
            else
            {
                // The no-data message appears only when print data is null and the print method is
                // NotDefined.
                await DesktopClient.ShowMessageBoxAsync("Print", "There is no data to print.", false, false, false);
            }
        }

        /// <summary>
        /// Converts a quantity into the amount posted to the server. Without a parsed GS1 barcode,
        /// it uses PopulateConversion: scan-each gives one conversion, and 24 with conversion 1
        /// gives 24. A GS1 barcode with its own quantity uses that: 5 with factor 12 gives 60. A
        /// GS1 barcode without a quantity multiplies the given value by the factor. The result is
        /// negated for returns when negative issues are allowed, and stored as the print quantity.
        /// </summary>
        public override decimal GetPopulateQty(decimal scannedQty)
        {
            decimal popQty = scannedQty;

            if (this.GS1Barcode == null || !this.GS1Barcode.ParseStatusOK)
            {
                popQty = ScanEach ? _CurrentUOM.PopulateConversion : scannedQty * _CurrentUOM.PopulateConversion;
            }
            else if (this.GS1Barcode.Quantity == decimal.Zero)
            {
                popQty = scannedQty * _CurrentUOM.ConversionFactor;
            }
            else
            {
                popQty = this.GS1Barcode.Quantity * _CurrentUOM.ConversionFactor;
            }

            // Only positive values are negated, so an amount that is already negative is not
            // flipped back.
            if (DeviceSettings.CurrentProfile.HasPartsUsageAllowNegativeIssue && _UseReturnTransaction && popQty > decimal.Zero)
            {
                popQty = -popQty;
            }

            // Stored on the item here, so AddPrintDataToCache, which runs after the post, labels
            // the same quantity that was sent.
            CurrentItem.QtyToPrint = popQty;

            return popQty;
        }

        /// <summary>
        /// Works on the item field's image. With an existing image, the user can view it full
        /// screen, retake it under a new name, cancel, or replace it under the same file name.
        /// Without one, a picture is taken under a new name built from the current time.
        /// </summary>
        public async override Task TakePictureAsync()
        {
            var fld = GetField("Item");
            var filename = fld.ScanImageFilename;
            if (!filename.IsNullOrEmpty() && fld.ScanImage != null)
            {
                var rslt = await DesktopClient.ShowMessageBoxOptionsAsync("Image", "View", "Retake", "Take New", "Cancel");
                if (rslt == DialogResult.Yes)
                {
                    var imageViewCam = new FullScreenImagePage() { BindingContext = new TransformImageViewModel() { ImageSource = fld.ScanImage.Source, Navigation = Navigation } };
                    await Navigation.PushAsync(imageViewCam);
                    return;
                }
                else if (rslt == DialogResult.Retry)
                {
                    filename = "";
                }
                else if (rslt == DialogResult.Cancel)
                {
                    return;
                }
                // otherwise just overwrite existing image.
            }
            if (filename.IsNullOrEmpty())
            {
                // New names start with "MI_" followed by the current time in the given format
                // string, ending in ".jpg".
                filename = $"MI_{DateTime.Now.ToString("yyyyMMddhhmmss")}.jpg";
            }
            Console.WriteLine(await DesktopClient.TakePicture(filename, fld));
            // Focus returns to the current prompt after the camera closes.
            if (CurrentField != null) DesktopClient.ActivateInputFor(CurrentField);
        }

        #endregion

        #region ==== Utility internal methods ====
        
        /// <summary>
        /// Builds every prompt field with its actions. The order of Fields sets the prompt order,
        /// and its first entry is the first prompt shown. Profile settings remove the employee
        /// prompt, add the inventory browse action for non-work-ticket items, and remove Review
        /// actions when review is not allowed.
        /// </summary>
        private void CreateInputFields()
        {
            employeeField = new Field
            {
                Name = "EmployeeNum",
                ReadOnly = false,
                Visible = true,
                Label = "Employee",
                Actions = new List<FieldAction>
                { new FieldAction("Enter", Resources.Tool_Enter, EmployeeNoProceed, ""),
                  DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupEmployeeNumber, EmployeeNoLookup),
                  new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard, "") }
            };
            // The work ticket prompt carries submit and print actions, so a batch can be sent or
            // printed between tickets.
            workTicketField = new Field(ShowImage)
            {
                Name = "WorkTicket",
                Visible = false,
                Label = DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel,
                ReadOnly = false,
                Actions = new List<FieldAction> { new FieldAction("Enter", Resources.Tool_Enter, WorkTicketProceed, ""),
                                                  DesktopClient.CreateLookupAction(true, WorkTicketLookup),
                                                  DesktopClient.CreateSubmitAction(Post, DeviceSettings.CurrentProfile.HasPartsUsageEnableSendButton),
                                                  DesktopClient.CreatePrintAction(DeviceSettings.CurrentUser.MFProfile.HasPartsUsageAllowPrint && DeviceSettings.PrinterConfig.AllowINVPrint, PrintQuantity),
                                                  new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard, "") }

            };            
            // The item prompt can scan, look up ticket lines, take pictures, submit, print and
            // toggle scan-each. Review is a context action on it.
            itemNumberField = new Field(ShowImage)
            {
                Name = "Item",
                Visible = false,
                Label = "Item Number",
                ReadOnly = false,
                Actions = new List<FieldAction> { new FieldAction("Enter", Resources.Tool_Enter, ItemProceed, ""),
                                                  DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupItemNumber, ItemLookup),
                                                  DesktopClient.CreateCameraAction(DeviceSettings.CurrentUser.MFProfile.HasPartsUsageAllowTakePicture, TakePicture),
                                                  DesktopClient.CreateSubmitAction(Post, DeviceSettings.CurrentProfile.HasPartsUsageEnableSendButton),
                                                  DesktopClient.CreatePrintAction(DeviceSettings.CurrentUser.MFProfile.HasPartsUsageAllowPrint && DeviceSettings.PrinterConfig.AllowINVPrint, PrintQuantity),
                                                  new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard, ""),
                                                  DesktopClient.CreateScanEachAction(ShowsScanEachOption, ToggleScanEachAtItemPrompt) },
                ContextActions = new List<FieldAction> { new FieldAction("Review", Resources.Review_btn, OpenReview, "") }
            };
            itemDescriptionField = new Field
            {
                Name = "ItemDescription",
                Visible = false,
                ReadOnly = true,
                Actions = new List<FieldAction>()
            };
            isScrapField = new Field
            {
                Name = "Scrap",
                Label = "Is Scrap",
                Visible = false,
                ReadOnly = true,
                Focusable = false,
                Actions = new List<FieldAction>()
            };
            // The verify prompt expects the certified prefix followed by the item code, checked in
            // VerifyItemProceedAsync.
            verifyItemField = new Field
            {
                Name = "VerifyItem",
                Label = "Verify Item",
                Visible = false,
                ReadOnly = false,
                ReadString = "verify item",
                Actions = new List<FieldAction> { new FieldAction("Enter", Resources.Tool_Enter, VerifyItemProceed, ""),                                                 
                                                  new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard, "") }
            };
            // UOM is read-only; SetInputAfterVerifyItem fills it from the line.
            uomField = new Field
            {
                Name = "UOM",
                Label = "UOM",
                Visible = false,
                ReadOnly = true,
                ReadString = "unit of measure",
                Actions = new List<FieldAction> { new FieldAction("Enter", Resources.Tool_Enter, UOMProceed, ""),
                                                  DesktopClient.CreateLookupAction(true, UOMLookup) }
            };            
            tranTypeField = new Field
            {
                Name = "TranType",
                Label = "Tran Type",
                Visible = false,
                ReadOnly = false,
                ReadString = "transaction type",
                Actions = new List<FieldAction> { new FieldAction("Enter", Resources.Tool_Enter, TranTypeProceed, ""),
                                                  DesktopClient.CreateLookupAction(true, TranTypeLookup) }
            };
            priceField = new Field
            {
                Name = "Price",
                Label = "Price",
                Visible = false,
                ReadOnly = false,
                ReadString = "part price",
                AllowsEmpty = false,
                Actions = new List<FieldAction> { new FieldAction("Enter", Resources.Tool_Enter, PriceProceed, ""),
                                                  new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard, "") }
            };
            // Warehouse stays read-only unless the profile allows several warehouses. Codes are
            // limited to three characters and padded with zeros.
            warehouseField = new Field()
            {
                Name = "Warehouse",
                ReadOnly = (!DeviceSettings.CurrentProfile.HasPartsUsageAllowMultipleWarehouse),
                Visible = false,
                Label = "Warehouse",
                MaxLength = 3,
                NeedPadding0 = true,
                Actions = new List<FieldAction> { new FieldAction("Enter", Resources.Tool_Enter, WarehouseProceed, ""),
                                                  DesktopClient.CreateLookupAction(true, WarehouseLookup),
                                                  new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard, "") }
            };
            binLocationField = new Field()
            {
                Name = "Bin",
                Visible = false,
                ReadOnly = false,
                Label = "Bin",                
                Actions = new List<FieldAction> { new FieldAction("Enter", Resources.Tool_Enter, BinProceed, ""),
                                                  DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupBinNumber, BinLookup),
                                                  new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard, "") }
            };
            // Pallet input may be empty, which skips the pallet. Its length comes from the company
            // pallet setup, or 0 when there is none.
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
                Actions = new List<FieldAction> { new FieldAction("Enter", Resources.Tool_Enter, PalletProceed, ""),
                                                  DesktopClient.CreateLookupAction(true, PalletLookup),
                                                  new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard, "") }
            };
            // Quantity is numeric only. Its scrap action is removed or restored by
            // UpdateScrapAction.
            qtyField = new Field()
            {
                Name = "Quantity",
                Visible = false,
                ReadOnly = false,
                Label = "Quantity",
                NumericOnly = true,
                Actions = new List<FieldAction> { new FieldAction("Enter", Resources.Tool_Enter, QuantityProceed, ""),
                                                  new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard, ""),
                                                  DesktopClient.CreateScrapAction(DeviceSettings.CurrentProfile.HasPartsUsageAllowScrap, ScrapChecked) }
            };
            qtyAvailField = new Field()
            {
                Name = "QtyAvail",
                Visible = false,
                ReadOnly = true,
                Label = "Qty Avail",
                Actions = new List<FieldAction>()
            };
            reqIssdQtyField = new Field()
            {
                Name = "ReqIssdQty",
                Visible = false,
                ReadOnly = true,
                Label = "QtyReq/QtyIssued",
                Actions = new List<FieldAction>()
            };
            qtyRemainField = new Field()
            {
                Name = "QtyRemain",
                Visible = false,
                ReadOnly = true,
                Label = "Qty Remaining",
                Actions = new List<FieldAction>()
            };
            lotNumberField = new Field()
            {
                Name = "LotNumber",
                Visible = false,
                ReadOnly = false,
                Label = "Lot Number",
                Actions = new List<FieldAction> { new FieldAction("Enter", Resources.Tool_Enter, LotProceed, ""),
                                                  DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupLotNumber, LotSerialLookup),
                                                  new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard, ""),
                                                  DesktopClient.CreateScrapAction(DeviceSettings.CurrentProfile.HasPartsUsageAllowScrap, ScrapChecked) }
            };
            // The serial field's actions are replaced by SetSerialFieldActions whenever a serial
            // item reaches this prompt.
            serialNumberField = new Field()
            {
                Name = "SerialNumber",
                Visible = false,
                ReadOnly = false,
                Label = "Serial Number",
                Actions = new List<FieldAction> { new FieldAction("Enter", Resources.Tool_Enter, SerialProceed, ""),
                                                  DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupSerialNumber, LotSerialLookup),
                                                  DesktopClient.CreateSubmitAction(Post, DeviceSettings.CurrentProfile.HasPartsUsageEnableSendButton),
                                                  new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard, ""),
                                                  DesktopClient.CreateScrapAction(DeviceSettings.CurrentProfile.HasPartsUsageAllowScrap, ScrapChecked) }
            };
            Fields = new List<Field> { employeeField, workTicketField, itemNumberField, itemDescriptionField, isScrapField, verifyItemField, uomField, tranTypeField, priceField, warehouseField, binLocationField,
                palletField, qtyAvailField, reqIssdQtyField, qtyRemainField, lotNumberField, serialNumberField, qtyField };
            // Without the employee prompt, the work ticket field moves into first place and
            // becomes the starting prompt.
            if (!DeviceSettings.CurrentProfile.HasPartsUsagePromptEmployee)
                Fields.Remove(Fields[0]);
            if (DeviceSettings.CurrentProfile.HasPartsUsageAllowNonWTItems)
            {
                itemNumberField.ContextActions.Add(new FieldAction("Inventory", Resources.barcode_laser, OpenInventoryLookup, "Inventory"));                
            }
            if (!DeviceSettings.CurrentProfile.HasPartsUsageAllowReview)
            {
                // Removes Review context actions from every field, not just the item field.
                Fields.ForEach(f => f.ContextActions.RemoveAll(a => a.Name.Equals("Review")));
            }

            // Only the first field starts visible; the Proceed methods reveal the rest as they are
            // reached.
            CurrentField = Fields[0];
            CurrentField.Visible = true;
        }
        
        /// <summary>
        /// A synchronous entry point for the field action. It starts the async check without
        /// waiting, and that check reports its own errors.
        /// </summary>
        protected void VerifyItemProceed()
        {
            VerifyItemProceedAsync();
        }

        /// <summary>
        /// The scan must equal the trimmed certified prefix followed by the item code, exactly and
        /// with case counting. For example, prefix "CM" and item "A100" need "CMA100". A match
        /// hides the prompt and goes on to the UOM and warehouse steps.
        /// </summary>
        protected virtual async Task VerifyItemProceedAsync()
        {
            DesktopClient.Announce();

            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                CurrentField.Value = DesktopClient.activeTextBox.Text.Trim();
                string verifyString = DeviceSettings.CurrentProfile.CertifiedMaterialIssuePrefix.Trim() + _currentItem.ItemCode;
                if (!CurrentField.Value.Equals(verifyString))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Item is not verified. Please scan correct value.", false, false, false);
                    CurrentField.Value = string.Empty;
                    return;
                }

                DesktopClient.PlaySuccess();
                CurrentField.Value = string.Empty;
                CurrentField.Visible = false;
                await SetInputAfterVerifyItem();
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssue - VerifyItemProceedAsync", string.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }
        
        /// <summary>
        /// Asks for the bins of the current item in the current warehouse, filtered by line and
        /// return state, and flags whether pallets apply. An exception is logged, and the empty
        /// list created at the start is returned in its place.
        /// </summary>
        private async Task<Lookup<BinLookupMicro>> GetBinLookupAsync()
        {
            Lookup<BinLookupMicro> oResponse = new Lookup<BinLookupMicro>() { RecordList = new List<BinLookupMicro>() };

            try
            {
                oResponse = await DesktopClient.GetJsonAsync<Lookup<BinLookupMicro>>(string.Format("PartsUsage/BinLookup?companyCode={0}&warehouseCode={1}&itemCode={2}&workTicket={3}&lineKey={4}&" +
                    "appModule={5}&isReturnTransaction={6}&allowPallets={7}", ExtensionMethod.NullToEmptyString(DeviceSettings.CurrentCompany.ERPCode), DeviceSettings.CurrentWarehouseCode,
                    _currentItem.ItemCode.ToUrlFriendly(), _workTicket.WTNumber, this.LineKey,
                    DeviceSettings.CurrentCompany.ApplicationModule,
                    _UseReturnTransaction, (DeviceSettings.CurrentProfile.HasPartsUsageAllowUsePallets && UseMultiBin)), "Please wait. Loading Bin locations...");
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.GetBinLookupAsync", String.Format("Error raised: {0}", ex.Message), "None");
            }

            return oResponse;
        }

        /// <summary>
        /// Validates a bin for the current item and line. skipPallet true asks for the quantity
        /// outside pallets. An exception is logged and an empty ResponseSet is returned.
        /// </summary>
        private async Task<ResponseSet> GetValidateBinResponseAsync(string binCode, bool skipPallet)
        {            
            ResponseSet oResponse = new ResponseSet();
            try
            {
                oResponse = await DesktopClient.GetJsonAsync<ResponseSet>(string.Format("PartsUsage/ValidateBin?warehouseCode={0}&itemCode={1}&binCode={2}&skipPallet={3}&companyCode={4}&workTicket={5}&lineKey={6}&" +
                    "appModule={7}&isReturnTransaction={8}", DeviceSettings.CurrentWarehouseCode, _currentItem.ItemCode.ToUrlFriendly(), binCode.ToUrlFriendly(), skipPallet,
                    ExtensionMethod.NullToEmptyString(DeviceSettings.CurrentCompany.ERPCode), _workTicket.WTNumber, _currentItem.LineKey, DeviceSettings.CurrentCompany.ApplicationModule,
                    _UseReturnTransaction),
                    "Please wait. Validating Bin...");
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.GetValidateBinResponseAsync", String.Format("Error raised: {0}", ex.Message), "None");
            }

            return oResponse;
        }

        /// <summary>
        /// A synchronous entry point for the Inventory context action; the async browse reports its
        /// own errors.
        /// </summary>
        protected virtual void OpenInventoryLookup()
        {
            OpenInventoryLookupAsync();
        }

        /// <summary>
        /// Browses the inventory item list with the parts-usage settings. A chosen item is marked
        /// as outside the work ticket before ItemProceed runs, so its line lookup ignores the
        /// ticket.
        /// </summary>
        protected virtual async Task OpenInventoryLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
                DesktopClient.LockScreen("Loading... Please wait", true);

                string strFilter = DesktopClient.activeTextBox.FilterText.Trim();
                // The last argument is the inverse of the allow-exceed-quantity setting.
                ItemBindingService _service = new ItemBindingService(strFilter, string.Empty, (int)ExtensionMethod.TransactionCode.PartsUsage, !DeviceSettings.CurrentProfile.HasPartsUsageAllowExceedQuantityRequired);
                await _service.LoadQueuedPages();

                DesktopClient.UnlockScreen();
                sw.Stop();
                LogWriterClass.WriteLog("MaterialIssuesApplication.OpenInventoryLookupAsync", String.Format("Time to load items: {0}ms", sw.ElapsedMilliseconds), "None");

                ItemLookupMicro objInventory = await DesktopClient.ShowBoundItemLookupAsync("Inventory Item Lookup", _service);

                if (objInventory != null)
                {
                    DesktopClient.SetInputText(objInventory.ItemCode);
                    _NonWTItem = true;
                    ItemProceed();
                }
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.OpenInventoryLookupAsync", String.Format("Error raised: {0}", ex.Message), "None");
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync(Title + " Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Opens the warehouse step. The field is editable only when the profile allows several
        /// warehouses; even then, lines without a line key are locked unless their item code starts
        /// with "/". When the line names a warehouse, it must be in the user's list and allowed by
        /// the profile, and then the bin step follows at once.
        /// </summary>
        private async Task SetInputAfterItem()
        {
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
            // A line without a warehouse leaves the field empty, for the user to fill in.
            if (_currentItem.WarehouseCode.IsNullOrEmpty())
            {
                CurrentField.Value = string.Empty;
            }
            else
            {
                Warehouse foundWhse = DeviceSettings.UserWarehouses.FirstOrDefault(w => w.ERPCode == _currentItem.WarehouseCode.Trim());
                if (foundWhse != null)
                {
                    if (!await IsWarehouseAllowedForProfileAsync(foundWhse.ERPCode.NullToEmptyString(), ExtensionMethod.TransactionCode.PartsUsage, false))
                    {
                        CurrentField.Value = string.Empty;
                        DesktopClient.ActivateInputFor(itemNumberField);
                        return;
                    }
                    // Stores the whole warehouse, because the bin and pallet steps read IsMultiBin
                    // from DeviceSettings.CurrentWarehouse.
                    DeviceSettings.CurrentWarehouse = foundWhse;
                    CurrentField.Value = foundWhse.ERPCode;
                    this.UseMultiBin = foundWhse.IsMultiBin;
                    CurrentField.Text = string.Format("{0} | {1}{2}", foundWhse.ERPCode, (foundWhse.IsMultiBin) ? "(MB) " : "", foundWhse.Description);
                    SetInputAfterWarehouse();
                }
                else
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Please select or type valid warehouse that you have access to.", false, false, false);
                    // After an unknown warehouse, only lines outside the ticket return to the item
                    // prompt; ticket lines stay on the warehouse prompt.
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
            // Focuses whatever field is now current: the warehouse prompt, or the later prompt
            // that SetInputAfterWarehouse chose.
            DesktopClient.ActivateInputFor(CurrentField);
        }

        /// <summary>
        /// Sets the UOM, the transaction type and the next step for the chosen item. Ticket items
        /// use the sales UOM and other items the standard UOM. The conversion factor comes from
        /// UomEachQty, with populate and display conversions of 1. The standard UOM is kept for
        /// posting.
        /// </summary>
        protected async Task SetInputAfterVerifyItem()
        {
            uomField.Visible = true;
            CurrentField = GetField("UOM");            
            _CurrentUOM = new UnitOfMeasure { UOM = (!_NonWTItem) ? _currentItem.SalesUnitOfMeasure : _currentItem.StandardUnitOfMeasure, UOMType = UnitOfMeasure.Type.Sales, ConversionFactor = _currentItem.UomEachQty, PopulateConversion = decimal.One, DisplayConversion = decimal.One };
            CurrentField.Value = CurrentUOM = _CurrentUOM.UOM;
            StandardUOM = _currentItem.StandardUnitOfMeasure;
            CurrentField = tranTypeField;
            // Each item starts as an issue. The TranType field is shown, defaulting to ISSUE, only
            // when negative issues are allowed.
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
            if (DeviceSettings.CurrentProfile.HasPartsUsageAllowChargeableParts && _currentItem.UDF_1.NullToEmptyString().ToUpper().Equals("Y"))
                SetInputToPrice();
            else
                await SetInputAfterItem();
        }

        /// <summary>
        /// A bin prompt appears only in a multi-bin warehouse, for items whose code does not start
        /// with "/" or "*" and whose multi-bin handling is not disabled. Other items take the
        /// line's warehouse bin silently and go straight to the pallet step.
        /// </summary>
        private void SetInputAfterWarehouse()
        {
            binLocationField.Visible = true;
            CurrentField = binLocationField;
            if (DeviceSettings.CurrentWarehouse.IsMultiBin && !_currentItem.ItemCode.StartsWith("/") && !_currentItem.ItemCode.StartsWith("*") && !_currentItem.MultiBinDisabled)
            {
                CurrentField.ReadOnly = false;
                CurrentField.Focusable = true;
                CurrentField.Visible = true;
                CurrentField.Value = _currentItem.WhseBinLocation ?? "";
            }
            else
            {
                binLocationField.Value = this.CurrentBinCode = _currentItem.WhseBinLocation ?? "";
                binLocationField.ReadOnly = true;
                binLocationField.Focusable = false;
                binLocationField.Visible = false;
                SetInputAfterBin();
                return;
            }
            // The bin field is current here, so this only activates the bin prompt.
            SetQuantityForScanEachItem();
        }

        /// <summary>
        /// A pallet prompt follows only when pallets are allowed and the same multi-bin conditions
        /// as the bin step hold. Otherwise the lot, serial or quantity prompt follows.
        /// CurrentPallet is cleared first in both cases.
        /// </summary>
        private void SetInputAfterBin()
        {
            this.CurrentPallet = null;
            if (DeviceSettings.CurrentProfile.HasPartsUsageAllowUsePallets && DeviceSettings.CurrentWarehouse.IsMultiBin && !_currentItem.ItemCode.StartsWith("/") && !_currentItem.ItemCode.StartsWith("*") && !_currentItem.MultiBinDisabled)
            {
                CurrentField = palletField;
            }
            else // CurrentField is BinLocation...
            {
                SetInputAfterPallet();
            }
            DesktopClient.ActivateInputFor(CurrentField);
        }

        /// <summary>
        /// Picks the last prompt from Valuation: quantity by default, lot when it contains "5",
        /// serial when it contains "6". A GS1 lot or serial read from the item scan is pre-filled.
        /// The scrap selection is reset and the scrap actions and quantity fields are refreshed.
        /// </summary>
        private void SetInputAfterPallet()
        {
            IsScrapSelected = false;
            if (!_currentItem.Valuation.Contains("5") && !_currentItem.Valuation.Contains("6"))
            {
                CurrentField = qtyField;
            }
            if (_currentItem.Valuation.Contains("5"))
            {                
                CurrentField = lotNumberField;
            }
            // Tested last, so a Valuation containing both "5" and "6" ends on the serial prompt.
            if (_currentItem.Valuation.Contains("6"))
            {
                SetSerialFieldActions();
                CurrentField = serialNumberField;
            }
            // Only lot and serial prompts can take a GS1 value. The quantity prompt gets null and
            // keeps its value.
            var gs1Value = CurrentField == lotNumberField ? GS1Barcode?.LotCode : CurrentField == serialNumberField ? GS1Barcode?.SerialNo : null;
            if (!gs1Value.IsNullOrEmpty()) CurrentField.Value = gs1Value;
            UpdateScrapAction();
            DisplayQuantities();
        }

        /// <summary>
        /// The price prompt is pre-filled from UDF_D1 only when the profile asks for a default
        /// chargeable price; otherwise it starts empty.
        /// </summary>
        private void SetInputToPrice()
        {
            CurrentField = priceField;
            CurrentField.Value = (DeviceSettings.CurrentProfile.HasPartsUsageDefaultChargeablePrice) ? _currentItem.UDF_D1.NullToZeroDecimal().ToString(DeviceSettings.DigitPattern) : string.Empty;
            CurrentField.Visible = true;
            DesktopClient.ActivateInputFor(CurrentField);
        }

        /// <summary>
        /// In scan-each mode on the quantity prompt, it fills in 1 and submits at once. In every
        /// other case it just activates the current prompt.
        /// </summary>
        private void SetQuantityForScanEachItem()
        {
            if (ScanEach & CurrentField == qtyField)
            {
                CurrentField.Value = "1";
                QuantityProceed();
            }
            else
                DesktopClient.ActivateInputFor(CurrentField.Name, "");
        }

        /// <summary>
        /// Lists lot or serial numbers for the current item, warehouse, bin, pallet and line. Only
        /// the wait message depends on the item type. An exception is logged and the empty list
        /// created at the start is returned.
        /// </summary>
        private async Task<Lookup<LotSnLookup>> GetLotSerialLookupAsync()
        {            
            Lookup<LotSnLookup> oResponse = new Lookup<LotSnLookup>() { RecordList = new List<LotSnLookup>() };
            try
            {
                string strWaitMessage = string.Empty;
                string actionStr = string.Format("PartsUsage/LotSnLookup?warehouseCode={0}&itemCode={1}&binCode={2}&palletNo={3}&companyCode={4}&workTicket={5}&lineKey={6}&" +
                    "appModule={7}",
                    DeviceSettings.CurrentWarehouseCode, _currentItem.ItemCode.ToUrlFriendly(), CurrentBinCode.ToUrlFriendly(), (CurrentPallet == null) ? "" : CurrentPallet.PalletID,
                    ExtensionMethod.NullToEmptyString(DeviceSettings.CurrentCompany.ERPCode), _workTicket.WTNumber, _currentItem.LineKey,
                    DeviceSettings.CurrentCompany.ApplicationModule);
                if (_currentItem.Valuation.Contains("5"))
                {
                    strWaitMessage = "Please wait. Loading Lot numbers...";
                }
                else
                {
                    strWaitMessage = "Please wait. Loading Serial numbers...";
                }
                oResponse = await DesktopClient.GetJsonAsync<Lookup<LotSnLookup>>(actionStr, strWaitMessage);
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.GetLotSerialLookupAsync", String.Format("Error raised: {0}", ex.Message), "None");
            }

            return oResponse;
        }

        /// <summary>
        /// Validates one lot or serial for the current item and location. For serial returns it
        /// calls the return endpoint, by replacing the action name in the URL. An exception is
        /// logged and an empty ResponseSet is returned.
        /// </summary>
        private async Task<ResponseSet> GetValidateLotSerialResponseAsync(string lotSerialNo)
        {            
            ResponseSet oResponse = new ResponseSet();
            try
            {
                string strWaitMessage = string.Empty;                
                string actionStr = string.Format("PartsUsage/ValidateLotSerial?warehouseCode={0}&itemCode={1}&binCode={2}&lotSerialNo={3}" +
                    "&palletNo={4}&companyCode={5}&workTicket={6}&lineKey={7}&appModule={8}",
                    DeviceSettings.CurrentWarehouseCode, _currentItem.ItemCode.ToUrlFriendly(), CurrentBinCode.ToUrlFriendly(), lotSerialNo.ToUrlFriendly(),
                    (CurrentPallet == null) ? "" : CurrentPallet.PalletID, ExtensionMethod.NullToEmptyString(DeviceSettings.CurrentCompany.ERPCode), _workTicket.WTNumber, 
                    this.LineKey, DeviceSettings.CurrentCompany.ApplicationModule);
                if (_currentItem.Valuation.Contains("5"))
                {                    
                    strWaitMessage = "Please wait. Validating Lot number...";
                }
                else
                {
                    if (_UseReturnTransaction)
                        actionStr = actionStr.Replace("ValidateLotSerial", "ValidateSerial4Return");
                    strWaitMessage = "Please wait. Validating Serial number...";
                }
                oResponse = await DesktopClient.GetJsonAsync<ResponseSet>(actionStr, strWaitMessage);                
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.GetValidateLotSerialResponseAsync", String.Format("Error raised: {0}", ex.Message), "None");
            }

            return oResponse;
        }

        /// <summary>
        /// Has no try block, so an exception reaches ItemLookupAsync's catch and is shown there.
        /// </summary>
        private async Task<Lookup<UnresolvedLine>> GetUnresolvedLines()
        {
            return await DesktopClient.GetJsonAsync<Lookup<UnresolvedLine>>(
                string.Format("PartsUsage/ItemNumberLookup?companyCode={0}&tranCode={1}&workTicket={2}&allowChargeParts={3}&appModule={4}",
                ExtensionMethod.NullToEmptyString(DeviceSettings.CurrentCompany.ERPCode),
                (int)ExtensionMethod.TransactionCode.PartsUsage, _workTicket.ToString(), DeviceSettings.CurrentProfile.HasPartsUsageAllowChargeableParts, DeviceSettings.CurrentCompany.ApplicationModule));
        }

        /// <summary>
        /// Lists pallets in the current bin for the item, with return state. An exception is logged
        /// and the initial Lookup is returned.
        /// </summary>
        private async Task<Lookup<PalletLookup>> GetPalletLookupAsync()
        {
            Lookup<PalletLookup> oResponse = new Lookup<PalletLookup>();
            try
            {
                oResponse = await DesktopClient.GetJsonAsync<Lookup<PalletLookup>>(
                    string.Format("PartsUsage/PalletLookup?warehouseCode={0}&binLocation={1}&itemCode={2}&companyCode={3}&isReturnTransaction={4}", DeviceSettings.CurrentWarehouseCode,
                    CurrentBinCode, _currentItem.ItemCode, ExtensionMethod.NullToEmptyString(DeviceSettings.CurrentCompany.ERPCode), _UseReturnTransaction),
                    "Please wait. Loading pallets...");
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.GetPalletLookupAsync", String.Format("Error raised: {0}", ex.Message), "None");
            }

            return oResponse;
        }

        /// <summary>
        /// Toggles scrap on the running application, updates the icon to match, and returns focus
        /// to the current prompt.
        /// </summary>
        private void ScrapChecked()
        {
            DesktopClient.CurrentApplication.IsScrapSelected = !DesktopClient.CurrentApplication.IsScrapSelected;
            DesktopClient.SetScrapIcon(DesktopClient.CurrentApplication.IsScrapSelected);
            DesktopClient.ActivateInputFor(CurrentField);
        }

        /// <summary>
        /// Checks a pallet for the current item, bin and line. The quantity comes back in
        /// DecimalValue and validity in BooleanValue.
        /// </summary>
        protected async Task<ResponseSet> ValidatePalletAsync(string palletNo)
        {            
            ResponseSet oResponse = new ResponseSet();
            try
            {
                oResponse = await DesktopClient.GetJsonAsync<ResponseSet>(
                    string.Format("PartsUsage/ValidatePallet?warehouseCode={0}&binLocation={1}&itemCode={2}&palletNo={3}&companyCode={4}&workTicket={5}&lineKey={6}&appModule={7}" +
                    "&isReturnTransaction={8}", DeviceSettings.CurrentWarehouseCode, CurrentBinCode, _currentItem.ItemCode, palletNo, ExtensionMethod.NullToEmptyString(DeviceSettings.CurrentCompany.ERPCode),
                    _workTicket.SalesOrderNo, _currentItem.LineKey, DeviceSettings.CurrentCompany.ApplicationModule, _UseReturnTransaction),
                    "Please wait. Validating  pallet...");
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.ValidatePalletAsync", String.Format("Error raised: {0}", ex.Message), "None");
            }

            return oResponse;
        }

        /// <summary>
        /// Gets the item's total available quantity in the current warehouse. WarehouseProceedAsync
        /// uses it for single-bin warehouses.
        /// </summary>
        protected async Task<ResponseSet> GetItemWarehouseQtyAvailableAsync()
        {
            ResponseSet oResponse = new ResponseSet();
            try
            {
                oResponse = await DesktopClient.GetJsonAsync<ResponseSet>(
                    string.Format("PartsUsage/GetItemWarehouseQtyAvailable?warehouseCode={0}&itemCode={1}&companyCode={2}",
                    DeviceSettings.CurrentWarehouseCode, _currentItem.ItemCode, ExtensionMethod.NullToEmptyString(DeviceSettings.CurrentCompany.ERPCode)),
                    "Please wait. Retrieving available quantity...");
            }
            catch (Exception ex)
            {
                LogWriterClass.WriteLog("MaterialIssuesApplication.GetItemWarehouseQtyAvailableAsync", String.Format("Error raised: {0}", ex.Message), "None");
            }

            return oResponse;
        }

        /// <summary>
        /// Rebuilds the serial prompt's actions. Returns get only Enter, Submit and Keys, with no
        /// lookup or scrap. Issues also get the lookup, gated by the lot lookup permission, and the
        /// scrap action.
        /// </summary>
        protected void SetSerialFieldActions()
        {
            serialNumberField.Actions.Clear();
            if (_UseReturnTransaction)
            {
                serialNumberField.Actions = new List<FieldAction>() { new FieldAction("Enter", Resources.Tool_Enter, SerialProceed, ""),
                                                                      new FieldAction("Submit", Resources.Tool_Process, Post, ""),
                                                                      new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard, "") };
                return;
            }

            serialNumberField.Actions = new List<FieldAction>() { new FieldAction("Enter", Resources.Tool_Enter, SerialProceed, ""),
                                                                      DesktopClient.CreateLookupAction(DeviceSettings.CurrentUser.MFProfile.AllowLookupLotNumber, LotSerialLookup),
                                                                      new FieldAction("Submit", Resources.Tool_Process, Post, ""),
                                                                      new FieldAction("Keys", Resources.Tool_Keyboard, Show_Keyboard, ""),
                                                                      DesktopClient.CreateScrapAction(DeviceSettings.CurrentProfile.HasPartsUsageAllowScrap, ScrapChecked) };
        }

        /// <summary>
        /// Compares shipped with ordered minus backordered, both scaled by DisplayConversion. For
        /// example, 5 shipped against 7 ordered with 2 backordered counts as complete.
        /// </summary>
        protected bool IsItemCompleted()
        {
            return (_currentItem.QuantityShipped * _CurrentUOM.DisplayConversion >= (_currentItem.QuantityOrdered - _currentItem.QuantityBackOrdered) * _CurrentUOM.DisplayConversion);            
        }

        /// <summary>
        /// Replaces any earlier print data with the current item, location, lot or serial, employee
        /// and work ticket. The work ticket prints as sales order and WT number joined by "-", and
        /// the label quantity comes from QtyToPrint.
        /// </summary>
        protected void AddPrintDataToCache(string lotSerialNo)
        {
            this.ITPrintData = new ITPrintData();
            this.ITPrintData.LabelsQty = 0;
            this.ITPrintData.UserID = DeviceSettings.CurrentUser.UserCode.Trim();
            this.ITPrintData.CompanyCode = DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString();
            this.ITPrintData.WarehouseCode = DeviceSettings.CurrentWarehouseCode.NullToEmptyString();
            this.ITPrintData.ItemCode = CurrentItem.ItemCode;
            this.ITPrintData.ItemDescription = CurrentItem.ItemCodeDesc;
            this.ITPrintData.UOM = CurrentUOM;
            this.ITPrintData.BinLocation = CurrentBinCode.NullToEmptyString();
            this.ITPrintData.LotSerial = lotSerialNo;
            this.ITPrintData.Quantity = CurrentItem.QtyToPrint;
            if (CurrentEmployee != null)
            {
                this.ITPrintData.EmployeeNo = CurrentEmployee.ToString();
                this.ITPrintData.EmployeeDept = CurrentEmployee.DepartmentNumber;
                this.ITPrintData.EmployeeName = CurrentEmployee.EmployeeLastName + ", " + CurrentEmployee.EmployeeFirstName;
            }
            this.ITPrintData.WorkTicket = _workTicket.SalesOrderNo + "-" + _workTicket.WTNumber;
            this.ITPrintData.WTStep = _workTicket.ToString();
            this.ITPrintData.OrderNo = _workTicket.SalesOrderNo;
            this.ITPrintData.PalletNo = (CurrentPallet == null) ? string.Empty : CurrentPallet.PalletID;
            AddGS1DataForPrint(PrintTransType.INV);
        }

        /// <summary>
        /// Removes the scrap action from the quantity, lot and serial prompts for scrap lines and
        /// returns. Otherwise it adds the action to each prompt that lacks it, so repeated calls
        /// never duplicate it.
        /// </summary>
        private void UpdateScrapAction()
        {            
            if (_currentItem.IsScrap || _UseReturnTransaction)  //Remove Scrap..
            {
                FieldAction scrapAction = qtyField.Actions.FirstOrDefault(fa => fa.Name == "Scrap");
                if (scrapAction != null)
                    qtyField.Actions.Remove(scrapAction);
                scrapAction = lotNumberField.Actions.FirstOrDefault(fa => fa.Name == "Scrap");
                if (scrapAction != null)
                    lotNumberField.Actions.Remove(scrapAction);
                scrapAction = serialNumberField.Actions.FirstOrDefault(fa => fa.Name == "Scrap");
                if (scrapAction != null)
                    serialNumberField.Actions.Remove(scrapAction);
            }
            else //Add Scrap
            {
                if (!qtyField.Actions.Any(fa => fa.Name == "Scrap"))
                    qtyField.Actions.Add(DesktopClient.CreateScrapAction(DeviceSettings.CurrentProfile.HasPartsUsageAllowScrap, ScrapChecked));
                if (!lotNumberField.Actions.Any(fa => fa.Name == "Scrap"))
                    lotNumberField.Actions.Add(DesktopClient.CreateScrapAction(DeviceSettings.CurrentProfile.HasPartsUsageAllowScrap, ScrapChecked));                
                if (!serialNumberField.Actions.Any(fa => fa.Name == "Scrap"))
                    serialNumberField.Actions.Add(DesktopClient.CreateScrapAction(DeviceSettings.CurrentProfile.HasPartsUsageAllowScrap, ScrapChecked));
            }
        }

        /// <summary>
        /// Detaches itself first, so the handler runs once per print screen. It then drops the
        /// printed data and returns focus to the current prompt.
        /// </summary>
        protected virtual void DesktopClient_OnPrintApplicationClosing(object sender, EventArgs e)
        {
            DesktopClient.OnPrintApplicationClosing -= DesktopClient_OnPrintApplicationClosing;
            this.ITPrintData = null;
            DesktopClient.ActivateInputFor(CurrentField);
        }
        #endregion
    }
}
