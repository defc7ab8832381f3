/*
 * Runs a review screen where a user deletes pending parts-usage entries one item at a time. Init
 * treats the incoming value as a work ticket and calls CheckItemsForDelete, which fetches the
 * entries through ReviewItemService and either closes the application when none come back or
 * rebuilds the fields and opens the item lookup. A pick or a typed code sets CurrentDeleteItem in
 * ItemProceedAsync, which fills the read-only fields and puts delete buttons on Quantity based on
 * Valuation ("5" for lot, "6" for serial) and LineCount. The three delete methods send
 * CurrentDeleteItem to DeleteService and, on success, reload with the same work ticket, so the
 * cycle repeats until the review is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.ExceptionServices;

using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Repositories;
using Evtetro.WMS.Desktop.Services.ReviewItemsService;
using Evtetro.WMS.Desktop.Services;

namespace Evtetro.WMS.Desktop
{
    public class PartsUsageReviewApplication : EvtetroApplication
    {
        /// <summary>
        /// Set from the picked bin's quantity in BinLookupAsync and copied into Quantity by
        /// BinProceed, but only for items without lot or serial tracking. It starts at zero, so
        /// BinProceed shows 0 if no bin has been picked yet.
        /// </summary>
        protected decimal QtyOnHand = 0.0M;
        /// <summary>
        /// Used only by CheckItemsForDelete to fetch the parts-usage entries to review.
        /// </summary>
        protected ReviewItemService _service;
        /// <summary>
        /// Each delete method sends CurrentDeleteItem through this service with the PartsUsage
        /// transaction code.
        /// </summary>
        protected DeleteService _deleteService;
        /// <summary>
        /// Saved by CheckItemsForDelete, with null turned into an empty string. It is reused after
        /// every successful delete, so each reload asks for the same work ticket, and it is also
        /// shown in the WorkTicket field.
        /// </summary>
        protected string _workTicket;

        /// <summary>
        /// Constructor
        /// </summary>
        public PartsUsageReviewApplication() : base("Parts Usage Review", "PartsUsageReview", ApplicationMode.OneByOne)
        {
            // Only this constructor creates the two services. The pass-through constructor below
            // leaves them null, so a caller using that one must set them before Init or any
            // delete.
            _service = new ReviewItemService();
            _deleteService = new DeleteService();

            this.ShowsScanEach = false;
            // Starts with an empty application-level action list; the per-field actions are built
            // later by CreateInputFields.
            this.Actions = new List<FieldAction>();
        }

        /// <summary>
        /// Passes title, key and mode straight to the base class and sets no fields or services.
        /// </summary>
        public PartsUsageReviewApplication(string title, string key, ApplicationMode mode) : base(title, key, mode)
        {

        }

        /// <summary>
        /// firstField is ignored. firstFieldValue is used as the work ticket, and null becomes an
        /// empty string. Fields are cleared first so no old fields remain while the list loads.
        /// </summary>
        public override async Task Init(string firstField = null, string firstFieldValue = null)
        {
            Fields.Clear();
            await CheckItemsForDelete(firstFieldValue.NullToEmptyString());            
        }

        public override void DoPrint()
        {
           
        }

        public override async Task ItemProceedAsync()
        {
            DesktopClient.Announce(true);

            // if current delete item is already set, don't do anything with ID
            if (CurrentDeleteItem == null || CurrentDeleteItem.ItemCode != DesktopClient.activeTextBox.Text)
            {

                // Matching is case-insensitive because both sides are upper-cased, so a typed
                // "ab12" finds "AB12"; a null input box counts as empty. The existing guard skips
                // this search when CurrentDeleteItem already has the typed code. That keeps a row
                // chosen in ItemLookupAsync, possibly an ungrouped line, from being replaced by
                // the first grouped match.
                List<DelItemLookupFull> delItems = ReviewItemsRepository.ItemsGrouped.Where(i => i.ItemCode.ToUpper() == DesktopClient.activeTextBox.Text.NullToEmptyString().ToUpper()).ToList();

                // With no match, the error is shown and the Item input is reset. CurrentDeleteItem
                // is left unchanged, so it may still hold the previous item.
                if (delItems.Count == 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", string.Format("Item {0} not found for review.\n  Enter another item code or use the lookup function.", DesktopClient.activeTextBox.Text), false, false, false);
                    DesktopClient.ActivateInputFor("Item", "");
                    return;
                }

                // If several grouped rows share the code, only the first one is used.
                CurrentDeleteItem = delItems[0];
            }

            DesktopClient.PlaySuccess();
            // The employee row is shown only when the entry has an employee name; otherwise it is
            // blanked and hidden, so nothing carries over from the last item.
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

            GetField("WorkTicket").Visible = true;
            CurrentField = GetField("Item");
            CurrentField.Value = CurrentDeleteItem.ItemCode;

            GetField("ItemDescription").Value = CurrentDeleteItem.ItemDescription;
            GetField("ItemDescription").Visible = true;

            GetField("LineKey").Value = CurrentDeleteItem.LineKey;
            GetField("LineKey").Visible = true;

            // Scrap shows "Yes" and is visible only for scrap entries; otherwise it is empty and
            // hidden.
            GetField("Scrap").Value = (CurrentDeleteItem.IsScrap) ? "Yes" : string.Empty;
            GetField("Scrap").Visible = CurrentDeleteItem.IsScrap;

            // Also sets CurrentUOM to the transaction unit of measure.
            GetField("UOM").Value = CurrentUOM = CurrentDeleteItem.TransactionUnitOfMeasure;
            GetField("UOM").Visible = true;

            GetField("Warehouse").Value = CurrentDeleteItem.WarehouseCode;
            GetField("Warehouse").Visible = true;

            GetField("Quantity").ValueAsDecimal = CurrentDeleteItem.TransactionQuantity;
            GetField("Quantity").Visible = true;

            // In this file, a Valuation containing "5" is handled as lot-tracked and one
            // containing "6" as serial-tracked. These two checks use Contains, while
            // DeleteItemAsync uses an exact Equals.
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

            // Bin and PalletNo take an empty string for null and are visible only when they have a
            // value.
            GetField("Bin").Value = CurrentDeleteItem.BinLocation ?? "";
            GetField("Bin").Visible = !CurrentDeleteItem.BinLocation.IsNullOrEmpty();

            GetField("PalletNo").Value = CurrentDeleteItem.PalletID ?? "";
            GetField("PalletNo").Visible = !CurrentDeleteItem.PalletID.IsNullOrEmpty();


            // Clearing first keeps buttons from the previous item from piling up, and exactly one
            // button named "DeleteItem" is then added. With LineCount 3 on a lot item it reads
            // "Del 3 Entries" and calls DeleteLot. With LineCount 3 on any other item it has the
            // same text but calls DeleteItem. With LineCount 1 it reads "Delete Item".
            GetField("Quantity").ContextActions.Clear();
            if (CurrentDeleteItem.LineCount > 1)
            {
                if (CurrentDeleteItem.Valuation.Contains("5")) // only allow 'delete lot' for lot tracked items
                {
                    GetField("Quantity").ContextActions.Add(new FieldAction
                    {
                        Name = "DeleteItem",
                        doAction = DeleteLot,
                        ButtonText = string.Format("Del {0} Entries", CurrentDeleteItem.LineCount),
                    });
                }
                else
                {
                    GetField("Quantity").ContextActions.Add(new FieldAction
                    {
                        Name = "DeleteItem",
                        doAction = DeleteItem,
                        ButtonText = string.Format("Del {0} Entries", CurrentDeleteItem.LineCount),
                    });
                }
            }
            else
            {
                GetField("Quantity").ContextActions.Add(new FieldAction
                {
                    Name = "DeleteItem",
                    doAction = DeleteItem,
                    ButtonText = string.Format("Delete Item", string.Empty),
                });
            }

            DesktopClient.SkipFieldFocus = false;

            // For items with no lot or serial tracking, focus goes to Quantity and the entry's
            // transaction quantity is written again.
            if (!CurrentDeleteItem.Valuation.Contains("5") && !CurrentDeleteItem.Valuation.Contains("6"))
            {
                CurrentField = GetField("Quantity");
                CurrentField.ValueAsDecimal = CurrentDeleteItem.TransactionQuantity;
            }

            // For lot items, CurrentField must be Lot before LotProceed, because LotProceed writes
            // the lot into CurrentField and then moves on to Quantity. The early return is there
            // because LotProceed has already activated the input.
            if (CurrentDeleteItem.Valuation.Contains("5"))
            {
                CurrentField = GetField("Lot");
                DesktopClient.ActivateInputFor(CurrentField.Name, "");
                LotProceed();
                return;
            }
            // Serial items follow the same pattern through SerialProceed. An item whose Valuation
            // contains both "5" and "6" takes the lot path, because that branch returns first.
            if (CurrentDeleteItem.Valuation.Contains("6"))
            {
                CurrentField = GetField("Serial");
                DesktopClient.ActivateInputFor(CurrentField.Name, "");
                SerialProceed();
                return;
            }
            // This is reached only for untracked items, so CurrentField here is Quantity.
            DesktopClient.ActivateInputFor(CurrentField.Name, "");
        }

        public override async Task ItemLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                // The filter is trimmed. When it is empty, both full lists are offered; otherwise
                // both are narrowed by item code, upper-cased on both sides.
                string filter = DesktopClient.activeTextBox.FilterText.Trim();

                List<DelItemLookupFull> groupedList = ReviewItemsRepository.ItemsGrouped.ToList();
                var ungroupedList = ReviewItemsRepository.Items.ToSortedBindingList();

                // if there is a filter, filter on the item code in item grouped and item ungrouped
                if (!string.IsNullOrEmpty(filter))
                {
                    groupedList = ReviewItemsRepository.ItemsGrouped.ToList().Where(s => s.ItemCode.ToUpper().ContainsOrStartsWith(filter.ToUpper())).ToList();
                    ungroupedList = ReviewItemsRepository.Items.Where(s => s.ItemCode.ToUpper().ContainsOrStartsWith(filter.ToUpper())).ToSortedBindingList();
                }
       
                // show list to pick
                var massaged = groupedList.Select(s => new { ItemCode = s.ItemCode,
                    HIDEME_Bin = ComposeRawDetails(s),
                    ID = s.ID, 
                    Arrow = s.LineCount > 1 ? " 〉" : ""
                });

                var selected = await DesktopClient.ShowLookupAsync("Item Lookup", null,
                    massaged.ToSortedBindingList(),
                    groupedList.ToSortedBindingList(), 
                    ungroupedList);

                if (selected != null)
                {
                    DesktopClient.SetInputText(selected.ItemCode);

                    // if the selected item has more than one entry (it is a group)
                    // then it will need to use the "var group" set of items
                    DelItemLookupFull found = groupedList.FirstOrDefault(i => i.ID == selected.ID);
                    // The ID is looked up in the grouped list first and then in the ungrouped
                    // list. If neither has it, CurrentDeleteItem keeps its old value and
                    // ItemProceedAsync resolves the item from the input text set just above.
                    if (found == null)
                        found = ungroupedList.FirstOrDefault(i => i.ID == selected.ID);

                    if (found != null)
                        CurrentDeleteItem = found;

                    // Because the input text now equals the found item's code, ItemProceedAsync
                    // skips its own search and keeps this exact row.
                    await ItemProceedAsync();
                }
                else
                {
                    // When the lookup is cancelled, the employee row is hidden, the current field
                    // is emptied, and input goes back to it for a typed code.
                    GetField("EmployeeNum").Visible = false;
                    GetField("WorkTicket").Visible = true;

                    CurrentField.Value = string.Empty;
                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                }
            }
            catch (Exception ex)
            {
                // Any exception from the lookup or the nested ItemProceedAsync is reduced to its
                // message and shown in an Error box after the catch. Nothing is rethrown.
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync("Error", strMsg, false, false, false);
                return;
            }

        }

        /// <summary>
        /// Needs CurrentDeleteItem to be set, because its item code goes into the query together
        /// with the current warehouse, user code and company ERP code (null becomes empty).
        /// </summary>
        public override async Task BinLookupAsync()
        {
            //load the list, translate to new naming convention
            var binReply = await DesktopClient.GetJsonAsync<DataAccess.Lookup<DataAccess.BinQtyAllocated>>(string.Format("PCbyItem/DeleteBinLookup?warehouseCode={0}&itemCode={1}&userID={2}&companyCode={3}",
                    DeviceSettings.CurrentWarehouseCode,
                    CurrentDeleteItem.ItemCode.ToUrlFriendly(),
                    DeviceSettings.CurrentUser.UserCode,
                    DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()));

            // Each quantity is formatted with DigitPattern twice: once in a hidden column that is
            // parsed back after the pick, and once as visible "Qty: n" text.
            var massaged = binReply.RecordList.Select(s => new { Bin = s.BinID, HIDEME_Qty = s.QtyOnHand.ToString(DeviceSettings.DigitPattern), Qty = string.Format("Qty: {0}", s.QtyOnHand.ToString(DeviceSettings.DigitPattern)) });

            var selected = await DesktopClient.ShowLookupAsync("Bin Lookup", null, massaged.ToSortedBindingList());

            if (selected != null)
            {
                // The kept quantity is parsed from the formatted string, so it is rounded to
                // whatever DigitPattern shows.
                QtyOnHand = decimal.Parse(selected.HIDEME_Qty);
                DesktopClient.SetInputText(selected.Bin);
                BinProceed();
            }
        }

        /// <summary>
        /// Takes the bin from the input box into both the current field and CurrentBinCode. The lot
        /// and serial lookups then send that value as binLocation.
        /// </summary>
        public void BinProceed()
        {
            DesktopClient.Announce(true);
            CurrentBinCode = CurrentField.Value = DesktopClient.activeTextBox.Text;
            DesktopClient.PlaySuccess();

            // Only untracked items get QtyOnHand copied into Quantity. Lot and serial items move
            // to their own field instead, and when Valuation contains both digits, Serial wins
            // because it is checked last.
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

        /// <summary>
        /// Does not read the input box: both the Lot field and CurrentLotCode take
        /// CurrentDeleteItem.LotSerialNo. Callers must make Lot the current field first.
        /// </summary>
        public void LotProceed()
        {
            
            CurrentLotCode = CurrentField.Value = CurrentDeleteItem.LotSerialNo;
            DesktopClient.PlaySuccess();
            CurrentField = GetField("Quantity");
            
            // The name check adds the DeleteLot button only once, even when this runs again from
            // LotLookupAsync. The label falls back to "Delete Item" when the entry has no lot. On
            // a multi-line lot item, Quantity then holds two buttons that both call DeleteLot.
            if (CurrentField.ContextActions.FirstOrDefault(x => x.Name == "DeleteLot") == null)
            {
                CurrentField.ContextActions.Add(new FieldAction
                {
                    Name = "DeleteLot",
                    Background = Properties.Resources.DelLot_btn,
                    doAction = DeleteLot,
                    ButtonText = (CurrentLotCode == null) ? "Delete Item" : "Delete Lot",
                });
            }
            DesktopClient.ActivateInputFor(CurrentField.Name, "");
        }

        public override async Task LotLookupAsync()
        {
            // Queries lots for the current item in the bin saved by BinProceed. SerialLookupAsync
            // calls the same endpoint.
            var lotReply = await DesktopClient.GetJsonAsync<DataAccess.Lookup<DataAccess.LotSnLookup>>(string.Format("PCbyItem/DeleteLotSnLookup?warehouseCode={0}&itemCode={1}&binLocation={2}&userID={3}&companyCode={4}",
                    DeviceSettings.CurrentWarehouseCode,
                    CurrentDeleteItem.ItemCode.ToUrlFriendly(),
                    CurrentBinCode.ToUrlFriendly(),
                    DeviceSettings.CurrentUser.UserCode,
                    DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()));

            var massaged = lotReply.RecordList.Select(s => new { LotNo = s.LotSerialNo, HIDEME_Qty = s.QtyOnHand.ToString(DeviceSettings.DigitPattern), Qty = string.Format("Qty: {0}", s.QtyOnHand.ToString(DeviceSettings.DigitPattern)) });

            var selected = await DesktopClient.ShowLookupAsync("Lot Lookup", null, massaged.ToSortedBindingList());

            if (selected != null)
            {
                DesktopClient.SetInputText(selected.LotNo);
                // The quantity comes from the picked row's hidden column. LotProceed does not
                // change Quantity, so this value stays.
                GetField("Quantity").ValueAsDecimal = Convert.ToDecimal(selected.HIDEME_Qty);
                LotProceed();
            }
        }

        public override async Task SerialLookupAsync()
        {
            // Same request as LotLookupAsync; only the display column name differs.
            var serialReply = await DesktopClient.GetJsonAsync<DataAccess.Lookup<DataAccess.LotSnLookup>>(string.Format("PCbyItem/DeleteLotSnLookup?warehouseCode={0}&itemCode={1}&binLocation={2}&userID={3}&companyCode={4}",
                    DeviceSettings.CurrentWarehouseCode,
                    CurrentDeleteItem.ItemCode.ToUrlFriendly(),
                    CurrentBinCode.ToUrlFriendly(),
                    DeviceSettings.CurrentUser.UserCode,
                    DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()));

            var massaged = serialReply.RecordList.Select(s => new { SerialNo = s.LotSerialNo, HIDEME_Qty = s.QtyOnHand.ToString(DeviceSettings.DigitPattern), Qty = string.Format("Qty: {0}", s.QtyOnHand.ToString(DeviceSettings.DigitPattern)) });

            var selected = await DesktopClient.ShowLookupAsync("Lot Lookup", null, massaged.ToSortedBindingList());

            if (selected != null)
            {
                DesktopClient.SetInputText(selected.SerialNo);
                // Quantity takes the picked serial's on-hand quantity before SerialProceed moves
                // focus to it.
                GetField("Quantity").ValueAsDecimal = Convert.ToDecimal(selected.HIDEME_Qty);
                SerialProceed();
            }
        }

        /// <summary>
        /// Mirrors LotProceed: the Serial field and CurrentSerial take
        /// CurrentDeleteItem.LotSerialNo rather than the input text. A DeleteSerial button is added
        /// once, and its label falls back to "Delete Item" when there is no serial.
        /// </summary>
        public void SerialProceed()
        {
            DesktopClient.Announce(true);
            CurrentSerial = CurrentField.Value = CurrentDeleteItem.LotSerialNo;
            CurrentField = GetField("Quantity");
            if (GetField("Quantity").ContextActions.FirstOrDefault(x => x.Name == "DeleteSerial") == null)
            {
                GetField("Quantity").ContextActions.Add(new FieldAction
                {
                    Name = "DeleteSerial",
                    Background = Properties.Resources.DelLot_serial,
                    doAction = DeleteSerial,
                    ButtonText = (CurrentSerial == null) ? "Delete Item" : "Delete Serial"
                });
            }
            DesktopClient.ActivateInputFor(CurrentField.Name, "");
        }

        /// <summary>
        /// Keeps the first context button on Quantity and removes at most one extra button. For
        /// example, [DeleteItem, DeleteLot] becomes [DeleteItem]; with three buttons only the
        /// second is removed.
        /// </summary>
        public void QuantityProceed()
        {
            if (GetField("Quantity").ContextActions.Count > 1)
                GetField("Quantity").ContextActions.RemoveAt(1);
        }

        /// <summary>
        /// Replaces the whole field list with new objects, so values and visibility from the last
        /// item are gone. Every field starts hidden, and ItemProceedAsync reveals them. Item is the
        /// only editable field and carries the Enter, Lookup and keyboard actions. Quantity starts
        /// with a DeleteItem button, which ItemProceedAsync replaces.
        /// </summary>
        private void CreateInputFields()
        {
            
            Fields.Clear();

            // Create the set of fields to display
            Fields = new List<Field>
            {
                new Field
                {
                    Name = "EmployeeNum",
                    ReadOnly = true,
                    Visible = false,
                    Label = "Employee",

                    Actions = new List<FieldAction>()
                },
                new Field
                {
                    Name = "WorkTicket",
                    ReadOnly = true,
                    Visible = false,
                    Focusable = false,
                    Label = DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel,
                    Actions = new List<FieldAction>(),
                },
                new Field(ShowImage)
                {
                    Name = "Item",
                    Visible = false,
                    Label = "Item",
                    ReadOnly = false,

                    Actions = new List<FieldAction>
                    {
                        new FieldAction("Enter", Properties.Resources.Tool_Enter, ItemProceed, ""),
                        new FieldAction("Lookup", Properties.Resources.Tool_Lookup, ItemLookup, ""),
                        DesktopClient.CreateKeyboardAction()
                    }
                },
                new Field
                {
                    Name = "ItemDescription",
                    Visible = false,
                    ReadOnly = true,
                    Focusable = false,
                    Actions = new List<FieldAction>(),
                },
                new Field
                {
                    Name = "LineKey",
                    Label = "Line Key",
                    Visible = false,
                    ReadOnly = true,
                    Focusable = false,
                    Actions = new List<FieldAction>(),
                },
                new Field
                {
                    Name = "Scrap",
                    Label = "Is Scrap",
                    Visible = false,
                    ReadOnly = true,
                    Focusable = false,
                    Actions = new List<FieldAction>(),
                },
                new Field
                {
                    Name = "UOM",
                    Label = "UOM",
                    Visible = false,
                    ReadOnly = true,
                    Actions = new List<FieldAction>(),
                },
                new Field
                {
                    Name = "Warehouse",
                    Label = "Warehouse",
                    Visible = false,
                    ReadOnly = true,
                    Actions = new List<FieldAction>(),
                },
                new Field
                {
                    Name = "Bin",
                    Visible = false,
                    ReadOnly = true,
                    Focusable = false,
                    Label = "Bin",
                    Actions = new List<FieldAction>(),
                },
                new Field
                {
                    Name = "PalletNo",
                    Visible = false,
                    ReadOnly = true,
                    Focusable = false,
                    Label = "Pallet No",
                    Actions = new List<FieldAction>(),
                },
                new Field
                {
                    Name = "Lot",
                    Visible = false,
                    ReadOnly = true,
                    Label = "Lot",
                    Focusable = false,

                    Actions = new List<FieldAction>(),
                },
                new Field
                {
                    Name = "Quantity",
                    Visible = false,
                    ReadOnly = true,
                    Label = "Quantity",
                    Actions = new List<FieldAction>
                    {
                        DesktopClient.CreatePrintAction(DeviceSettings.PrinterConfig.AllowPOPrint, DoPrint),

                    },

                    ContextActions = new List<FieldAction>
                    {
                        new FieldAction("DeleteItem", Properties.Resources.DelItem_btn, DeleteItem, ""),
                    },
                },
                new Field
                {
                    Name = "Serial",
                    Visible = false,
                    ReadOnly = true,
                    Label = "Serial",

                    Actions = new List<FieldAction>(),
                },
                new Field
                {
                    Name = "QtyScanned",
                    Visible = false,
                    ReadOnly = true,
                    Label = "Qty Scanned",

                    Actions = new List<FieldAction>(),
                },
            };

            // Fields[0] is EmployeeNum. CheckItemsForDelete moves the current field to Item right
            // after this call.
            CurrentField = Fields[0];
        }

        public override async Task DeleteItemAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                // On success the screen stays locked until CheckItemsForDelete unlocks it during
                // the reload. The failure branch unlocks it itself.
                DesktopClient.LockScreen("Loading... Please wait", true);
                // Only an exact Valuation of "5" or "6" has its lot/serial number and detail key
                // blanked, so the request carries neither. This changes the CurrentDeleteItem
                // object itself, not a copy.
                if (CurrentDeleteItem.Valuation.Equals("5") || CurrentDeleteItem.Valuation.Equals("6"))
                {
                    CurrentDeleteItem.LotSerialNo = string.Empty;
                    CurrentDeleteItem.DetailKey = string.Empty;
                }

                // upload item to server
                var response = await _deleteService.DeleteReviewItem(CurrentDeleteItem, ExtensionMethod.TransactionCode.PartsUsage);

                // check the result
                if (!response.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Server Error"
                        , string.Format("Item {0} has not been removed.  The server returned:\n{1}", CurrentDeleteItem.ItemCode, response.ErrorDescription),
                        false, false, false);
                    // On failure CurrentDeleteItem and the fields are kept, so the same delete can
                    // be tried again.
                    DesktopClient.UnlockScreen();
                    return;
                }


                // After success the list is fetched again. This either closes the application when
                // nothing remains or rebuilds the screen and reopens the item lookup.
                await DesktopClient.ShowMessageBoxAsync("Delete Complete"
                    , string.Format("Item {0} has been removed.", CurrentDeleteItem.ItemCode),
                    false, false, false);

                // list users items for review
                await CheckItemsForDelete(_workTicket);
            }
            catch (Exception ex)
            {
                bPopMsg = true;
                strMsg = ex.Message;
            }

            // Exceptions, including those raised during the reload, are shown only as their
            // message.
            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync("Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Same flow as DeleteItemAsync, but the lot number is left on CurrentDeleteItem so the
        /// request and both messages include it.
        /// </summary>
        public override async Task DeleteLotAsync()
        {

            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                DesktopClient.LockScreen("Loading... Please wait", true);
                // don't remove the lot info as it is needed for the delete request

                // upload item to server
                var response = await _deleteService.DeleteReviewItem(CurrentDeleteItem, ExtensionMethod.TransactionCode.PartsUsage);

                // check the result
                if (!response.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Server Error"
                        , string.Format("Items with lot '{0}' for item '{1}' were not removed.  The server returned:\n{2}", CurrentDeleteItem.LotSerialNo, CurrentDeleteItem.ItemCode, response.ErrorDescription),
                        false, false, false);
                    DesktopClient.UnlockScreen();
                    return;
                }


                // The success message reads the lot number after the delete call, from the same
                // CurrentDeleteItem object that was sent.
                await DesktopClient.ShowMessageBoxAsync("Delete Complete"
                    , string.Format("Items with lot '{0}' for item '{1}' were removed.", this.CurrentDeleteItem.LotSerialNo, CurrentDeleteItem.ItemCode),
                    false, false, false);

                // list users items for review
                await CheckItemsForDelete(_workTicket);
            }
            catch(Exception ex)
            {
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync("Error", strMsg, false, false, false);
        }

        /// <summary>
        /// Same flow as DeleteLotAsync, with the serial number kept on the request and named in the
        /// messages.
        /// </summary>
        public override async Task DeleteSerialAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;
            try
            {
                DesktopClient.LockScreen("Loading... Please wait", true);
                // don't remove the lot info as it is needed for the delete request

                // upload item to server
                var response = await _deleteService.DeleteReviewItem(CurrentDeleteItem, ExtensionMethod.TransactionCode.PartsUsage);

                // check the result
                if (!response.BooleanValue)
                {
                    await DesktopClient.ShowMessageBoxAsync("Server Error"
                        , string.Format("Item '{0}' with serial '{1}' has not been removed.  The server returned:\n{2}", CurrentDeleteItem.ItemCode, CurrentDeleteItem.LotSerialNo, response.ErrorDescription),
                        false, false, false);
                    DesktopClient.UnlockScreen();
                    return;
                }


                await DesktopClient.ShowMessageBoxAsync("Delete Complete"
                    , string.Format("Item '{0}' with serial '{1}' has been removed.", CurrentDeleteItem.ItemCode, CurrentDeleteItem.LotSerialNo),
                    false, false, false);

                // list users items for review
                await CheckItemsForDelete(_workTicket);
            }
            catch (Exception ex)
            {
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
                await DesktopClient.ShowMessageBoxAsync("Error", strMsg, false, false, false);
        }

        private async Task<bool> CheckItemsForDelete(string workTicket)
        {
            //Note that if we previously loaded a list of delete items, this will clear that list 
            //and use get the communication status.  If the communication fails, it may be because we don't 
            //have a network connection, but we also clear the list just in case it is an authentication problem.
            ReviewItemsRepository.Items.Clear();

            // Stored before the fetch so later reloads after a delete reuse the same ticket.
            _workTicket = workTicket.NullToEmptyString();

            DesktopClient.LockScreen("Please wait. Retrieving items for deletion...", true);

            // The service is asked for parts-usage entries in the current warehouse for this work
            // ticket. When the result is empty, the user is told and the application is closed.
            if (!(await _service.GetPartsUsageItemsAsync(true, DeviceSettings.CurrentWarehouseCode, ExtensionMethod.TransactionCode.PartsUsage, _workTicket)).Any())
            {
                await DesktopClient.ShowMessageBoxAsync("Review Empty", 
                    string.Format("There are no items for review."), 
                    false, false, false);

                DesktopClient.CloseCurrentApplication();
            }
            else
            {
                // Order matters: base initialisation runs first, then the fields are rebuilt and
                // the work ticket is written into the new WorkTicket field. Input is pointed at
                // Item, and the filter and CurrentDeleteItem are cleared, so the lookup opened
                // last shows every entry and ItemProceedAsync must resolve the item again.
                DesktopClient.UnlockScreen();
                base.Init();

                CreateInputFields();
                GetField("WorkTicket").Value = _workTicket.NullToEmptyString();
                CurrentField = GetField("Item");

                DesktopClient.HideScanEachIndicator();

                DesktopClient.activeTextBox.FilterText = string.Empty;
                CurrentDeleteItem = null;
                base.SetInputToItem();

                await ItemLookupAsync();
            }
            // Returns true on both paths, so callers cannot tell an empty review from a loaded one
            // by this value.
            return true;
        }
    }
}
