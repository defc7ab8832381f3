/*
 * Holds the shared quantity-entry and Scan Each logic that every EvtetroApplication screen builds
 * on, plus helpers for warehouse access, unposted-data checks, print icons and closing. State
 * lives in the partial class: the ScanEach and ScanEachItem flags, QtyScanned, the current lot,
 * serial and bin codes, CurrentField and the Fields list, all read through
 * DesktopClient.CurrentApplication or this. A typical path is Init to reset a screen, QtyProceed
 * to validate a typed or scanned quantity, then QuantitySerialProceed or its async form to choose
 * the next prompt. Scan Each changes what the Quantity field accepts: item codes instead of
 * numbers. Most prompt changes end with AdjustVisibleFields followed by
 * DesktopClient.ActivateInputFor.
 */
using Evtetro.Common;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Properties;
using Evtetro.WMS.Desktop.Services;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Platform.Device;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// This base class is used to provide common functionality to all EvtetroOnDroid applications
    /// </summary>
    public partial class EvtetroApplication : MyContentPage
    {
        /// <summary>
        /// Resets the screen for a new entry. The field to start at is looked up by name in
        /// firstField; when no field matches, including when firstField is null, the first field in
        /// the list is used. The print method and all four print-data objects are cleared before
        /// the empty-Fields check, so they are reset even when the screen has no fields.
        /// </summary>
        public virtual async Task Init(string firstField = null, string firstFieldValue = null)
        {
            await Task.Delay(10);
            DeviceSettings.PrinterConfig.PrintMethod = DataAccess.PrintConfig.LabelPrintMethod.NotDefined;
            ITPrintData = null;
            POPrintData = null;
            SOPrintData = null;
            PltPrintData = null;

            // With no fields there is nothing to show, so QtyScanned, the unit of measure and the
            // alias-conversion flag keep their old values on this path.
            if (Fields.Count == 0) return;
            QtyScanned = 0;
            _CurrentUOM = new UnitOfMeasure();

            UseAliasConversionQty = false;

            // Null entries are removed before any index is computed, so Fields[0] and IndexOf
            // below refer only to real fields.
            Fields.RemoveAll(delegate (Field f)
            {
                return f == null;
            });

            Field firstInputField = Fields.FirstOrDefault(x => x.Name == firstField);

            int firstFieldIndex = 0;
            if (firstInputField != null)
            {
                firstFieldIndex = Fields.IndexOf(firstInputField);
            }
            else
            {
                firstInputField = Fields[0];
            }

            // hide all fields after the first input field
            foreach (Field f in Fields)
            {
                // Example: fields Item, Lot, Quantity with firstField "Lot" give index 1. Item and
                // Lot stay visible and keep their values, while Quantity is cleared and is hidden
                // only in OneByOne mode. In any other mode, later fields stay visible but empty.
                if (Fields.IndexOf(f) <= firstFieldIndex)
                {
                    f.Visible = true;
                }
                else
                {
                    if (Mode == ApplicationMode.OneByOne)
                    {
                        f.Visible = false;
                    }

                    f.Value = "";
                }
            }

            // Runs after the loop, so the start field gets firstFieldValue even though fields at
            // or before the index keep their values; a null firstFieldValue is stored as given.
            firstInputField.Value = firstFieldValue;

            // The Scan Each icon is refreshed only when the active application offers Scan Each,
            // so it shows the ScanEach flag carried into this screen.
            if (DesktopClient.CurrentApplication != null && DesktopClient.CurrentApplication.ShowsScanEach)
            {
                DesktopClient.SetScanEachIcon(ScanEach);
            }

            if (DesktopClient.GetBoolSetting("ShowKeyboard") && DesktopClient.Keyboard != null && DesktopClient.Keyboard.Visible == false)
            {
                DesktopClient.ShowKeyboard();
            }
        }

        /// <summary>
        /// Item-prompt form of Scan Each. Unlike ToggleScanEachAsync, it sets ScanEachItem together
        /// with ScanEach, so each scan in the Item field counts as one unit. The method is async
        /// void and any exception is swallowed, so callers cannot observe failure. Whatever the
        /// answer, input goes back to the Item field.
        /// </summary>
        public virtual async void ToggleScanEachAtItemPrompt()
        {
            // The pending entry is discarded before the dialog so that the scan that triggered the
            // toggle is not processed as an item.
            DesktopClient.CurrentApplication.CurrentField.Value = DesktopClient.activeTextBox.Text = string.Empty;

            try
            {
                if (!ScanEach)
                {
                    DialogResult result = await DesktopClient.ShowMessageBoxAsync("Confirm", "Do you want to start Scan Each Item Entry?" +
                        "\n\nScan barcodes into the Item field for each scan.",
                        true);
                    if (result == DialogResult.Yes)
                    {
                        ScanEach = true;
                        ScanEachItem = true;
                        DesktopClient.SetScanEachIcon(ScanEach);

                        // The QtyScanned field is optional; when present it is seeded with
                        // QtyScannedEach using the "D" format, which writes an integer as plain
                        // digits.
                        if (Fields.Any(f => f.Name.Equals("QtyScanned")))
                            Fields.First(f => f.Name.Equals("QtyScanned")).Value = QtyScannedEach.ToString("D");
                    }
                }
                else
                {
                    DialogResult result = await DesktopClient.ShowMessageBoxAsync("Confirm", "Do you want to stop Scan Each Item Entry?", true);
                    if (result == DialogResult.Yes)
                    {
                        ScanEach = false;
                        ScanEachItem = false;

                        // Stopping hides the running count, while starting leaves its visibility
                        // unchanged; SetQuantityForScanEach decides visibility in quantity-prompt
                        // mode.
                        Field qtyScanned = GetField("QtyScanned");
                        if (qtyScanned != null)
                            qtyScanned.Visible = false;

                        DesktopClient.SetScanEachIcon(ScanEach);
                    }
                }
                DesktopClient.ActivateInputFor("Item", "");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Flips whether quantities may exceed quantity on hand, updates the toolbar icon and
        /// returns input to the Item field.
        /// </summary>
        public virtual void ToggleAllowExceedQOH()
        {
            ExceedQOH = !ExceedQOH;
            DesktopClient.SetExceedQOHIcon(ExceedQOH);
            DesktopClient.ActivateInputFor("Item", "");
        }

        /// <summary>
        /// Applies the exceed-on-hand allowance only to type "F" items whose numeric valuation is
        /// below 5. Example: ExceedQOH true, Valuation "3", ProductType "F" gives true, while
        /// Valuation "5" gives false. A Valuation that Convert.ToInt16 cannot parse throws a
        /// FormatException.
        /// </summary>
        public virtual bool UseCheckForExceedQtyOnHand(CurrentItemModel currentItem)
        {
            return ExceedQOH &&
                   (Convert.ToInt16(currentItem.Valuation) < 5) &&
                   (currentItem.ProductType == "F");
        }

        /// <summary>
        /// Flips between adding and subtracting quantity. When the current field has a toggle
        /// context action, its IsSelected state is flipped and copied into MinusQty, so the button
        /// and the flag stay in step. Otherwise only MinusQty is flipped. Either way the same field
        /// is reactivated with an empty label.
        /// </summary>
        public virtual void Switch_Qty()
        {
            if (DesktopClient.CurrentApplication.CurrentField.ContextActions.Count > 0)
            {
                var toggle = DesktopClient.CurrentApplication.CurrentField.ContextActions.FirstOrDefault(a => a.IsToggle == true);
                if (toggle != null)
                {
                    MinusQty = toggle.IsSelected = !toggle.IsSelected;
                    DesktopClient.ActivateInputFor(DesktopClient.CurrentApplication.CurrentField.Name, "");
                    return;
                }
            }

            MinusQty = !MinusQty;
            DesktopClient.ActivateInputFor(DesktopClient.CurrentApplication.CurrentField.Name, "");
        }

        /// <summary>
        /// async void wrapper for action bindings; the boolean result of ToggleScanEachAsync is
        /// discarded.
        /// </summary>
        public virtual async void ToggleScanEachAction()
        {
            await ToggleScanEachAsync();
        }

        /// <summary>
        /// Quantity-prompt form of Scan Each: ScanEachItem is always cleared, so scans go into the
        /// Quantity field and are checked against the item. It returns false when the screen does
        /// not offer Scan Each, and it also returns false after any toggle, so callers read
        /// ScanEach instead of the return value.
        /// </summary>
        public virtual async Task<bool> ToggleScanEachAsync()
        {
            DesktopClient.CurrentApplication.CurrentField.Value = DesktopClient.activeTextBox.Text = string.Empty;

            if (!ShowsScanEach) { return false; }

            // Holds the label for the Quantity prompt: "Scan" after starting and "Quantity" after
            // stopping. If the user answers No, it stays empty and the prompt is reactivated with
            // an empty label.
            string sInputLabelValue = string.Empty;
            ScanEachItem = false;
            if (!ScanEach)
            {
                DialogResult result = await DesktopClient.ShowMessageBoxAsync("Confirm", "Do you want to start Scan Each Item Entry?" +
                    "\n\nScan barcodes into the Quantity field for each scan." +
                    "\n\nActual quantity values will NOT be accepted in Scan Each mode.",
                    true);
                if (result == DialogResult.Yes)
                {
                    ScanEach = true;
                    DesktopClient.SetScanEachIcon(ScanEach);
                    sInputLabelValue = "Scan";
                }
            }
            else
            {
                DialogResult result = await DesktopClient.ShowMessageBoxAsync("Confirm", "Do you want to stop Scan Each Item Entry?", true);
                if (result == DialogResult.Yes)
                {
                    ScanEach = false;
                    DesktopClient.SetScanEachIcon(ScanEach);
                    sInputLabelValue = "Quantity";
                }
            }

            // The quantity value is recomputed from the Item field's current value, whichever way
            // the dialog went. Errors here, such as a missing Quantity field, are swallowed.
            try
            {
                Field fItem = GetField("Item");
                if (fItem != null)
                {
                    SetQuantityForScanEach(fItem.ValueAsString);

                    if (CurrentField != null)
                    {
                        // The prompt is relabelled only when the user is already on Quantity; from
                        // any other field, the new label appears the next time Quantity is
                        // activated.
                        if (CurrentField.Name == "Quantity")
                        {
                            DesktopClient.ActivateInputFor("Quantity", sInputLabelValue);
                            AdjustVisibleFields("Quantity");
                        }
                    }
                }
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Steps back one level by clearing the most specific code that is set, checked in the
        /// order lot, serial, bin. Example: with both lot and serial set, only the lot is cleared
        /// and input returns to Lot. When none is set, CurrentField is unchanged but its value is
        /// still cleared. The three codes must not be null, because Length is read directly.
        /// </summary>
        public void ReturnToPreviousField()
        {
            DesktopClient.activeTextBox.Text = string.Empty;
            if (CurrentLotCode.Length > 0)
            {
                CurrentLotCode = "";
                CurrentField = GetField("Lot");
            }
            else if (CurrentSerial.Length > 0)
            {
                CurrentSerial = "";
                CurrentField = GetField("Serial");
            }
            else if (CurrentBinCode.Length > 0)
            {
                CurrentBinCode = "";
                CurrentField = GetField("BinFrom");
            }
            CurrentField.Value = "";
            DesktopClient.CurrentApplication.AdjustVisibleFields(CurrentField.Name);
            DesktopClient.ActivateInputFor(CurrentField.Name, "");
        }

        /// <summary>
        /// Formats urlTemplate with parameters, sends it through DesktopClient.GetJsonAsync, and
        /// treats an empty ErrorDescription as success, showing message in a "Success" box. A
        /// non-empty error is thrown as an Exception carrying that text, and a null response
        /// returns false without any message.
        /// </summary>
        public async Task<bool> Delete(string message, string urlTemplate, params string[] parameters)
        {
            ResponseSet response = await DesktopClient.GetJsonAsync(string.Format(urlTemplate, parameters), "", false, true, CompressionRequestMode.OutgoingPackages);
            if (response != null)
            {
                if (string.IsNullOrEmpty(response.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Success", message);
                    return true;
                }
                else
                    throw new Exception(response.ErrorDescription);
            }
            return false;
        }

        /// <summary>
        /// Puts the Quantity field in line with the Scan Each mode before the quantity is
        /// validated. Any exception, such as a missing Quantity field, is swallowed.
        /// </summary>
        public virtual void SetQuantityForScanEach(string code)
        {
            try
            {
                if (ScanEach)
                {
                    if (ScanEachItem)
                    {
                        // Quantity Default "1"
                        GetField("Quantity").Value = "1";
                    }
                    else
                    {
                        // In quantity-prompt mode the running count is shown whenever Quantity is
                        // visible or is the active field, and it is set to QtyScannedEach.
                        if (GetField("QtyScanned") != null)
                        {
                            GetField("QtyScanned").Visible = GetField("Quantity").Visible || CurrentField.Name == "Quantity";
                            GetField("QtyScanned").Value = QtyScannedEach.ToString("D");
                        }

                        // The scanned code, not a number, is stored as the quantity;
                        // IsValidScanEachEntryAsync later compares it with the item, alias or lot
                        // code.
                        GetField("Quantity").Value = code;
                    }
                }
                else // Scan Each was turn off
                {
                    // Turning Scan Each off resets the running count and blanks Quantity, so the
                    // next entry is typed as a normal number.
                    QtyScanned = 0;
                    GetField("Quantity").Value = "";
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Shows the on-screen keyboard and reactivates the current field so that input goes back
        /// to it.
        /// </summary>
        public virtual void Show_Keyboard()
        {
            DesktopClient.ShowKeyboard();
            DesktopClient.ActivateInputFor(CurrentField.Name, "");
        }

        /// <summary>
        /// Validates the Quantity prompt entry after copying the trimmed text-box text into
        /// CurrentField.Value. Outside Scan Each, the checks run in order: item or alias code
        /// scanned, then decimal format, then zero. In Scan Each, item-prompt mode accepts every
        /// entry, and quantity-prompt mode requires a matching code. A true result lets the caller
        /// post the quantity.
        /// </summary>
        public virtual async Task<bool> QtyProceed(CurrentItemModel currentItem, bool allowScanEach = false, bool allowNegative = false
            , bool allowZeroQty = false, string originalScanQty = "")
        {
            bool bCanceled = false;
         
                bCanceled = true;

            CurrentField.Value = DesktopClient.activeTextBox.Text.Trim();

            if (!ScanEach)
            {
                // Outside Scan Each, scanning the item code at the quantity prompt is caught
                // before the decimal check, so a numeric item code is not taken as a quantity. The
                // bCanceled value set above decides which branch runs.
                if ((CurrentField.Value == currentItem.ItemCode && allowScanEach))
                {
                    if (bCanceled == true)
                    {
                        await DesktopClient.ShowMessageBoxAsync("Warning", string.Format($"Scanning the Item at the Quantity prompt is not permitted."), false);
                        DesktopClient.ActivateInputFor(CurrentField.Name, "");
                        return false;
                    }
                    else
                    {
                        await DesktopClient.CurrentApplication.ToggleScanEachAsync();
                        return ScanEach;
                    }
                }
                else if ((CurrentField.Value == CurrentAliasCode && allowScanEach))
                {
                    if (bCanceled == true)
                    {
                        await DesktopClient.ShowMessageBoxAsync("Warning", string.Format($"Scanning the Item at the Quantity prompt is not permitted."), false);
                        DesktopClient.ActivateInputFor(CurrentField.Name, "");
                        return false;
                    }
                    else
                    {
                        await DesktopClient.CurrentApplication.ToggleScanEachAsync();
                        return ScanEach;
                    }
                }

                // allowNegative is passed through so that subtraction screens can accept values
                // such as -3, while others reject them here.
                if (!CurrentField.IsValidDecimal(allowNegative))
                {
                    if (CurrentLotCode.Length > 0 && (CurrentField.Value == CurrentLotCode || CurrentField.Value == currentItem.ItemCode))
                    {
                        await DesktopClient.ShowMessageBoxAsync("Warning", string.Format("{0} is not a valid quantity.", CurrentField.Value), false);
                        DesktopClient.ActivateInputFor(CurrentField.Name, "");
                    }
                    else
                    {
                        await DesktopClient.ShowMessageBoxAsync("Warning", string.Format("{0} is not a valid quantity.", CurrentField.Value), false);
                        DesktopClient.ActivateInputFor(CurrentField.Name, "");
                    }
                    return false;
                }

                // An empty entry or one that parses to 0 is rejected unless allowZeroQty is set,
                // for example to let a line be zeroed out.
                if ((string.IsNullOrEmpty(CurrentField.Value) || CurrentField.ValueAsDecimal == decimal.Zero) && !allowZeroQty)
                {
                    await DesktopClient.ShowMessageBoxAsync("Zero Quantity", "Please enter a non-zero quantity.", false);
                    DesktopClient.ActivateInputFor(CurrentField.Name, "");
                    return false;
                }
            }
            else
            {
                if (ScanEachItem)
                    return true;
                else
                    return await IsValidScanEachEntryAsync(currentItem);
            }
            return true;
        }

        /// <summary>
        /// Checks that a Scan Each entry at the quantity prompt is for the current item. Valuation
        /// "5" items also accept the current lot code, while every other valuation accepts only the
        /// item code or the alias. Example: with lot "L1", the entry "L1" is valid for valuation
        /// "5" but invalid for valuation "3". When the entry is invalid and showWarning is set, the
        /// user is offered a restart at Item, yet false is returned whatever they answer.
        /// </summary>
        protected async Task<bool> IsValidScanEachEntryAsync(CurrentItemModel currentItem, bool showWarning = true)
        {
            bool bValid = true;
            string valuation = currentItem.Valuation;
            switch(valuation)
            {
                case "5":
                    // Check if User Scanned Lot --> Fix for defect 15553
                    if (CurrentField.ValueAsString != currentItem.ItemCode &&
                        CurrentField.ValueAsString != CurrentAliasCode &&
                        CurrentField.ValueAsString != CurrentLotCode)
                        bValid = false;
                    break;
                default:
                    if (CurrentField.ValueAsString != currentItem.ItemCode &&
                        CurrentField.ValueAsString != CurrentAliasCode)
                        bValid = false;
                    break;
            }

            if (!bValid & showWarning)
            {
                DialogResult result = await DesktopClient.ShowMessageBoxAsync("Confirm", "This is not the correct Item Number, Do you want to Start a new item?", true);
                    if (result == DialogResult.Yes)
                    {
                        DesktopClient.activeTextBox.Text = valuation = string.Empty;
                        string currentTextBoxValue = valuation;
                        // The pending keystroke is marked handled before the switch to Item, and
                        // the text box is then set to the empty value captured just above.
                        DesktopClient.activeTextBox.Handled = true;
                        DesktopClient.CurrentApplication.AdjustVisibleFields("Item");
                        DesktopClient.ActivateInputFor("Item", "");
                        DesktopClient.activeTextBox.Text = currentTextBoxValue;
                    }
            }
            return bValid;
        }

        /// <summary>
        /// True only when Scan Each is shown at the quantity prompt, because ToggleScanEachAsync
        /// sets the label value "Scan" on the Quantity field.
        /// </summary>
        protected bool IsScanEachAtQtyPrompt()
        {
            return CurrentField.LabelValue.Equals("Scan") & CurrentField.Name.Equals("Quantity");
        }

        /// <summary>
        /// Returns 2 for the case where an item or alias scan at the quantity prompt, outside Scan
        /// Each, is treated as a Scan Each trigger (the same condition QtyProceed checks with
        /// allowScanEach), and returns 1 otherwise. It reads the CurrentItem property, not a
        /// parameter.
        /// </summary>
        protected int GetNumberOfPopulateCalls()
        {
            int iCalls = 1;

            if (!ScanEach)
            {
                if ((CurrentField.Value == CurrentItem.ItemCode && this.ShowsScanEach) ||
                    (CurrentField.Value == CurrentAliasCode && this.ShowsScanEach))
                {
                    iCalls = 2;
                }
            }

            return iCalls;
        }

        /// <summary>
        /// Builds the warehouse argument for requests. Example: from "W1" to "W2" gives "W1|W2"
        /// when either warehouse is multi-bin, and plain "W1" otherwise.
        /// </summary>
        public string ComposeWarehouses()
        {
            string composedWarehouses = DeviceSettings.CurrentWarehouseCode;

            if (DeviceSettings.CurrentWarehouse.IsMultiBin || DeviceSettings.CurrentWarehouseTo.IsMultiBin)
            {
                composedWarehouses = string.Format("{0}|{1}", DeviceSettings.CurrentWarehouseCode, DeviceSettings.CurrentWarehouseToCode);
            }
            return composedWarehouses;
        }

        /// <summary>
        /// Abandons the current entry and goes back to an empty Item prompt. The pending keystroke
        /// is marked handled before the field changes.
        /// </summary>
        public virtual void ReturnToItemPrompt()
        {
            DesktopClient.activeTextBox.Handled = true;

            CurrentField = GetField("Item");
            CurrentField.Value = DesktopClient.activeTextBox.Text = string.Empty;

            AdjustVisibleFields("Item");
            DesktopClient.ActivateInputFor(CurrentField.Name, "");
        }

        /// <summary>
        /// Chooses the prompt after a quantity is accepted. Outside Scan Each, the current field is
        /// hidden and the lot, serial and bin codes are checked in that order: lot or bin is
        /// cleared and input returns to Item, while a serial stays on the same prompt and
        /// increments QtyScanned. Inside Scan Each, the current value is cleared and input returns
        /// to Item or Quantity.
        /// </summary>
        public virtual async Task QuantitySerialProceed()
        {
            if (!DesktopClient.CurrentApplication.ScanEach)
            {
                DesktopClient.CurrentApplication.CurrentField.Visible = false;
                DesktopClient.activeTextBox.Text = string.Empty;
                if (DesktopClient.CurrentApplication.CurrentLotCode.Length > 0)
                {
                    DesktopClient.CurrentApplication.CurrentLotCode = "";
                    DesktopClient.CurrentApplication.CurrentField = GetField("Item");
                }
                else if (DesktopClient.CurrentApplication.CurrentSerial.Length > 0)
                {
                    // Each accepted serial counts as one unit. The count is shown with the device
                    // digit pattern, and the field is reused for the next serial without changing
                    // the visible fields.
                    DesktopClient.CurrentApplication.QtyScanned++;
                    DesktopClient.CurrentApplication.GetField("QtyScanned").Value = DesktopClient.CurrentApplication.QtyScanned.ToString(DeviceSettings.DigitPattern);
                    DesktopClient.CurrentApplication.CurrentField.Value = "";
                    DesktopClient.ActivateInputFor(DesktopClient.CurrentApplication.CurrentField.Name, "");

                    if (GetField("Box") != null)
                        await CheckNextBox(true);

                    return;
                }
                else if (DesktopClient.CurrentApplication.CurrentBinCode.Length > 0)
                {
                    DesktopClient.CurrentApplication.CurrentBinCode = "";
                    DesktopClient.CurrentApplication.CurrentField = DesktopClient.CurrentApplication.GetField("Item");
                }
                else
                {
                    DesktopClient.CurrentApplication.CurrentField = DesktopClient.CurrentApplication.GetField("Item");
                }
                DesktopClient.CurrentApplication.CurrentField.Value = "";
                AdjustVisibleFields("Item");
                DesktopClient.ActivateInputFor(DesktopClient.CurrentApplication.CurrentField.Name, "");
            }
            else
            {
                DesktopClient.CurrentApplication.CurrentField.Value = "";

                // Because & binds tighter than ||, this reads ScanEachItem || (valuation contains
                // "6" & ScanEach). ScanEach is already true in this branch, so item-prompt mode or
                // a valuation containing "6" goes back to Item, and anything else stays on
                // Quantity for the next scan.
                if (this.ScanEachItem || CurrentItem.Valuation.Contains("6") & this.ScanEach)
                {
                    this.CurrentField = GetField("Item");
                    AdjustVisibleFields("Item");
                    this.CurrentField.Value = "";

                }
                else
                {
                    DesktopClient.CurrentApplication.CurrentField = DesktopClient.CurrentApplication.GetField("Quantity");
                }
                DesktopClient.ActivateInputFor(DesktopClient.CurrentApplication.CurrentField.Name, "");
            }
        }

        /// <summary>
        /// Synchronous entry point that starts QuantitySerialProceedAsync without awaiting it, so
        /// it returns before the prompt change finishes.
        /// </summary>
        public virtual void QuantitySerialProceed(CurrentItemModel currentItem)
        {
            QuantitySerialProceedAsync(currentItem);
        }

        /// <summary>
        /// Works like the parameterless QuantitySerialProceed, with three differences. Null codes
        /// are read as empty through NullToEmptyString. A lot entry moves to Lot instead of Item
        /// when the device has a finish-item button. In Scan Each, it also updates the QtyScanned
        /// field.
        /// </summary>
        public virtual async Task QuantitySerialProceedAsync(CurrentItemModel currentItem)
        {
            if (!DesktopClient.CurrentApplication.ScanEach)
            {
                DesktopClient.CurrentApplication.CurrentField.Visible = false;
                DesktopClient.activeTextBox.Text = string.Empty;
                if (DesktopClient.CurrentApplication.CurrentLotCode.NullToEmptyString().Length > 0)
                {
                    DesktopClient.CurrentApplication.CurrentLotCode = "";
                    DesktopClient.CurrentApplication.CurrentField = GetField("Item");
                    if (DeviceSettings.HasFinishItemButton)
                    {
                        DesktopClient.CurrentApplication.CurrentField = GetField("Lot");
                    }
                }
                else if (DesktopClient.CurrentApplication.CurrentSerial.NullToEmptyString().Length > 0)
                {
                    DesktopClient.CurrentApplication.QtyScanned++;
                    DesktopClient.CurrentApplication.GetField("QtyScanned").Value = DesktopClient.CurrentApplication.QtyScanned.ToString(DeviceSettings.DigitPattern);
                    DesktopClient.CurrentApplication.CurrentField.Value = "";
                    DesktopClient.ActivateInputFor(DesktopClient.CurrentApplication.CurrentField.Name, "");

                    if (GetField("Box") != null)
                    {
                        await CheckNextBox(true);
                    }

                    return;
                }
                else if (DesktopClient.CurrentApplication.CurrentBinCode.NullToEmptyString().Length > 0)
                {
                    DesktopClient.CurrentApplication.CurrentBinCode = "";
                    DesktopClient.CurrentApplication.CurrentField = DesktopClient.CurrentApplication.GetField("Item");
                }
                else
                {
                    DesktopClient.CurrentApplication.CurrentField = DesktopClient.CurrentApplication.GetField("Item");
                }
                DesktopClient.CurrentApplication.CurrentField.Value = "";
                // The visible fields are adjusted for whichever field was chosen, which may be
                // Lot, not always Item.
                AdjustVisibleFields(DesktopClient.CurrentApplication.CurrentField.Name);
                DesktopClient.ActivateInputFor(DesktopClient.CurrentApplication.CurrentField.Name, "");
            }
            else
            {
                DesktopClient.CurrentApplication.CurrentField.Value = "";
                // As in the other overload, this is ScanEachItem || (valuation contains "6" &
                // ScanEach). Only this path increments QtyScanned, because each such scan is one
                // unit.
                if (this.ScanEachItem || currentItem.Valuation.Contains("6") & this.ScanEach)
                {
                    DesktopClient.CurrentApplication.QtyScanned++;
                    DesktopClient.CurrentApplication.GetField("QtyScanned").ValueAsDecimal = DesktopClient.CurrentApplication.QtyScanned;

                    this.CurrentField = GetField("Item");
                    AdjustVisibleFields("Item");
                    this.CurrentField.Value = "";

                }
                else
                {
                    // When the prompt stays on Quantity, the shown count comes from the
                    // CurrentItem property's own QtyScanned, not from the application counter.
                    DesktopClient.CurrentApplication.GetField("QtyScanned").ValueAsDecimal = CurrentItem.QtyScanned;
                    DesktopClient.CurrentApplication.CurrentField = DesktopClient.CurrentApplication.GetField("Quantity");
                }
                DesktopClient.ActivateInputFor(DesktopClient.CurrentApplication.CurrentField.Name, "");
            }
        }

        /// <summary>
        /// Returns false and shows an error when warehouseCode is not an ERPCode among the user's
        /// warehouses. The text depends on the transaction code: PurchaseOrder and RMAReceipt have
        /// their own wording, and every other code uses the shipping wording. checkOrder switches
        /// between order-level and item-level wording. The message box is started without being
        /// awaited, so false is returned while it is still showing.
        /// </summary>
        public virtual bool IsWarehouseAllowedForProfile(string warehouseCode, ExtensionMethod.TransactionCode tranCode, bool checkOrder = false)
        {
            string message = string.Empty;
            bool success = true;
            if (!DeviceSettings.UserWarehouses.Any(w => w.ERPCode == warehouseCode))
            {
                switch (tranCode)
                {
                    case ExtensionMethod.TransactionCode.PurchaseOrder:
                        if (checkOrder)
                            message = string.Format("The purchase order you have selected is set to be received into warehouse {0}.\n" +
                                                                "Your user profile does not have access to the necessary warehouse. You will not be able to process this order until your profile has been changed.",
                                                                warehouseCode);
                        else
                            message = string.Format("The item you have selected is set to be received from warehouse {0}.\n" +
                                                                "Your user profile does not have access to the necessary warehouse. You will not be able to process this order until your profile has been changed.",
                                                                warehouseCode);
                        break;
                    case ExtensionMethod.TransactionCode.RMAReceipt:
                        message = string.Format("The item you have selected is set to be received to warehouse {0}.\n" +
                                                                   "Your user profile does not have access to the necessary warehouse. You will not be able to process this RMA until your profile has been changed.",
                                                                   warehouseCode);
                        break;
                    default:
                        if (checkOrder)
                            message = string.Format("The sales order you have selected is set to be shipped from warehouse {0}.\n" +
                                                                "Your user profile does not have access to the necessary warehouse for this item. You will not be able to process this order until your profile has been changed.",
                                                                warehouseCode);
                        else
                            message = string.Format("The item you have selected is set to be shipped from warehouse {0}.\n" +
                                                                "Your user profile does not have access to the necessary warehouse for this item. You will not be able to process this order until your profile has been changed.",
                                                                warehouseCode);
                        break;

                }
                DesktopClient.ShowMessageBoxAsync("Warehouse Error", message);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Same check and messages as IsWarehouseAllowedForProfile, but the error box is awaited,
        /// so false is returned only after the user dismisses it.
        /// </summary>
        public virtual async Task<bool> IsWarehouseAllowedForProfileAsync(string warehouseCode, ExtensionMethod.TransactionCode tranCode, bool checkOrder = false)
        {
            string message = string.Empty;
            bool success = true;
            if (!DeviceSettings.UserWarehouses.Any(w => w.ERPCode == warehouseCode))
            {
                switch (tranCode)
                {
                    case ExtensionMethod.TransactionCode.PurchaseOrder:
                        if (checkOrder)
                            message = string.Format("The purchase order you have selected is set to be received into warehouse {0}.\n" +
                                                                "Your user profile does not have access to the necessary warehouse. You will not be able to process this order until your profile has been changed.",
                                                                warehouseCode);
                        else
                            message = string.Format("The item you have selected is set to be received from warehouse {0}.\n" +
                                                                "Your user profile does not have access to the necessary warehouse. You will not be able to process this order until your profile has been changed.",
                                                                warehouseCode);
                        break;
                    case ExtensionMethod.TransactionCode.RMAReceipt:
                        message = string.Format("The item you have selected is set to be received to warehouse {0}.\n" +
                                                                   "Your user profile does not have access to the necessary warehouse. You will not be able to process this RMA until your profile has been changed.",
                                                                   warehouseCode);
                        break;
                    default:
                        if (checkOrder)
                            message = string.Format("The sales order you have selected is set to be shipped from warehouse {0}.\n" +
                                                                "Your user profile does not have access to the necessary warehouse for this item. You will not be able to process this order until your profile has been changed.",
                                                                warehouseCode);
                        else
                            message = string.Format("The item you have selected is set to be shipped from warehouse {0}.\n" +
                                                                "Your user profile does not have access to the necessary warehouse for this item. You will not be able to process this order until your profile has been changed.",
                                                                warehouseCode);
                        break;

                }
                await DesktopClient.ShowMessageBoxAsync("Warehouse Error", message);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Clears the current item and both the text and value of the Item field, then activates
        /// that field through the Field overload of ActivateInputFor.
        /// </summary>
        public virtual void SetInputToItem()
        {
            CurrentItem = null;
            CurrentField = GetField("Item");
            CurrentField.Text = CurrentField.Value = string.Empty;
            AdjustVisibleFields(CurrentField.Name);
            DesktopClient.ActivateInputFor(CurrentField);
        }

        /// <summary>
        /// Check if any unposted records exist for the current application type
        /// </summary>
        public virtual async Task<ResponseSet> GetUnpostedTranCountAsync()
        {
            ResponseSet response = new ResponseSet();

            // Asks the server for the number of unposted transactions of this screen's type,
            // sending the company code (empty when null), the user code and TranCode as its
            // integer value.
            response = await DesktopClient.GetJsonAsync<ResponseSet>(string.Format("Populate/GetUnPostedTranCount?companyCode={0}&masUserID={1}&tranCode={2}",
                                                             DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(),
                                                             DeviceSettings.CurrentUser.UserCode,
                                                             (int)TranCode),
                                                             "Getting unposted records...", true, 50, CompressionRequestMode.OutgoingPackages);
        
            // A response with BooleanValue false is logged but still returned, so callers read the
            // counts from it either way.
            if (response != null && !response.BooleanValue)
                LogWriterClass.WriteErrorLog("GetUnpostedTranCountAsync", response.ErrorDescription, "None");

            // The screen is unlocked on every path after the request. A null response is replaced
            // with a new ResponseSet, so callers never receive null.
            DesktopClient.UnlockScreen();
            return response ?? new ResponseSet();
        }

        /// <summary>
        /// Upload any unposted records for the current application type
        /// </summary>
        public virtual async Task PostOnExit()
        {
            try
            {
                if (!string.IsNullOrEmpty(PostUrl))
                {
                    ResponseSet response = await GetUnpostedTranCountAsync();
                    if (response.Int32Value > 0 || response.Int64Value > 0)
                    {
                        DialogResult result = await DesktopClient.ShowMessageBoxAsync("Post", "Would you like to send data collected before leaving the application?", true);
                        if (result == DialogResult.Yes)
                        {
                            // Task.Run starts the post without awaiting it, so the method returns
                            // before the upload finishes. PostUrl is cleared only after the
                            // request completes.
                            Task.Run(() => PostDataCollectedOnExit());
                            async Task PostDataCollectedOnExit()
                            {
                                await DesktopClient.GetJsonResponseAsync(PostUrl, "", false, CompressionRequestMode.IncommingPackages);
                                PostUrl = string.Empty;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Raises OnEvtetroApplicationClosing with Cancel initially false and returns the Cancel
        /// value that handlers leave, so any handler can block the close. The result is logged to
        /// the console with the current time. Without a handler it returns false.
        /// </summary>
        public virtual async Task<bool> EvtetroApplicationClosing()
        {
            System.ComponentModel.CancelEventHandler handler = OnEvtetroApplicationClosing;
            var e1 = new CancelEventArgs(){Cancel = false};
            if (handler != null)
            {
                handler(this, e1);
                Console.WriteLine(DateTime.Now + "  arg.Cancel " + e1.Cancel);
                return e1.Cancel;
            }
            return e1.Cancel;
        }

        /// <summary>
        /// Empty virtual hook that subclasses can override to take part in closing; the two
        /// overloads below are also empty hooks.
        /// </summary>
        public virtual void EvtetroApplicationClosing(object sender, CancelEventArgs e)
        {
        }

        public virtual void EvtetroApplicationClosing(object sender, EventArgs e)
        {
        }

        public virtual void ReviewApplicationClosing(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Updates the icon of the first current-field action whose name contains "Print" to match
        /// the device print method. Method values not listed leave the icon unchanged, and without
        /// such an action nothing happens.
        /// </summary>
        public virtual void SetPrintIcon()
        {
            var printAction = CurrentField.Actions.FirstOrDefault(a => a.Name.Contains("Print"));
            if (printAction != null)
            {
                switch (DeviceSettings.PrinterConfig.PrintMethod)
                {
                    case PrintConfig.LabelPrintMethod.NotDefined:
                        printAction.Background = Resources.Tool_Print;
                        break;
                    case PrintConfig.LabelPrintMethod.Manual:
                        printAction.Background = Resources.Tool_Print_active;
                        break;
                    case PrintConfig.LabelPrintMethod.Auto:
                        printAction.Background = Resources.Tool_Print_auto;
                        break;
                    case PrintConfig.LabelPrintMethod.Prompt:
                        printAction.Background = Resources.Tool_Print_prompt;
                        break;
                }
            }
        }

        /// <summary>
        /// Raises OnInputFieldChanged before the switch so that handlers can veto it through
        /// args.Cancel, which is the value returned. Handlers run before the Scan Each reset below.
        /// </summary>
        public virtual bool FieldChanged(Field currentField, Field requestedField)
        {
            EventHandler<FieldChangedEventArgs> handler = this.OnInputFieldChanged;

            var args = new FieldChangedEventArgs()
            {
                CurrentField = currentField,
                RequestedField = requestedField
            };

            if (handler != null)
            {
                handler(this, args);
            }

            // Leaving a Quantity field labelled "Scan" for Item turns Scan Each off and restores
            // the field's label, so Quantity next accepts numbers. The Scan Each icon is not
            // refreshed here.
            if (this.ScanEach & currentField.Label.Equals("Quantity") & currentField.LabelValue.Equals("Scan") & requestedField.Name.Equals("Item"))
            {
                this.ScanEach = false;
                currentField.LabelValue = currentField.Label;
            }

            return args.Cancel;
        }

        /// <summary>
        /// Convenience overload that passes an empty second argument and the Shipping transaction
        /// code.
        /// </summary>
        public async Task<string> GetAvailItems4Alias(string aliasCode)
        {
            return await GetAvailItems4Alias(aliasCode, "", ExtensionMethod.TransactionCode.Shipping);
        }
    }
}
