/*
 * Drives a screen for reviewing and deleting make-to-stock work ticket entries in the current
 * warehouse. Init and every successful delete go through CheckItemsForDelete, which reloads the
 * entries, rebuilds the fields and opens the item lookup, or closes the application when nothing
 * is left. Picking an entry in the lookup, or typing its code, runs ItemProceedAsync. It fills the
 * read-only fields from CurrentDeleteItem and, by valuation, hands on to LotProceed, SerialProceed
 * or the Quantity field. The delete buttons placed on Quantity name DeleteItem, DeleteLot or
 * DeleteSerial as their action, and the async delete methods here each send CurrentDeleteItem to
 * the delete service with the make-to-stock transaction code.
 */
using Evtetro.WMS.Desktop;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Properties;
using Evtetro.WMS.Desktop.Repositories;
using Evtetro.WMS.Desktop.Services;
using Evtetro.WMS.Desktop.Services.ReviewItemsService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// Shares state with the base application through CurrentDeleteItem, CurrentField,
    /// CurrentBinCode, CurrentLotCode and CurrentSerial; the bin, lot, serial and delete steps
    /// below dereference CurrentDeleteItem, so it must be set before they run.
    /// </summary>
    public class MakeToStockReviewApplication : EvtetroApplication
    {
        /// <summary>
        /// On-hand quantity of the bin picked in BinLookupAsync; BinProceed copies it into the
        /// Quantity field for entries whose Valuation contains neither "5" nor "6".
        /// </summary>
        protected decimal QtyOnHand;
        /// <summary>
        /// Loads the make-to-stock work ticket entries in CheckItemsForDelete.
        /// </summary>
        protected ReviewItemService _service;
        /// <summary>
        /// Sends each delete request; all three delete methods call it with
        /// TransactionCode.MakeToStock.
        /// </summary>
        protected DeleteService _deleteService;
        /// <summary>
        /// Sales order and work ticket number joined with a dash, set in ItemProceedAsync and shown
        /// in WorkTicket; e.g. "SO1" and "7" give "SO1-7".
        /// </summary>
        protected string _workTicket;
        /// <summary>
        /// Runs item by item with no scan-each indicator and no application-level actions; fields
        /// are not built here but in CheckItemsForDelete once entries exist.
        /// </summary>
        public MakeToStockReviewApplication() : base("Make To Stock Review", "MakeToStockReview", ApplicationMode.OneByOne)
        {
            _service = new ReviewItemService();
            _deleteService = new DeleteService();
            ShowsScanEach = false;
            this.Actions = new List<FieldAction>();
        }

        //CONSTRUCTOR OVERLOAD PROVIDED FOR DERIVED CLASSES
        public MakeToStockReviewApplication(string title, string key, ApplicationMode mode) : base(title, key, mode) { }

        /// <summary>
        /// CheckItemsForDelete is awaited, so Init returns after the entries are loaded and
        /// after the fields are rebuilt.
        /// </summary>
        public override async Task Init(string firstField = null, string firstFieldValue = null)
        {
            // Fields are cleared before loading so nothing from a previous run shows while the
            // screen waits; CheckItemsForDelete rebuilds them only when entries exist.
            Fields.Clear();
            await CheckItemsForDelete();
            return;
        }
        public override void DoPrint()
        {

            // Returns without printing; the print action CreateInputFields puts on Quantity is
            // bound to this method.
            return;
        }
        public override async Task ItemProceedAsync()
        {
            DesktopClient.Announce(true);

            // The search is skipped when CurrentDeleteItem already carries the typed code, which
            // keeps the exact row picked in ItemLookupAsync (found by ID, possibly from the
            // ungrouped list) instead of the first grouped match. This comparison is
            // case-sensitive while the search below is not.
            if (CurrentDeleteItem == null || CurrentDeleteItem.ItemCode != DesktopClient.activeTextBox.Text)
            {
                // Searches grouped entries only, ignoring case; a null input value is treated as
                // empty.
                var selectedItem = ReviewItemsRepository.ItemsGrouped.Where(i => i.ItemCode.ToUpper() == DesktopClient.activeTextBox.Text.NullToEmptyString().ToUpper()).ToList();
                if (selectedItem.Count == 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", string.Format("Item {0} not found for review.\n  Enter another item code or use the lookup function.", DesktopClient.activeTextBox.Text));
                    // Clears the Item input so another code can be entered; CurrentDeleteItem is
                    // left unchanged.
                    DesktopClient.ActivateInputFor("Item", "");
                    return;
                }
                else
                {
                    // When several grouped entries share the code, the first in repository order
                    // is used.
                    CurrentDeleteItem = selectedItem[0];
                }
            }
            DesktopClient.PlaySuccess();
            // Employee shows only when the entry has a name; otherwise it is blanked and hidden so
            // a previous entry's name doesn't linger.
            if (!CurrentDeleteItem.EmployeeName.IsNullOrEmpty())
            {
                GetField("EmployeeNum").Value = CurrentDeleteItem.EmployeeName;
                GetField("EmployeeNum").Visible = true;
            }
            else
            {
                GetField("EmployeeNum").Value = string.Empty;
                GetField("EmployeeNum").Visible = false;
            }

            _workTicket = CurrentDeleteItem.SalesOrderNo + "-" + CurrentDeleteItem.WorkTicketNo;

            GetField("WorkTicket").Value = _workTicket;
            GetField("WorkTicket").Visible = true;
            CurrentField = GetField("Item");
            CurrentField.Value = CurrentDeleteItem.ItemCode;
            GetField("ItemDescription").Value = CurrentDeleteItem.ItemDescription;
            GetField("ItemDescription").Visible = true;
            GetField("UOM").Value = CurrentUOM = CurrentDeleteItem.TransactionUnitOfMeasure;
            GetField("UOM").Visible = true;
            // Only the exact value "Y" shows YES; anything else, null included, shows NO.
            GetField("IsComplete").Value = CurrentDeleteItem.IsCompleted == "Y" ? "YES" : "NO";
            GetField("IsComplete").Visible = true;
            GetField("CostingMethod").Value = CurrentDeleteItem.CostMethod;
            GetField("CostingMethod").Visible = true;
            GetField("Quantity").ValueAsDecimal = CurrentDeleteItem.TransactionQuantity;
            GetField("Quantity").Visible = true;
            // Valuation is tested with Contains here and in the methods below, while
            // ComposeRawDetails and DeleteItemAsync test for equality with "5" or "6".
            if (CurrentDeleteItem.Valuation.Contains("5"))
            {
                GetField("Lot").Value = CurrentDeleteItem.LotSerialNo ?? "";
                GetField("Lot").Visible = true;
            }
            if (CurrentDeleteItem.Valuation.Contains("6"))
            {
                GetField("Serial").Value = CurrentDeleteItem.LotSerialNo ?? "";
                GetField("Serial").Visible = true;
            }
            GetField("Bin").Value = CurrentDeleteItem.BinLocation ?? "";
            // Bin and pallet rows appear only when the entry has a value.
            GetField("Bin").Visible = string.IsNullOrEmpty(CurrentDeleteItem.BinLocation) ? false : true;
            GetField("PalletNo").Value = CurrentDeleteItem.PalletID ?? "";
            GetField("PalletNo").Visible = string.IsNullOrEmpty(CurrentDeleteItem.PalletID) ? false : true;


            // Context actions are rebuilt on every pass, which drops the default DeleteItem button
            // from CreateInputFields and any DeleteLot or DeleteSerial button added for an earlier
            // entry.
            GetField("Quantity").ContextActions.Clear();

            // Entries standing for several lines get a button naming the count, e.g. LineCount 3
            // gives "Del 3 Entries"; lot-valued ones route it to DeleteLot, the rest to
            // DeleteItem. The action is named DeleteItem in both cases, so LotProceed's check for
            // a DeleteLot-named action still adds its own button.
            if (CurrentDeleteItem.LineCount > 1)
            {
                if (CurrentDeleteItem.Valuation.Contains("5"))
                {
                    GetField("Quantity").ContextActions.Add(new FieldAction { Name = "DeleteItem", doAction = DeleteLot, ButtonText = String.Format("Del {0} Entries", CurrentDeleteItem.LineCount) });
                }
                else
                {
                    GetField("Quantity").ContextActions.Add(new FieldAction { Name = "DeleteItem", doAction = DeleteItem, ButtonText = String.Format("Del {0} Entries", CurrentDeleteItem.LineCount) });
                }
            }
            else
            {
                GetField("Quantity").ContextActions.Add(new FieldAction { Name = "DeleteItem", doAction = DeleteItem, ButtonText = String.Format("Delete Item") });
            }

            DesktopClient.SkipFieldFocus = false;
            // For plain entries Quantity becomes current with the entry's quantity and receives
            // input in the final else branch below.
            if (!CurrentDeleteItem.Valuation.Contains("5") && !CurrentDeleteItem.Valuation.Contains("6"))
            {
                CurrentField = GetField("Quantity");
                CurrentField.ValueAsDecimal = CurrentDeleteItem.TransactionQuantity;
            }

            // Lot takes precedence over serial when Valuation contains both digits, because this
            // is an if/else chain.
            if (CurrentDeleteItem.Valuation.Contains("5"))
            {
                CurrentField = GetField("Lot");
                DesktopClient.ActivateInputFor(CurrentField.Name, "");
                // LotProceed moves the current field on to Quantity and adds the DeleteLot button.
                LotProceed();
            }
            else if (CurrentDeleteItem.Valuation.Contains("6"))
            {
                CurrentField = GetField("Serial");
                DesktopClient.ActivateInputFor(CurrentField.Name, "");
                SerialProceed();
            }
            else
            {
                DesktopClient.ActivateInputFor(CurrentField.Name, "");
            }
        }
        public override async Task ItemLookupAsync()
        {
            try
            {
                // Text typed before the lookup narrows both lists; an empty filter shows every
                // entry.
                var filter = DesktopClient.activeTextBox.FilterText.Trim();

                // Both lists are handed to ShowLookupAsync, and the selected ID is later resolved
                // against each of them.
                var grouped = ReviewItemsRepository.ItemsGrouped.ToList();
                var ungrouped = ReviewItemsRepository.Items.ToSortedBindingList();

                if (!string.IsNullOrEmpty(filter))
                {
                    // Both sides are upper-cased, so matching ignores case.
                    grouped = ReviewItemsRepository.ItemsGrouped.ToList().Where(s => s.ItemCode.ToUpper().ContainsOrStartsWith(filter.ToUpper())).ToList();
                    ungrouped = ReviewItemsRepository.Items.Where(s => s.ItemCode.ToUpper().ContainsOrStartsWith(filter.ToUpper())).ToSortedBindingList();
                }

                // Each row carries its ID so the selection can be mapped back to an entry; Modal
                // marks rows with more than one line with " 〉".
                var selectables = grouped.Select(s => new { ItemCode = s.ItemCode, Details = ComposeRawDetails(s), ID = s.ID, Modal = s.LineCount > 1 ? " 〉" : "" });

                var selected = await DesktopClient.ShowLookupAsync("Item Lookup", null, selectables.ToSortedBindingList(), grouped.ToSortedBindingList(), ungrouped);
                if (selected != null)
                {
                    // Puts the chosen code in the input box, so ItemProceedAsync finds it equal to
                    // CurrentDeleteItem.ItemCode and keeps the row found below.
                    DesktopClient.SetInputText(selected.ItemCode);

                    //MUST FIND IN GROUPED FIRST
                    var found = grouped.FirstOrDefault(i => i.ID == selected.ID);
                    //IF NOT FOUND USE UNGROUPED
                    if (found == null)
                        found = ungrouped.FirstOrDefault(i => i.ID == selected.ID);
                    // If the ID is in neither list, CurrentDeleteItem keeps its previous value,
                    // and ItemProceedAsync searches by code unless that previous entry has the
                    // same code.
                    if (found != null)
                        CurrentDeleteItem = found;

                    await this.ItemProceedAsync();
                }
                else
                {
                    // Cancelling hides the employee and work ticket rows and returns input to the
                    // current field.
                    GetField("EmployeeNum").Visible = false;
                    GetField("WorkTicket").Visible = false;
                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                }
            }
            catch (Exception e)
            {
                // Any failure, including one inside ItemProceedAsync, is reported in a message box
                // rather than thrown.
                await DesktopClient.ShowMessageBoxAsync("Error", e.Message);
            }
        }
        public override async Task BinLookupAsync()
        {
            // The bin list comes from the server for the current item, warehouse, user and
            // company; a null company ERP code is sent as empty.
            var selectables = (await DesktopClient.GetJsonAsync<Lookup<BinQtyAllocated>>(string.Format("PCbyItem/DeleteBinLookup?warehouseCode={0}&itemCode={1}&userID={2}&companyCode={3}", DeviceSettings.CurrentWarehouseCode, CurrentDeleteItem.ItemCode.ToUrlFriendly(), DeviceSettings.CurrentUser.UserCode, DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString())))
             .RecordList
             .Select(s => new { Bin = s.BinID, HIDEME_Qty = s.QtyOnHand.ToString(DeviceSettings.DigitPattern), Details = string.Format("Qty: {0}", s.QtyOnHand.ToString(DeviceSettings.DigitPattern)) });

            var selected = await DesktopClient.ShowLookupAsync("Bin Lookup", null, selectables.ToSortedBindingList());
            if (selected != null)
            {
                // The quantity passes through the lookup as the DigitPattern-formatted string and
                // is parsed back, so it keeps only the precision that pattern shows.
                QtyOnHand = decimal.Parse(selected.HIDEME_Qty);
                DesktopClient.SetInputText(selected.Bin);
                // BinProceed reads the bin from the input box set on the line above.
                BinProceed();
            }
        }
        public void BinProceed()
        {
            DesktopClient.Announce(true);

            // The bin comes from the input box and is written to whatever field is current at this
            // point, before CurrentField moves on below.
            CurrentBinCode = CurrentField.Value = DesktopClient.activeTextBox.Text;

            DesktopClient.PlaySuccess();


            // Plain entries show the bin's QtyOnHand in Quantity; lot or serial entries move to
            // their own field instead, with Serial winning if Valuation contains both.
            if (!CurrentDeleteItem.Valuation.Contains("5") && !CurrentDeleteItem.Valuation.Contains("6"))
            {
                CurrentField = GetField("Quantity");
                CurrentField.Value = QtyOnHand.ToString(DeviceSettings.DigitPattern);
            }

            if (CurrentDeleteItem.Valuation.Contains("5"))
            {
                CurrentField = GetField("Lot");
            }
            if (CurrentDeleteItem.Valuation.Contains("6"))
            {
                CurrentField = GetField("Serial");
            }
            DesktopClient.ActivateInputFor(CurrentField.Name, "");
        }
        public void LotProceed()
        {
            // The lot is taken from the selected entry, not from the input box, so CurrentLotCode
            // is null when the entry has none.
            CurrentLotCode = CurrentField.Value = CurrentDeleteItem.LotSerialNo;
            DesktopClient.PlaySuccess();
            CurrentField = GetField("Quantity");
            // Checking by name keeps repeated calls from adding a second DeleteLot button; the
            // text reads "Delete Item" when the entry has no lot.
            if (CurrentField.ContextActions.FirstOrDefault(x => x.Name == "DeleteLot") == null)
            {
                CurrentField.ContextActions.Add(
                     new FieldAction
                     {
                         Name = "DeleteLot",
                         Background = Resources.DelLot_btn,
                         doAction = DeleteLot,
                         ButtonText = CurrentLotCode == null ? "Delete Item" : "Delete Lot"
                     });
            }
            DesktopClient.ActivateInputFor(CurrentField.Name, "");
        }
        public override async Task LotLookupAsync()
        {
            // Filters by CurrentBinCode, which in this class only BinProceed sets.
            var selectables = (await DesktopClient.GetJsonAsync<Lookup<LotSnLookup>>(string.Format("PCbyItem/DeleteLotSnLookup?warehouseCode={0}&itemCode={1}&binLocation={2}&userID={3}&companyCode={4}", DeviceSettings.CurrentWarehouseCode, CurrentDeleteItem.ItemCode.ToUrlFriendly(), CurrentBinCode.ToUrlFriendly(), DeviceSettings.CurrentUser.UserCode, DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString())))
             .RecordList
             .Select(s => new { LotNo = s.LotSerialNo, HIDEME_Qty = s.QtyOnHand.ToString(DeviceSettings.DigitPattern), Details = string.Format("Qty: {0}", s.QtyOnHand.ToString(DeviceSettings.DigitPattern)) });

            var selected = await DesktopClient.ShowLookupAsync("Lot Lookup", null, selectables.ToSortedBindingList());
            if (selected != null)
            {
                DesktopClient.SetInputText(selected.LotNo);
                // Quantity shows the picked lot's on-hand amount before LotProceed makes Quantity
                // current.
                GetField("Quantity").ValueAsDecimal = Convert.ToDecimal(selected.HIDEME_Qty);
                LotProceed();
            }
        }
        public override async Task SerialLookupAsync()
        {
            // Serials come from the same server lookup as lots; only the column name of the rows
            // differs.
            var selectables = (await DesktopClient.GetJsonAsync<Lookup<LotSnLookup>>(string.Format("PCbyItem/DeleteLotSnLookup?warehouseCode={0}&itemCode={1}&binLocation={2}&userID={3}&companyCode={4}", DeviceSettings.CurrentWarehouseCode, CurrentDeleteItem.ItemCode.ToUrlFriendly(), CurrentBinCode.ToUrlFriendly(), DeviceSettings.CurrentUser.UserCode, DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString())))
             .RecordList
             .Select(s => new { SerialNo = s.LotSerialNo, HIDEME_Qty = s.QtyOnHand.ToString(DeviceSettings.DigitPattern), Details = string.Format("Qty: {0}", s.QtyOnHand.ToString(DeviceSettings.DigitPattern)) });

            var selected = await DesktopClient.ShowLookupAsync("Lot Lookup", null, selectables.ToSortedBindingList());
            if (selected != null)
            {
                DesktopClient.SetInputText(selected.SerialNo);
                GetField("Quantity").ValueAsDecimal = Convert.ToDecimal(selected.HIDEME_Qty);
                SerialProceed();
            }
        }
        public void SerialProceed()
        {
            DesktopClient.Announce(true);
            // As in LotProceed, the serial is taken from the entry itself and written to the
            // current field before Quantity becomes current.
            CurrentSerial = CurrentField.Value = CurrentDeleteItem.LotSerialNo;
            CurrentField = GetField("Quantity");

            // The name check keeps repeated calls from adding a second DeleteSerial button; the
            // text reads "Delete Item" when the entry has no serial.
            if (GetField("Quantity").ContextActions.FirstOrDefault(x => x.Name == "DeleteSerial") == null)
            {
                GetField("Quantity").ContextActions.Add(
                     new FieldAction
                     {
                         Name = "DeleteSerial",
                         Background = Resources.DelLot_serial,
                         doAction = DeleteSerial,
                         ButtonText = CurrentSerial == null ? "Delete Item" : "Delete Serial"
                     });
            }
            DesktopClient.ActivateInputFor(CurrentField.Name, "");
        }
        public void QuantityProceed()
        {
            // Keeps the first context action, which after ItemProceedAsync is the delete button it
            // added; e.g. [Del 3 Entries, Delete Lot] becomes [Del 3 Entries]. Only index 1 is
            // removed, so a third action would remain.
            if (GetField("Quantity").ContextActions.Count > 1)
            {
                GetField("Quantity").ContextActions.RemoveAt(1);
            }
        }
        public override string ComposeRawDetails(DelItemLookupFull details)
        {
            // Builds one line per non-empty property and ends with the quantity, plus the line
            // count for grouped entries, e.g. "...Employee: X\nQty: 5\nLines: 3".
            string rawDetails = string.Empty;

            try
            {
                rawDetails = string.Format("{0}: {1}-{2}\n", DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel, details.SalesOrderNo, details.WorkTicketNo);
                // User ID appears only when there is no employee name.
                if (details.EmployeeName.IsNullOrEmpty() && !details.UserId.IsNullOrEmpty())
                {
                    rawDetails += string.Format("User ID: {0}\n", details.UserId);
                }
                if (!details.EmployeeName.IsNullOrEmpty())
                {
                    rawDetails += string.Format("Employee: {0}\n", details.EmployeeName);
                }
                if (!details.IsCompleted.IsNullOrEmpty())
                {
                    rawDetails += string.Format("Is Completed: {0}\n", details.IsCompleted.Equals("Y") ? "YES" : "NO");
                }
                if (!details.TransactionUnitOfMeasure.IsNullOrEmpty())
                {
                    rawDetails += string.Format("UOM: {0}\n", details.TransactionUnitOfMeasure);
                }
                if (!details.WarehouseCode.IsNullOrEmpty())
                {
                    rawDetails += string.Format("Whse: {0}\n", details.WarehouseCode);
                }
                if (!details.BinLocation.IsNullOrEmpty())
                {
                    rawDetails += string.Format("Bin: {0}\n", details.BinLocation);
                }
                if (!details.LotSerialNo.IsNullOrEmpty())
                {
                    // Here Valuation must equal "5" or "6" exactly; any other value gets the
                    // combined label.
                    rawDetails += string.Format("{0}: {1}\n", details.Valuation == "5" ? "Lot" : (details.Valuation == "6" ? "Serial" : "Lot/Ser"), details.LotSerialNo);
                }
                if (!string.IsNullOrEmpty(details.PalletID))
                {
                    rawDetails += string.Format("Pallet: {0}\n", details.PalletID);
                }
                // Quantity is always the last line and has no trailing newline, so the Lines entry
                // starts with its own newline.
                rawDetails += string.Format("Qty: {0}", details.TransactionQuantity.ToString(DeviceSettings.DigitPattern));
                if (details.LineCount > 1)
                {
                    rawDetails += string.Format("\nLines: {0}", details.LineCount);
                }
            }
            catch (Exception)
            {


            }
            // If any step throws, the text built so far is returned, possibly empty.
            return rawDetails;
        }
        private void CreateInputFields()
        {
            // The list is replaced outright, so fields from the previous entry and their context
            // actions are discarded.
            Fields.Clear();
            // Every field starts hidden; ItemProceedAsync makes the read-only ones visible as it
            // fills them, and it replaces the default DeleteItem context action on Quantity.
            Fields = new List<Field>
            {
                new Field {Name="EmployeeNum",  ReadOnly = true, Visible=false, Label="Employee", Actions=new List<FieldAction>() },
                new Field {Name="WorkTicket",  ReadOnly = true, Visible=false, Focusable=false, Label= DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel , Actions=new List<FieldAction>() },

                //Input Fields
                new Field(new EventHandler(ShowImage)) {Name="Item", Visible=false, Label="Item", ReadOnly=false,
                    Actions=new List<FieldAction>()
                    {
                        new FieldAction("Enter", Resources.Tool_Enter, new DoAction(ItemProceed),""),
                        new FieldAction("Lookup", Resources.Tool_Lookup, new DoAction(ItemLookup),""),
                        DesktopClient.CreateKeyboardAction()
                    }
                },
                new Field {Name="ItemDescription", Visible=false, ReadOnly=true, Focusable=false, Actions = new List<FieldAction>() },
                new Field {Name="UOM", Label="UOM", Visible=false, ReadOnly=true, Actions=new List<FieldAction>() },
                new Field {Name="Bin", Visible=false, ReadOnly=true, Focusable=false, Label="Bin", Actions=new List<FieldAction>() },
                new Field {Name="PalletNo", Visible=false, ReadOnly=true, Focusable=false, Label="Pallet No", Actions=new List<FieldAction>() },
                new Field {Name="IsComplete", Visible=false, ReadOnly=true, Focusable=false, Label="Is Complete", Actions=new List<FieldAction>() },
                new Field {Name="CostingMethod", Visible=false, ReadOnly=true, Focusable=false, Label="Cost Method", Actions=new List<FieldAction>() },
                new Field {Name="Lot", Visible=false, ReadOnly=true, Label="Lot", Focusable=false, Actions=new List<FieldAction>() },
                new Field {Name="Quantity", Visible=false, ReadOnly=true, Label="Quantity", 
                    Actions = new List<FieldAction>(){
                        DesktopClient.CreatePrintAction(DeviceSettings.PrinterConfig.AllowPOPrint, DoPrint)
                    },
                    ContextActions = new List<FieldAction>()
                    {
                        new FieldAction("DeleteItem", Resources.DelItem_btn, new DoAction(DeleteItem), "")
                    }
                },
                new Field {Name="Serial", Visible=false, ReadOnly=true, Label="Serial", Actions=new List<FieldAction>() },
                new Field {Name="QtyScanned", Visible=false, ReadOnly=true, Label="Qty Scanned", Actions=new List<FieldAction>() }
            };

            // EmployeeNum is current only until CheckItemsForDelete switches to Item right after
            // this call.
            CurrentField = Fields[0];
        }
        public override async Task DeleteItemAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                // The failure path unlocks the screen explicitly, while the success path goes on
                // to CheckItemsForDelete.
                DesktopClient.LockScreen("Loading... Please wait");
                //MUST REMOVE LOT AND/OR SERIAL FOR DATABASE TO DELETE ALL LOT/SERIAL ITEMS
                if (CurrentDeleteItem.Valuation.Equals("5") || CurrentDeleteItem.Valuation.Equals("6"))
                {
                    // This changes the shared CurrentDeleteItem itself, so the blanked lot and
                    // detail key stay on that object after the call.
                    CurrentDeleteItem.LotSerialNo = string.Empty;
                    CurrentDeleteItem.DetailKey = string.Empty;
                }
                // resp.BooleanValue reports success, and ErrorDescription carries the server's
                // reason when it fails.
                var resp = await _deleteService.DeleteReviewItem(CurrentDeleteItem, ExtensionMethod.TransactionCode.MakeToStock);
                if (!resp.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Server Error", string.Format("Item {0} has not been removed.  The server returned:\n{1}", CurrentDeleteItem.ItemCode2Display, resp.ErrorDescription));
                    DesktopClient.UnlockScreen();
                    return;
                }
                await DesktopClient.ShowMessageBoxAsync("Delete Complete", string.Format("Item {0} has been removed.", CurrentDeleteItem.ItemCode2Display));
                // Reloads the entries; if none remain the application closes, otherwise the item
                // lookup reopens.
                await CheckItemsForDelete();

                return;

            }
            catch (Exception e)
            {
                // The error is recorded here and shown after the catch block.
                bPopMsg = true;
                strMsg = e.Message;
            }
            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync("Error", strMsg);
            }
        }
        public override async Task DeleteLotAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                DesktopClient.LockScreen("Loading... Please wait");
                // Unlike DeleteItemAsync, the lot number stays on the entry, so the request names
                // that lot.
                var resp = await _deleteService.DeleteReviewItem(CurrentDeleteItem, ExtensionMethod.TransactionCode.MakeToStock);
                if (!resp.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Server Error", string.Format("Items with lot '{0}' for item '{1}' were not removed.  The server returned:\n{2}", CurrentDeleteItem.LotSerialNo, CurrentDeleteItem.ItemCode2Display, resp.ErrorDescription));
                    DesktopClient.UnlockScreen();
                    return;
                }
                await DesktopClient.ShowMessageBoxAsync("Delete Complete", string.Format("Items with lot '{0}' for item '{1}' were removed.", CurrentDeleteItem.LotSerialNo, CurrentDeleteItem.ItemCode2Display));
                await CheckItemsForDelete();
            }
            catch (Exception e)
            {
                bPopMsg = true;
                strMsg = e.Message;
            }
            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync("Error", strMsg);
            }
        }
        public override async Task DeleteSerialAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                DesktopClient.LockScreen("Loading... Please wait");
                // The serial number stays on the entry, so the request names that serial.
                var resp = await _deleteService.DeleteReviewItem(CurrentDeleteItem, ExtensionMethod.TransactionCode.MakeToStock);
                if (!resp.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Server Error", string.Format("Item '{0}' with serial '{1}' has not been removed.  The server returned:\n{2}", CurrentDeleteItem.ItemCode2Display, CurrentDeleteItem.LotSerialNo, resp.ErrorDescription));
                    DesktopClient.UnlockScreen();
                    return;
                }
                await DesktopClient.ShowMessageBoxAsync("Delete Complete", string.Format("Item '{0}' with serial '{1}' has been removed.", CurrentDeleteItem.ItemCode2Display, CurrentDeleteItem.LotSerialNo));
                await CheckItemsForDelete();

            }
            catch (Exception e)
            {
                bPopMsg = true;
                strMsg = e.Message;
            }
            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync("Error", strMsg);
            }
        }
        private async Task<bool> CheckItemsForDelete()
        {
            // Empties the repository before the request so that entries from an earlier load are
            // not shown again.
            ReviewItemsRepository.Items.Clear();
            DesktopClient.LockScreen("Please wait. Retrieving items for deletion...");
            // The lookup that follows reads ReviewItemsRepository, not resp; resp only decides
            // whether the screen opens or closes.
            var resp = await _service.GetMakeToStockWorkTicketAsync(true, DeviceSettings.CurrentWarehouseCode);
            if (resp.Any())
            {
                // Resets base state and rebuilds fields, then clears CurrentDeleteItem and the
                // filter so the lookup starts with no preselection and shows every entry.
                base.Init();
                this.CreateInputFields();
                CurrentField = GetField("Item");
                DesktopClient.HideScanEachIndicator();
                DesktopClient.activeTextBox.FilterText = string.Empty;
                CurrentDeleteItem = null;
                this.SetInputToItem();
                // Opens the item lookup straight away; Init and the delete methods await it, so
                // they return only after it finishes.
                await ItemLookupAsync();
            }
            else
            {
                await DesktopClient.ShowMessageBoxAsync("Review Empty", string.Format("There are no items for review."));
                // With no entries the application closes instead of showing an empty form.
                DesktopClient.CloseCurrentApplication();
            }

            // Always returns true; the callers in this class ignore the value.
            return true;
        }
    }
}
