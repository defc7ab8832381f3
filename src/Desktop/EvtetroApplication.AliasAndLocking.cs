/*
 * Resolves a scanned alias or item code to one item code, checking the in-memory alias list first,
 * then the server, and finally asking the user to choose. It also validates a shipper, builds
 * multi-line detail text for lookups, sets the unit of measure with any alias conversion, creates
 * and clears server-side header lock records, and merges several delete options into one menu
 * action. The methods share page state: CurrentField receives each resolved value, while
 * _CurrentUOM, CurrentUOM and UseAliasConversionQty hold the unit setup. ShipperId, once
 * ShipperProceedAsync sets it, is sent by LockHeaderRecord together with SONumber and BatchNo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Android.Content.Res;
using Newtonsoft.Json;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Repositories;
using Evtetro.WMS.Desktop.Services;
using Evtetro.Common;
using Evtetro.Common.GlobalProgramSettings;
using Task = System.Threading.Tasks.Task;
using System.Threading.Tasks;
using Android.Util;


namespace Evtetro.WMS.Desktop
{
	public partial class EvtetroApplication : MyContentPage
	{
		#region Proceed Methods

		/// <summary>
		/// Returns the resolved item code and also writes it into CurrentField when one is active.
		/// Null means an error message was shown or the user cancelled the lookup. An empty string
		/// means the server returned no candidates.
		/// </summary>
		public virtual async System.Threading.Tasks.Task<string> GetAvailItems4Alias(string aliasCode, string salesOrderNo, ExtensionMethod.TransactionCode tranCode)
        {
            var strItemCode = string.Empty;

            // Check if 'aliasCode' is a valid alias number using local in-memory collection
            List<ItemWithAlias> aliasItem = ItemsAndAliasesRepository.Instance.Items
                .Where(i => i.CompanyCode.Equals(DeviceSettings.CurrentCompanyCode, StringComparison.CurrentCultureIgnoreCase)
                            && (i.AliasItemNo == aliasCode || i.ItemCode == aliasCode)).ToList();
            
            // A single local match needs no prompt. If the scan was the item code itself, it is
            // returned as is. If it was an alias, the alias is translated: scanning alias "A-100"
            // of item "1001" returns "1001".
            if (aliasItem.Count == 1)
            {
                if (aliasItem[0].ItemCode == aliasCode)
                {
                    if (CurrentField != null)
                    {
                        CurrentField.Value = aliasCode;
                    }
                    return aliasCode;
                }
                else
                {
                    if (CurrentField != null)
                    {
                        CurrentField.Value = aliasItem[0].ItemCode;
                    }
                    return aliasItem[0].ItemCode;
                }
            }

            var data = new Lookup<ItemLookup>();

            // Local matches fill the choice list only when there is no sales order. Otherwise, and
            // also when nothing matched locally, the server is asked, since it can filter by
            // order.
            if (aliasItem.Any() && salesOrderNo.IsNullOrEmpty())
            {
                // Build lookup based off the returned Item with alias record - Repository call
                foreach (var item in aliasItem)
                {
                    data.RecordList.Add(new ItemLookup { ItemCode = item.ItemCode, ItemDescription = item.ItemCodeDesc, AliasItemNo = item.AliasItemNo, AliasItemDesc = item.AliasItemDesc, Quantity = item.UDF_Alias_Qty });
                }
            }
            else
            {
                // The raw scan is shown in the field while the server call runs. It is overwritten
                // once a result is chosen.
                if (CurrentField != null)
                {
                    CurrentField.Value = aliasCode;
                }
                string url = string.Empty;

                string connectItVersion = DesktopClient.GetStringSetting("ConnectIt").ToString();

                // The sales order and transaction code are added only when a sales order is given
                // and the ConnectIt setting converts to at least 1.160304. Older servers get the
                // shorter query.
                if (!salesOrderNo.IsNullOrEmpty() && connectItVersion.VersionToDouble() >= 1.160304)
                {
                    url = $"IMTrx/GetItems4Alias?itemAlias={aliasCode}&companyCode={DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()}&salesOrderNo={salesOrderNo.ToUrlFriendly()}&tranCode={(int)tranCode}";
                }
                else
                {
                    url = $"IMTrx/GetItems4Alias?itemAlias={aliasCode}&companyCode={DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()}";
                }

                data = await DesktopClient.GetJsonAsync<Lookup<ItemLookup>>(url, "Please wait. Check item aliases...", true, 50);

                // A null reply and a reply carrying an error description both stop the lookup with
                // null, after showing a message.
                if (data == null)
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", "Internal error has occured while getting available Items for alias.");
                    return null;
                }

                if (!string.IsNullOrEmpty(data.ErrorDescription))
                {
                    await DesktopClient.ShowMessageBoxAsync("Error", data.ErrorDescription);
                    return null;
                }
            }

            // One candidate, from either source, is taken without showing the lookup.
            if (data.RecordList.Count == 1)
            {
                if (CurrentField != null)
                    CurrentField.Value = data.RecordList[0].ItemCode;
                return data.RecordList[0].ItemCode;
            }

            // With zero records this block is skipped, so strItemCode stays empty and the method
            // ends by writing and returning an empty string.
            if (data.RecordList.Count > 0)
            {
                // Each row pairs the item code, which is what the selection returns, with the
                // multi-line text from AliasItemDetailBuilder.
                var dataSet = data.RecordList.Select(s => new ItemAliasRow<string, string>(s.ItemCode, AliasItemDetailBuilder(s)));

                var itemLookup = await DesktopClient.ShowLookupAsync("Item Alias Lookup", "Choose the correct Item number below and press OK.",
                 dataSet.ToSortedBindingList());

                if (itemLookup != null)
                    strItemCode = itemLookup.ItemCode;
                else
                    return null;
            }

            if (CurrentField != null)
                CurrentField.Value = strItemCode;
            return strItemCode;
        }

        /// <summary>
        /// Builds the lookup text, always starting with the item description. For description
        /// "Bolt", alias "B1" with no alias description, and quantity 12, it yields "Bolt\nAlias
        /// No: B1\nAlias Qty: 12", with the quantity formatted by DeviceSettings.DigitPattern.
        /// </summary>
        private string AliasItemDetailBuilder(ItemLookup s)
        {
            string detailsString = $"{s.ItemDescription}";

            // Alias lines appear only when the record has an alias number.
            if (!s.AliasItemNo.IsNullOrEmpty())
            {
                detailsString +=	$"\nAlias No: {s.AliasItemNo}";
                if (!s.AliasItemDesc.IsNullOrEmpty())
                    detailsString += $"\nAlias Desc: {s.AliasItemDesc}";

                // A quantity of 0 or 1 is left out, so only other quantities get a line.
                if (s.Quantity != 0m && s.Quantity != 1m)
                    detailsString += $"\nAlias Qty: {s.Quantity.ToString(DeviceSettings.DigitPattern)}";
            }

            return detailsString;
        }

        /// <summary>
        /// Starts the async version without awaiting it, so this call returns before validation and
        /// any messages finish.
        /// </summary>
        public void ShipperProceed()
        {
            ShipperProceedAsync();
        }

        /// <summary>
        /// Reads the trimmed text of the active text box and stores it in both ShipperId and the
        /// current field, then asks the server to validate it. Each failure shows a message and
        /// returns, leaving input on the shipper field. Success plays the success sound and moves
        /// input to the SONumber field.
        /// </summary>
        public virtual async System.Threading.Tasks.Task ShipperProceedAsync()
        {
            // Set the ShipperId
            ShipperId = CurrentField.Value = DesktopClient.activeTextBox.Text.Trim();

            // Gain focus back
            DesktopClient.Announce(true);

            // Check if shipper is valid

            var shipper = await DesktopClient.GetJsonAsync($"Shipping/ValidateShipper?shipperID={ShipperId}&companyCode={DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()}");

            if (shipper == null)
            {
                await DesktopClient.ShowMessageBoxAsync("Error", "There was a communication error to the server.  Please try again.");
                return;
            }

            if (!string.IsNullOrEmpty(shipper.ErrorDescription))
            {
                await DesktopClient.ShowMessageBoxAsync("Error", shipper.ErrorDescription);
                return;
            }

            // A reply without an error can still report the shipper as not found through
            // BooleanValue.
            if (!shipper.BooleanValue)
            {
                await DesktopClient.ShowMessageBoxAsync("Error", $"The selected Shipper Id of '{ShipperId}' was not found.");
                return;
            }

            DesktopClient.PlaySuccess();

            // Auto fill focus
            CurrentField = GetField("SONumber");
            CurrentField.Label = "SO #";
            DesktopClient.ActivateInputFor(CurrentField.Name, "");
        }

        #endregion

        #region Common Methods

        /// <summary>
        /// Builds newline-separated detail text in a fixed order, adding only the parts that have
        /// values. Qty is always present; it is the last line unless a Lines count is added after
        /// it. Any exception is swallowed and the text built so far is returned, so a null details
        /// object gives an empty string.
        /// </summary>
        public virtual string ComposeRawDetails(DelItemLookupFull details)
        {
            string strDetails = string.Empty;

            try
            {

                if (!string.IsNullOrEmpty(details.ItemDescription))
                {
                    strDetails += $"{details.ItemDescription}\n";
                }

                strDetails += "Line Key: " + details.LineKey + "\n";

                // User ID is shown only when no employee number is present; when both exist, the
                // employee wins.
                if (details.EmployeeNo.IsNullOrEmpty() && !details.UserId.IsNullOrEmpty())
                    strDetails += $"User ID: {details.UserId}\n";

                if (!details.EmployeeNo.IsNullOrEmpty())
                    strDetails += $"Employee: {details.EmployeeNo}\n";

                if (details.IsScrap)
                    strDetails += "Is Scrap: Yes\n";

                if (!string.IsNullOrEmpty(details.PackageNo))
                {
                    strDetails += $"Box: {details.PackageNo}\n";
                }

                if (!string.IsNullOrEmpty(details.TransactionUnitOfMeasure))
                {
                    strDetails += $"UOM: {details.TransactionUnitOfMeasure}\n";
                }

                if (!string.IsNullOrEmpty(details.WarehouseCode))
                {
                    strDetails += $"Whse: {details.WarehouseCode}\n";
                }

                if (!string.IsNullOrEmpty(details.BinLocation))
                {
                    strDetails += $"Bin: {details.BinLocation}\n";
                }

                if (!string.IsNullOrEmpty(details.LotSerialNo))
                {
                    // The label follows Valuation: "5" gives "Lot: X", "6" gives "Serial: X", and
                    // any other value gives "Lot/Ser: X".
                    strDetails += $"{(details.Valuation == "5" ? "Lot" : details.Valuation == "6" ? "Serial" : "Lot/Ser")}: {details.LotSerialNo}\n";
                }

                if (!string.IsNullOrEmpty(details.PalletID))
                {
                    strDetails += $"Pallet: {details.PalletID}\n";
                }

                strDetails += $"Qty: {details.TransactionQuantity}";

                // A line count is appended only for grouped rows that combine more than one line.
                if (details.LineCount > 1)
                {
                    strDetails += $"\nLines: {details.LineCount}";
                }
            }
            catch (Exception)
            {

            }

            return strDetails;
        }

        #endregion

        #region Menu Commands

        /// <summary>
        /// Toggles the AllowExceedQOHQty flag between true and false.
        /// </summary>
        public virtual void ToggleAllowExceedQOHQty()
        {
            // Flips the flag, updates the toolbar icon to match, and returns input to the Quantity
            // field.
            ExceedQOH = !ExceedQOH;
            DesktopClient.SetExceedQOHIcon(ExceedQOH);
            DesktopClient.ActivateInputFor("Quantity", "");
        }

        /// <summary>
        /// Always allows PO printing here; derived pages can override it.
        /// </summary>
        public virtual bool IsPOPrintAllowed()
        {
            return true;
        }

        /// <summary>
        /// The dynamic argument is bound at runtime to SetAliasUOMInt(CurrentItemModel). An
        /// argument that cannot convert fails there, before the inner try block runs.
        /// </summary>
        public virtual void SetAliasUOM(dynamic item)
        {
            SetAliasUOMInt(item);
        }

        public virtual void SetAliasUOM(ItemInfoSet item)
        {
            // Converted with an explicit cast so all three overloads share one routine.
            var currentItem = (CurrentItemModel)item;
            SetAliasUOMInt(currentItem);
        }

        public virtual void SetAliasUOM(CurrentItemModel item)
        {
            SetAliasUOMInt(item);
        }

        /// <summary>
        /// Retrieves the alias unit of measure from the item and then sets the appropriate fields.
        /// </summary>
        /// <param name="item"></param>
        private void SetAliasUOMInt(CurrentItemModel item)
        {
            // Exceptions are swallowed, so a failure partway through can leave the UOM field and
            // the conversion values partly updated.
            try
            {
                var type = item.GetType();

                CurrentField = GetField("UOM");

                // Begins from the standard unit: conversion factor UomEachQty, with populate and
                // display conversions of 1. This is what stays when no alias conversion applies.
                _CurrentUOM = new UnitOfMeasure
                {
                    UOM = item.StandardUnitOfMeasure,
                    UOMType = UnitOfMeasure.Type.Standard,
                    ConversionFactor = item.UomEachQty,
                    PopulateConversion = 1M,
                    DisplayConversion = 1M
                };

                CurrentField.Value = CurrentUOM = _CurrentUOM.UOM;

                // Alias conversion is considered only when the item's runtime type exposes both
                // AliasDescription and AliasQty.
                if (type.GetProperty("AliasDescription") != null && type.GetProperty("AliasQty") != null)
                {
                    // First test: the alias quantity differs from 1, or the current alias code is
                    // not simply the item code, compared without regard to case.
                    UseAliasConversionQty = (item.AliasQty != 1) || 
                        (!CurrentAliasCode.IsNullOrEmpty() && !CurrentAliasCode.Equals(item.ItemCode, StringComparison.CurrentCultureIgnoreCase));

                    // Second test narrows the first. It also needs a current alias code, an alias
                    // description, and a CurrentItem valuation that does not contain "6".
                    UseAliasConversionQty = (!CurrentAliasCode.IsNullOrEmpty() && !CurrentItem.Valuation.Contains("6") && !item.AliasDescription.IsNullOrEmpty()) && UseAliasConversionQty;
                }
                else
                {
                    UseAliasConversionQty = false;
                }

                if (UseAliasConversionQty)
                {
                    CurrentField.Value = item.AliasDescription;

                    _CurrentUOM.ConversionFactor = item.AliasQty;
                    // Example: with CurrentItem.UomEachQty 2 and AliasQty 12, the conversion
                    // factor becomes 12, DisplayConversion 2/12 ≈ 0.1667 and PopulateConversion
                    // 12/2 = 6. These use CurrentItem rather than the item argument.
                    _CurrentUOM.DisplayConversion = CurrentItem.UomEachQty / _CurrentUOM.ConversionFactor;
                    _CurrentUOM.PopulateConversion = (_CurrentUOM.ConversionFactor / CurrentItem.UomEachQty);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        /// <summary>
        /// Does nothing here; derived pages override it to show an item image.
        /// </summary>
        public virtual void ShowImage(object sender, EventArgs args)
        {
        }

        #region Lock/Unlocking Methods

        /// <summary>
        /// Asks the server to create a locking header for the current company, user, device,
        /// warehouse, shipper, batch and transaction code. The order number sent comes from
        /// SONumber.
        /// </summary>
        public virtual async System.Threading.Tasks.Task LockHeaderRecord(string order,
            ExtensionMethod.TransactionCode tranCode)
        {
            var response =
                await DesktopClient.GetJsonAsync<ResponseSet>(
                    $"Populate/CreateLockingHeader?companyCode={DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()}&masUserID={DeviceSettings.CurrentUser.UserCode}&deviceID={DeviceSettings.DeviceId}&warehouseCode={DeviceSettings.CurrentWarehouseCode}&orderNo={SONumber.ToUrlFriendly()}&shipperId={ShipperId}&batchNo={BatchNo}&tranCode={(int) tranCode}",
                    "Creating header record...");

            var result = response?.BooleanValue ?? false;

            // The screen is unlocked whatever the reply, and only a null reply produces a message.
            DesktopClient.UnlockScreen();

            if (response == null)
                await DesktopClient.ShowMessageBoxAsync("Error", "There was a communication error to the server.  Please try again.");
        }

        public virtual async System.Threading.Tasks.Task<ResponseSet> UnlockLockHeaderRecords(
            ExtensionMethod.TransactionCode tranCode, bool checkOnly = false)
        {
            // Unlocks the screen both before and after the call, so it does not stay locked while
            // this request is in progress.
            DesktopClient.UnlockScreen();

            var result = new ResponseSet();

            var url =
                $"Populate/DeleteBlankHeaders?companyCode={DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()}&tranCode={(int) tranCode}&masUserID={DeviceSettings.CurrentUser.UserCode}";

            // checkOnly is sent only when it is true and the server version is above 1.170217.
            // Both operands of the non-short-circuit & are evaluated.
            if (DesktopClient.ConnectItVersion() > 1.170217 & checkOnly)
            {
                url += $"&checkOnly={checkOnly}";
            }

            var data =
                await
                    DesktopClient.GetJsonAsync<ResponseSet>(url,
                        "Clearing header records...");

            // A null reply gives null and then false, so nothing is logged. Only a reply whose
            // BooleanValue is false gets its error description logged.
            if (!data?.BooleanValue ?? false)
            {
                LogWriterClass.WriteErrorLog("UnlockLockHeaderRecords", data.ErrorDescription, "None");
            }

            // On a null reply the caller receives a new, empty ResponseSet rather than null.
            if (data != null)
                result = data;

            DesktopClient.UnlockScreen();

            return result;
        }

        #endregion //End Lock/Unlocking Methods            

        #region Toggle Display Methods

        public virtual void ToggleUOMDisplay()
        {
            // Flips the saved true-UOM display setting, saves it, then redraws through
            // DisplayQuantities, which derived pages override.
            GlobalProgramSettings.Settings.Default.ShowTrueUOM =
                !GlobalProgramSettings.Settings.Default.ShowTrueUOM;
            GlobalProgramSettings.Settings.Save();
            DisplayQuantities();
        }

        public virtual void DisplayQuantities()
        {

        }

        #endregion

        protected override bool OnBackButtonPressed()
        {
            var backPress = true;

            // Returning true tells the page the back press is handled, after the current
            // application has been closed.
            DesktopClient.CloseCurrentApplication();

            return backPress;
        }

        public List<FieldAction> CreateDeleteContextAction(List<FieldAction> actions)
        {
            // Zero or one action is returned unchanged. Two to four actions are replaced, in the
            // same list object, by a single "Delete..." action that opens the options dialog.
            if (actions.Count <= 1) return actions;

            DoAction action = null;

            switch (actions.Count)
            {
                case 2:
                       action = this.CreateDeleteAction("Delete Options", actions[0].ButtonText, actions[0].doAction, actions[1].ButtonText, actions[1].doAction);
                    break;
                case 3:
                    action = this.CreateDeleteAction("Delete Options", actions[0].ButtonText, actions[0].doAction, actions[1].ButtonText, actions[1].doAction, actions[2].ButtonText, actions[2].doAction);
                    break;
                case 4:
                    action = this.CreateDeleteAction("Delete Options", actions[0].ButtonText, actions[0].doAction, actions[1].ButtonText, actions[1].doAction, actions[2].ButtonText, actions[2].doAction, actions[3].ButtonText, actions[3].doAction);
                    break;
            }

            actions.Clear();
            actions.Add(new FieldAction("Delete", action, "Delete..."));
            return actions;
        }

        public DoAction CreateDeleteAction(string caption, string button1, DoAction action1, string button2, DoAction action2, string button3 = null, DoAction action3 = null, string button4 = null, DoAction action4 = null)
        {
            // Without a second action there is nothing to choose, so the first action is returned
            // directly and no dialog is shown.
            if (action2 == null) return action1;

            return new DoAction(async () =>
            {
                // With two options, the buttons are button1, button2, "Cancel" and an empty fourth
                // label. With three, the fourth label is "Cancel". A dialog result of Yes runs
                // action1, OK runs action2, No runs action3 and Retry runs action4; any other
                // result does nothing.
                switch (await DesktopClient.ShowMessageBoxOptionsAsync(caption, button1, button2, button3 ?? "Cancel", button4 ?? (button3 != null ? "Cancel" : "")))
                {
                    case DialogResult.Yes:
                        action1.Invoke();
                        break;
                    case DialogResult.OK:
                        action2.Invoke();
                        break;
                    case DialogResult.No:
                        action3?.Invoke();
                        break;
                    case DialogResult.Retry:
                        action4?.Invoke();
                        break;
                    default:
                        break;
                }
            });
        }

    }
}
