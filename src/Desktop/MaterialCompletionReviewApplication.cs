/*
 * Runs a review screen for completed material entries. The user finds an item by typing its code
 * or picking it from a lookup, and the screen fills the detail fields and offers a delete action
 * sized to how many lines the entry groups. ItemLookupAsync filters the grouped and detail lists,
 * shows them, stores the chosen entry in CurrentDeleteItem and then calls ItemProceedAsync.
 * ItemProceedAsync reuses that stored entry while its code still matches the input box.
 * ComposeRawDetails builds the text shown beside each lookup row, and a Valuation containing "5"
 * or "6" sends focus to lot or serial handling.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Repositories;
using Evtetro.WMS.Desktop.Services;
using Evtetro.WMS.Desktop.Services.ReviewItemsService;

namespace Evtetro.WMS.Desktop
{
    public class MaterialCompletionReviewApplication : MakeToStockReviewApplication
    {
        /// <summary>
        /// Sets up one-by-one mode with scan-each turned off and no screen-level actions; the
        /// review and delete services are created here for the inherited logic to use.
        /// </summary>
        public MaterialCompletionReviewApplication() : base("Material Completion Review", "MaterialCompletionReview", ApplicationMode.OneByOne)
        {
            _service = new ReviewItemService();
            _deleteService = new DeleteService();
            ShowsScanEach = false;
            Actions = new List<FieldAction> { };
        }

        public override async Task ItemProceedAsync()
        {
            DesktopClient.Announce(true);
            #region Lookup the selected Item
            // The entry set by ItemLookupAsync is kept only while its display code equals the
            // typed text. Otherwise the grouped entries are searched case-insensitively, and the
            // first match wins when several share a code.
            if (CurrentDeleteItem == null || CurrentDeleteItem.ItemCode2Display != DesktopClient.activeTextBox.Text)
            {
                var lookups = ReviewItemsRepository.ItemsGrouped.
                    Where(i => i.ItemCode2Display.
                    ToUpper() == DesktopClient.activeTextBox.
                    Text.NullToEmptyString().ToUpper()).ToList();

                // When nothing matches, the Item input is reset and the method returns before the
                // success sound plays or any field is touched.
                if (lookups.Count == 0)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", $"Item {DesktopClient.activeTextBox.Text} not found for review.\n  Enter another item code or use the lookup function.");
                    DesktopClient.ActivateInputFor("Item", "");
                    return;
                }
                else
                    CurrentDeleteItem = lookups[0];
            }

            DesktopClient.PlaySuccess();
            #endregion

            // The employee field is shown only when the entry carries a name; otherwise it is
            // blanked and hidden so a previous entry's value does not linger.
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

            _workTicket = CurrentDeleteItem.WorkTicketNo;
            GetField("WorkTicket").Value = _workTicket;
            GetField("WorkTicket").Visible = true;
            
            CurrentField = GetField("Item");
            CurrentField.Value = CurrentDeleteItem.ItemCode2Display;

            GetField("ItemDescription").Value = CurrentDeleteItem.ItemDescription;
            GetField("ItemDescription").Visible = true;
            GetField("UOM").Value = CurrentUOM = CurrentDeleteItem.TransactionUnitOfMeasure;
            GetField("UOM").Visible = true;
            // Only the exact value "Y" shows YES; any other value, including null, shows NO.
            GetField("IsComplete").Value = CurrentDeleteItem.IsCompleted == "Y" ? "YES" : "NO";
            GetField("IsComplete").Visible = true;
            GetField("CostingMethod").Value = CurrentDeleteItem.CostMethod;
            GetField("CostingMethod").Visible = true;
            GetField("Quantity").ValueAsDecimal = CurrentDeleteItem.TransactionQuantity;
            GetField("Quantity").Visible = true;

            // These checks use Contains, so a Valuation such as "56" would show both the Lot and
            // the Serial field, both filled from the same LotSerialNo.
            if (CurrentDeleteItem.Valuation.Contains("5"))
            {
                GetField("Lot").Value = CurrentDeleteItem.LotSerialNo??"";
                GetField("Lot").Visible = true;
            }
            if (CurrentDeleteItem.Valuation.Contains("6"))
            {
                GetField("Serial").Value = CurrentDeleteItem.LotSerialNo??"";
                GetField("Serial").Visible = true;
            }

            GetField("Bin").Value = CurrentDeleteItem.BinLocation ?? "";
            // The bin and pallet fields stay hidden when the value is null or empty, while their
            // text is still reset to an empty string.
            GetField("Bin").Visible = !CurrentDeleteItem.BinLocation.IsNullOrEmpty();
            GetField("PalletNo").Value = CurrentDeleteItem.PalletID ?? "";
            GetField("PalletNo").Visible = !CurrentDeleteItem.PalletID.IsNullOrEmpty();

            // Clearing first means each call leaves exactly one DeleteItem action on Quantity,
            // even when entries are proceeded one after another.
            GetField("Quantity").ContextActions.Clear();
            // For a grouped entry with LineCount 3, the button reads "Del 3 Entries". Lot-valued
            // entries use DeleteLot and all others use DeleteItem, while a single-line entry gets
            // a plain "Delete Item" button.
            if (CurrentDeleteItem.LineCount > 1)
            {
                if (CurrentDeleteItem.Valuation.Contains("5"))
                {
                    GetField("Quantity").ContextActions.Add(new FieldAction { Name = "DeleteItem", doAction = DeleteLot, ButtonText = $"Del {CurrentDeleteItem.LineCount} Entries" });
                }
                else
                {
                    GetField("Quantity").ContextActions.Add(new FieldAction { Name = "DeleteItem", doAction = DeleteItem, ButtonText = $"Del {CurrentDeleteItem.LineCount} Entries" });
                }
            }
            else
            {
                GetField("Quantity").ContextActions.Add(new FieldAction { Name = "DeleteItem", doAction = DeleteItem, ButtonText = $"Delete Item" });
            }

            DesktopClient.SkipFieldFocus = false;

            // Entries that are neither lot nor serial move focus to Quantity, prefilled with the
            // entry's quantity. Lot and serial entries leave CurrentField on Item until the branch
            // below reassigns it.
            if (!CurrentDeleteItem.Valuation.Contains("5") && !CurrentDeleteItem.Valuation.Contains("6"))
            {
                CurrentField = GetField("Quantity");
                CurrentField.ValueAsDecimal = CurrentDeleteItem.TransactionQuantity;
            }

            // Lot ("5") is checked before serial ("6"), so an entry matching both follows the lot
            // path. The input is activated before LotProceed or SerialProceed runs.
            if (CurrentDeleteItem.Valuation.Contains("5"))
            {
                CurrentField = GetField("Lot");
                DesktopClient.ActivateInputFor(CurrentField.Name, "");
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

        /// <summary>
        /// Any exception is captured and its message shown only after the try block, so the awaited
        /// message box is never awaited inside the catch.
        /// </summary>
        public override async Task ItemLookupAsync()
        {
            bool bPopMsg = false;
            string strMsg = string.Empty;

            try
            {
                #region Fields
                // An empty filter after trimming leaves both lists unfiltered, so the lookup shows
                // every entry.
                var filter = DesktopClient.activeTextBox.FilterText.Trim();
                var grouped = Evtetro.WMS.Desktop.Repositories.ReviewItemsRepository.ItemsGrouped.ToList();
                SortableBindingList<DelItemLookupFull> details = Evtetro.WMS.Desktop.Repositories.ReviewItemsRepository.Items.ToSortedBindingList();
                #endregion

                if (!string.IsNullOrEmpty(filter))
                {
                    // The filter is matched against ItemCode rather than the display code, with
                    // both sides upper-cased so case is ignored.
                    grouped = grouped.Where(s => (s.ItemCode).ToUpper().ContainsOrStartsWith(filter.ToUpper())).ToList();
                    details = details.Where(s => (s.ItemCode).ToUpper().ContainsOrStartsWith(filter.ToUpper())).ToSortedBindingList();
                }

                #region ShowLookupAsync
                // A grouped entry with more than one line gets a " 〉" marker so the row signals
                // that it has detail lines behind it.
                var lines = grouped.Select(s => new { ItemCode = s.ItemCode2Display, Details = ComposeRawDetails(s), s.ID, LineCount = s.LineCount > 1 ? " 〉" : "" });

                var selected = (await DesktopClient.ShowLookupAsync("Item Lookup", null, lines.ToSortedBindingList(), grouped.ToSortedBindingList(), details, null));

                if (selected != null)
                {
                    DesktopClient.SetInputText(selected.ItemCode);
                    // The selected ID is sought first among the grouped entries and then among the
                    // detail lines. If neither has it, CurrentDeleteItem is left unchanged, and
                    // ItemProceedAsync falls back to matching the input text set just above.
                    var item = grouped.FirstOrDefault(i => i.ID == selected.ID);
                    if(item==null)
                    {
                        item = details.FirstOrDefault(i => i.ID == selected.ID);
                    }

                    if (item != null)
                    {
                        CurrentDeleteItem = item;
                    }
                    await ItemProceedAsync();
                }
                else
                {
                    // On cancel, the employee and work ticket fields are hidden and focus returns
                    // to the current field.
                    GetField("EmployeeNum").Visible = false;
                    GetField("WorkTicket").Visible = false;
                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                }
                #endregion
            }
            catch (System.Exception ex)
            {
                bPopMsg = true;
                strMsg = ex.Message;
            }

            if (bPopMsg)
            {
                await DesktopClient.ShowMessageBoxAsync("Error", strMsg);
            }
        }
        #region Helper Methods
        /// <summary>
        /// Each detail goes on its own newline-terminated line, and Qty is written last without a
        /// trailing newline. Any exception is swallowed, so the caller gets whatever text was built
        /// before it.
        /// </summary>
        public override string ComposeRawDetails(DelItemLookupFull details)
        {
            string rawDetails = string.Empty;
            try
            {
                #region Generic Details Build
                rawDetails += $"{DeviceSettings.CurrentUser.MFProfile.WorkTicketFieldLabel}: {details.WorkTicketNo}\n";
                // User ID appears only when there is no employee name, so at most one of the two
                // identifies who made the entry.
                if (details.EmployeeName.IsNullOrEmpty() && !details.UserId.IsNullOrEmpty())
                    rawDetails += $"User ID: {details.UserId}\n";
                if (!details.EmployeeName.IsNullOrEmpty())
                    rawDetails += $"Employee: {details.EmployeeName}\n";
                if (!details.IsCompleted.IsNullOrEmpty())
                    rawDetails += $"Is Completed: {(details.IsCompleted.Equals("Y") ? "YES" : "NO")}\n";
                if (!details.TransactionUnitOfMeasure.IsNullOrEmpty())
                    rawDetails += $"UOM: {details.TransactionUnitOfMeasure}\n";
                if (!details.WarehouseCode.IsNullOrEmpty())
                    rawDetails += $"Whse: {details.WarehouseCode}\n";
                if (!details.BinLocation.IsNullOrEmpty())
                    rawDetails += $"Bin: {details.BinLocation}\n";
                // Unlike the Contains checks in ItemProceedAsync, this label compares Valuation
                // exactly: "5" gives Lot, "6" gives Serial, and any other value gives Lot/Ser.
                if (!details.LotSerialNo.IsNullOrEmpty())
                    rawDetails += $"{(details.Valuation == "5" ? "Lot" : details.Valuation == "6" ? "Serial" : "Lot/Ser")}: {details.LotSerialNo}\n";
                if (!string.IsNullOrEmpty(details.PalletID))
                    rawDetails += $"Pallet: {details.PalletID}\n";

                // The quantity uses the device's digit pattern, and a "Lines: n" line follows only
                // for grouped entries; for example, LineCount 2 ends the text with a newline and
                // "Lines: 2".
                rawDetails += $"Qty: {details.TransactionQuantity.ToString(DeviceSettings.DigitPattern)}";
                if (details.LineCount > 1)
                    rawDetails += $"\nLines: {details.LineCount}";
                #endregion
            }
            catch (System.Exception)
            {
            }
            return rawDetails;
        }
        #endregion
    }
}
