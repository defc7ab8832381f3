/*
 * Builds label print payloads for received purchase-order items and pallets, and manages the
 * toolbar's Enter, Show keyboard and Hide buttons for the current input field.
 * AddPrintPODataToCache creates POPrintData and/or PltPrintData according to PrintLabelMethod.
 * AddGS1DataForPrint then overlays the GS1 expiration, production date and GTIN onto the payload
 * for the given transaction type, so that payload must already exist. GetPopulateQty turns a scan
 * into a quantity in the current unit of measure and stores it on CurrentItem. The button methods
 * share _Enterbutton, _ShowButton, _HideButton, _abc, _holdEnterAction and _fieldName, and
 * RestoreEnterKey depends on the field and action that AddEnterButton last recorded.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Evtetro.WMS.Desktop.Services;
using static Evtetro.WMS.Desktop.KeyboardChoices;
using ImageButton = XLabs.Forms.Controls.ImageButton;

namespace Evtetro.WMS.Desktop
{
    public partial class EvtetroApplication : MyContentPage
    {
        /// <summary>
        /// Each call replaces the payloads with new objects, so values from the previous item are
        /// not kept. Item fills only POPrintData, Pallet fills only PltPrintData, Both fills both,
        /// and any other method leaves both unchanged. currentItem is dynamic, so a missing member
        /// fails at run time rather than at compile time.
        /// </summary>
        protected virtual void AddPrintPODataToCache(dynamic currentItem, string poNumber, string vendorLot, string expirationDate, string palletId, string lotSerialNo, int rangeQty=0)
        {
            if (PrintLabelMethod == PrintLabelType.Item || PrintLabelMethod == PrintLabelType.Both)
            {
                POPrintData = new POPrintData();
                decimal recQty = 1;
                POPrintData.LabelsQty = 0;
                POPrintData.UserID = DeviceSettings.CurrentUser.UserCode.Trim();
                POPrintData.CompanyCode = DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString();
                // The item's own warehouse wins, and the device's current warehouse is used only
                // when the item's is null.
                POPrintData.WarehouseCode = currentItem.WarehouseCode ?? DeviceSettings.CurrentWarehouseCode;
                POPrintData.ItemCode = currentItem.ItemCode;
                POPrintData.ItemDescription = currentItem.ItemCodeDesc;
                POPrintData.UOM = CurrentUOM;
                POPrintData.BinLocation = CurrentBinCode;
                POPrintData.LotSerial = lotSerialNo;
                POPrintData.RangeQty = rangeQty;
                // When Valuation contains the character 6, the label quantity stays at the default
                // of 1. Otherwise it is the item's received quantity.
                if (!currentItem.Valuation.Contains("6"))
                {
                    recQty = currentItem.QuantityReceived;
                }
                POPrintData.Quantity = recQty;
                POPrintData.PurchaseOrder = poNumber;
                POPrintData.BatchNo = BatchNo;
                POPrintData.LineKey = LineKey;
                POPrintData.VendorLotSn = vendorLot;
                POPrintData.Expiration = expirationDate;
            }

            if (PrintLabelMethod == PrintLabelType.Pallet || PrintLabelMethod == PrintLabelType.Both)
            {
                PltPrintData = new PalletPrintData();
                PltPrintData.LabelsQty = 0;
                PltPrintData.UserID = DeviceSettings.CurrentUser.UserCode.Trim();
                PltPrintData.CompanyCode = DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString();
                // Unlike the item label, the pallet label takes the warehouse only from the
                // device, with null turned into an empty string.
                PltPrintData.WarehouseCode = DeviceSettings.CurrentWarehouseCode.NullToEmptyString();
                PltPrintData.PalletNo = palletId;
                PltPrintData.PalletItem = currentItem.ItemCode;
                PltPrintData.BinLocation = CurrentBinCode.NullToEmptyString();
                PltPrintData.ItemDescription = currentItem.ItemCodeDesc;
            }
        }

        public virtual void AutoFillLot()
        {
            // Focuses the field named Lot and enters the lot code parsed from the GS1 barcode, as
            // though it had been typed.
            CurrentField = GetField("Lot");
            DesktopClient.ActivateInputFor(CurrentField.Name, "");
            DesktopClient.SetInputText(GS1Barcode.LotCode);
        }

        public virtual void AutoFillSerial()
        {
            CurrentField = GetField("Serial");
            DesktopClient.ActivateInputFor(CurrentField.Name, "");
            DesktopClient.SetInputText(GS1Barcode.SerialNo);
        }

        /// <summary>
        /// Without a successfully parsed GS1 barcode, the result is converted to each-units. For
        /// example, with ConversionFactor 12 and UomEachQty 1, one ScanEach scan gives 12/1 = 12,
        /// and a scanned 3 without ScanEach gives 3*12/1 = 36. With a parsed barcode, the result is
        /// not divided by UomEachQty: a barcode quantity of 5 gives 5*12 = 60, and a barcode
        /// quantity of zero falls back to scannedQty*12.
        /// </summary>
        public virtual decimal GetPopulateQty(decimal scannedQty)
        {
            decimal qty = scannedQty;
            if (GS1Barcode == null || !GS1Barcode.ParseStatusOK)
            {
                qty = ScanEach ? _CurrentUOM.ConversionFactor / CurrentItem.UomEachQty : scannedQty * _CurrentUOM.ConversionFactor / CurrentItem.UomEachQty;
            }
            else
            {
                if (GS1Barcode.Quantity == decimal.Zero)
                {
                    qty = scannedQty * _CurrentUOM.ConversionFactor;
                }
                else
                {
                    qty = GS1Barcode.Quantity * _CurrentUOM.ConversionFactor;
                }
            }
            // The quantity is both stored on the current item for printing and returned to the
            // caller.
            CurrentItem.QtyToPrint = qty;
            return qty;
        }

        /// <summary>
        /// Does nothing when there is no GS1 barcode, and does nothing for transaction types other
        /// than PO, INV and PLT. The payload for the chosen type must already be created. For
        /// example, PO needs AddPrintPODataToCache to have run with Item or Both.
        /// </summary>
        public void AddGS1DataForPrint(PrintFactory.PrintTransType printTran)
        {
            if (GS1Barcode != null)
            {
                switch (printTran)
                {
                    case PrintFactory.PrintTransType.PO:
                        // Overwrites the expiration date that AddPrintPODataToCache took from its
                        // caller.
                        POPrintData.Expiration = GS1Barcode.ExpDate;
                        POPrintData.ManufactureDate = GS1Barcode.ProdDate;
                        POPrintData.DeviceID = GS1Barcode.GTIN;
                        break;
                    case PrintFactory.PrintTransType.INV:
                        ITPrintData.Expiration = GS1Barcode.ExpDate;
                        ITPrintData.ManufactureDate = GS1Barcode.ProdDate;
                        ITPrintData.DeviceID = GS1Barcode.GTIN;
                        break;
                    case PrintFactory.PrintTransType.PLT:
                        PltPrintData.Expiration = GS1Barcode.ExpDate;
                        PltPrintData.ManufactureDate = GS1Barcode.ProdDate;
                        PltPrintData.DeviceID = GS1Barcode.GTIN;
                        break;
                }
            }
        }

        /// <summary>
        /// For a field other than the one last recorded, the field's "Enter" action is looked up.
        /// If that field has no Enter action, the method returns without changing the toolbar. If
        /// no field has that name, or the field matches the recorded one, the previously held
        /// action is reused.
        /// </summary>
        public void RestoreEnterKey(string field)
        {
            if (_fieldName.NullToEmptyString() != field.NullToEmptyString())
            {
                var fieldMatch = Fields.FirstOrDefault(f => f.Name == field);
                if (fieldMatch != null)
                {
                    _holdEnterAction = fieldMatch.Actions.FirstOrDefault(a => a.Name == "Enter");
                    if (_holdEnterAction == null)
                    {
                        return;
                    }
                }
            }
            AddEnterButton(_holdEnterAction, field);
        }

        /// <summary>
        /// The action and field are recorded before the keyboard check so that RestoreEnterKey can
        /// rebuild the button later. A null action or an empty field name is ignored entirely.
        /// </summary>
        public void AddEnterButton(FieldAction action, string field)
        {
            if (action == null || field.IsNullOrEmpty())
            {
                return;
            }
            _holdEnterAction = action;
            _fieldName = field;
            // While the current field's on-screen keyboard is shown, no toolbar buttons are added.
            if (CurrentField.TextBox != null && CurrentField.TextBox.KeyboardShown)
            {
                return;
            }
            int i = 0;
            // Removes any earlier Enter button so the toolbar never holds two.
            if (_Enterbutton != null)
            {
                ToolbarGrid.Children.Remove(_Enterbutton);
                _Enterbutton = null;
            }
            _Enterbutton = new ImageButton
            {
                Image = $"enterkey{ (Device.RuntimePlatform == Device.Android ? "black" : string.Empty) }.png",
                Text = "Enter",
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 40,
                BorderWidth = 0,
                BackgroundColor = Color.Transparent
            };

            // The command closes over the action passed to this call. Pressing the button removes
            // the button and then hands that action's doAction to DesktopClient.ProceedInput.
            _Enterbutton.Command = new Command((obj) =>
            {
                ToolbarGrid.Children.Remove(_Enterbutton);
                DesktopClient.ProceedInput(action.doAction, null);
            });
            AutomationProperties.SetIsInAccessibleTree(_Enterbutton, true);
            AutomationProperties.SetName(_Enterbutton, "Enter");
            // i is still 0 at this point, so the Enter button is always added.
            if (i == 0)
            {
                ToolbarGrid.Children.Add(_Enterbutton);
            }
            // The Show button is created once and reused, but its command is replaced on every
            // call.
            if (_ShowButton == null)
            {
                _ShowButton = new ImageButton
                {
                    HorizontalOptions = LayoutOptions.End,
                    HeightRequest = 40,
                    Image = "keyboard_enabled.png",
                    BorderWidth = 0,
                    BackgroundColor = Color.Transparent
                };
            }
            AutomationProperties.SetIsInAccessibleTree(_ShowButton, true);
            AutomationProperties.SetName(_ShowButton, "Show keyboard");
            // The letter keyboard button is taken off the toolbar unless the current field accepts
            // only numbers.
            if (_abc != null)
            {
                if (!DesktopClient.CurrentApplication.CurrentField.NumericOnly)
                {
                    ToolbarGrid.Children.Remove(_abc);
                }
            }
            _ShowButton.Command = new Command((obj) =>
            {
                // Records in Choices that the keyboard was opened for this application key and
                // field. It then opens the keyboard and removes the Show button.
                Choices.Update(DesktopClient.CurrentApplication.Key, DesktopClient.CurrentApplication.CurrentField.Name, true);
                if (DesktopClient.CurrentApplication.CurrentField != null)
                {
                    if (DesktopClient.CurrentApplication.CurrentField.TextBox != null)
                    {
                        DesktopClient.CurrentApplication.CurrentField.TextBox.ShowKeyboard();
                    }
                }
                ToolbarGrid.Children.Remove(_ShowButton);
            }); ToolbarGrid.Children.Remove(_ShowButton);
            if (_HideButton != null)
            {
                ToolbarGrid.Children.Remove(_HideButton);
            }
            ToolbarGrid.Children.Add(_ShowButton);
        }

        /// <summary>
        /// Detaches the buttons but keeps the references, so the Show and Hide buttons are reused
        /// later. AddEnterButton recreates the Enter button regardless.
        /// </summary>
        public void RemoveAllButtons()
        {
            if (_HideButton != null)
            {
                ToolbarGrid.Children.Remove(_HideButton);
            }
            if (_ShowButton != null)
            {
                ToolbarGrid.Children.Remove(_ShowButton);
            }
            if (_Enterbutton != null)
            {
                ToolbarGrid.Children.Remove(_Enterbutton);
            }
            if (_abc != null)
            {
                ToolbarGrid.Children.Remove(_abc);
            }
        }

        /// <summary>
        /// Discards the Enter button. A Hide button is created once, and its command records in
        /// Choices that the keyboard was closed, hides the keyboard and removes itself.
        /// </summary>
        public void RemoveEnterButton()
        {
            if (_Enterbutton != null)
            {
                ToolbarGrid.Children.Remove(_Enterbutton);
                _Enterbutton = null;
            }
            if (_HideButton == null)
            {
                _HideButton = new ImageButton
                {
                    Text = "Hide",
                    HorizontalOptions = LayoutOptions.End,
                    HeightRequest = 40,
                    BorderWidth = 0,
                    BackgroundColor = Color.Transparent
                };
                _HideButton.Command = new Command((obj) =>
                {
                    Choices.Update(DesktopClient.CurrentApplication.Key, DesktopClient.CurrentApplication.CurrentField.Name, false);
                    if (DesktopClient.CurrentApplication.CurrentField != null)
                    {
                        if (DesktopClient.CurrentApplication.CurrentField.TextBox != null)
                        {
                            DesktopClient.CurrentApplication.CurrentField.TextBox.HideKeyboard();
                        }
                    }
                    ToolbarGrid.Children.Remove(_HideButton);
                });

            }
            // Removing the Hide button before the conditional Add keeps it from appearing twice.
            ToolbarGrid.Children.Remove(_HideButton);
            if (_ShowButton != null)
            {
                ToolbarGrid.Children.Remove(_ShowButton);
            }
            // The Hide button is shown only when a scanner is attached. Without one, neither the
            // Show nor the Hide button remains after this call.
            if (DesktopClient.ScannerAttached)
            {
                ToolbarGrid.Children.Add(_HideButton);
            }
        }
    }
}
