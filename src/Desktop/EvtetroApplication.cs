using System;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Services;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Evtetro.WMS.Desktop.DataAccess.ERP;
using Xamarin.Essentials;
using System.ComponentModel;
using Evtetro.WMS.Desktop.DataAccess.ERP.SL;

namespace Evtetro.WMS.Desktop
{
    public partial class EvtetroApplication : MyContentPage
    {
        public CurrentItemModel CurrentItem;

        //Qty Scanned
        protected int QtyScanned = 0;
        protected int QtyScannedEach = 0;

        //Skip Closing Prompt
        protected bool SkipClosingPrompt = false;

        //Batch Pickitem
        protected string CurrentBatchComment { get; set; }
        //Shipped Allocation
        protected ShippedAllocation CurrentShippedAllocation = null;

        //Validation
        public bool bIsValidating = false; //Is the App validating a lookup

        //Positions in list.
        public int ListCount = -1;

        /// <summary>
        /// This is used for the Purchase Order Printing.
        /// </summary>
        public POPrintData POPrintData = null;
        /// <summary>
        /// This is used for the Shipping Print Data.
        /// </summary>
        public SOPrintData SOPrintData = null;
        /// <summary>
        /// This is used for the Inter-Warehouse Transfer Print Data.
        /// </summary>
        public ITPrintData ITPrintData = null;
        /// <summary>
        /// This is used for the Pallet Print Data.
        /// </summary>
        public PalletPrintData PltPrintData = null;

        /// <summary>
        /// This is used to determine how the printing will occur.
        /// </summary>
        public PrintLabelType PrintLabelMethod = PrintLabelType.Pallet;

        public Evtetro.WMS.Desktop.DataAccess.PalletInfoSet CurrentPallet = null;

        public ExtensionMethod.TransactionCode TranCode;
        /// <summary>
        /// Holds the current line key. ItemProceedAsync(string) sets it and BatchNextAsync uses it
        /// as the pick batch key.
        /// </summary>
        public string Key;

        public ApplicationMode Mode;
        private PrintFactory _printFactory;

        public bool IsSerialRangeMode = false;
        public FieldAction FieldActionSerialRange = FieldAction.TEXT; //Default

        /// <summary>
        /// Row indexes of the main grid, top to bottom. Other rows are placed relative to these
        /// values.
        /// </summary>
        public const int RowIndexHeader = 0;
        public const int RowIndexIndicator = 1;
        public const int RowIndexBody = 2;
        public const int RowIndexInfoBar = 3;
        public const int RowIndexToolbar = 4;
        private ScrollView _scrollview = null;

        public Evtetro.WMS.Desktop.Field PreviousField;

        private Field _CurrentField;

        private Grid _mainGrid;
        private StackLayout _toolBar;
        private Grid _headerGrid;
        private XLabs.Forms.Controls.ImageButton _Enterbutton;
        private XLabs.Forms.Controls.ImageButton _HideButton;
        private XLabs.Forms.Controls.ImageButton _ShowButton;
        private XLabs.Forms.Controls.ImageButton _abc;
        private StackLayout _overflowMenu;
        private Frame _shadow;
        private StackLayout _menuStack;

        private bool _mousedown = false;
        private DateTime _mouseTime;
        private FieldAction _holdEnterAction;

        private string _fieldName;

        /// <summary>
        /// One pair type serves every lookup. Warehouse holds the code that is written back to the
        /// input (a bin, item or batch key as well), and Description holds the display text.
        /// </summary>
        private class LookupPair<TKey, TDescription>
        {
            public LookupPair(TKey warehouse, TDescription description)
            {
                Warehouse = warehouse;
                Description = description;
            }
            public TKey Warehouse { get; private set; }
            public TDescription Description { get; private set; }
        }

        /// <summary>
        /// Sync entry point: it starts the async version without awaiting it, so it returns before
        /// the lookup finishes.
        /// </summary>
        public void BatchLookup()
        {
            BatchLookupAsync();
        }

        public virtual async Task BatchLookupAsync()
        {
            // flush inputs
            DesktopClient.FlushInput();

            // get dataset
           string strFilter = DesktopClient.activeTextBox.FilterText.Trim();
            // The filter is a case-sensitive Contains on both code and description. An empty
            // filter matches every row, because every string contains the empty string.
            var items = from s in DesktopClient.dataAccess.GetBatches(this.DBModel.WarehouseCode) select new LookupPair<string, string>(s.ItemBatchKey, s.ItemBatch);
            items = items.Where(capt => capt.Warehouse.Contains(strFilter) || capt.Description.Contains(strFilter));

            // open lookup and request result
            var batch = await DesktopClient.ShowLookupAsync<LookupPair<string, string>>(StringResources.LblBatch, null, items.ToSortedBindingList().OrderBy(sc => sc.Warehouse));

            // if we have a result
            if (batch != null)
            {
                // set the value
                DesktopClient.SetInputText(batch.Description);
                //press proceed
                await BatchProceedAsync();
            }
        }

        public void BatchProceed()
        {
            BatchProceedAsync();
        }

        public virtual async Task BatchProceedAsync()
        {
            // get the value and store
            string batchComment = null;

            // if we have a value
            if (!string.IsNullOrEmpty(DesktopClient.GetInputText()))
                batchComment = DesktopClient.GetInputText().Trim();

            // First throws InvalidOperationException if the current field has no ClickEnter
            // completion, so that completion is a precondition of this step.
            var click = this.PiCurrentField.Completions.First(h => h.Value.ToString() == CMDString.ClickEnter);
            const decimal dummyQty = 1;
            // Reuses the batch line stored under CurrentBatchComment when one exists, otherwise
            // starts a new one. The remaining fields are overwritten either way.
            var itemPickBatchLine = DesktopClient.dataAccess.GetItemPickBatchByComment(this.ERPProfile, this.CurrentBatchComment) ?? new ItemPickBatch();
            itemPickBatchLine.Comment = DesktopClient.GetInputText().Trim();
            itemPickBatchLine.PiTypeCode = PitypeCode.ITEM_PICK;
            // Both quantities are fixed at 1 for the batch header line and Completed starts at 0.
            itemPickBatchLine.QtyToComplete = dummyQty;
            itemPickBatchLine.BatchQty = dummyQty;
            itemPickBatchLine.Completed = 0;
            itemPickBatchLine.WarehouseCode = this.DBModel.WarehouseCode;
            // This replaces the Comment assigned a few lines above. When the input was empty,
            // Comment ends up null.
            itemPickBatchLine.Comment = batchComment;
            var ret = DesktopClient.dataAccess.AddItemPick(this.ERPProfile, click.FieldCode, itemPickBatchLine, 1, batchComment);

            // Only an INTRO response whose Prompt is "N" continues. Any other response type or
            // prompt value reports the batch key as not found.
            if (ret.Intro != null && ret.Type == SyncResponseType.INTRO)
            {
                if (ret.Intro.Prompt == "N")
                {

                    // The program and pi type from the response are copied into the model before
                    // WarehouseProceed runs, so that step works on the batch's program.
                    this.DBModel.ProgramCode = ret.Intro.ProgramCode;
                    this.DBModel.PiTypeCode = ret.Intro.PiTypeCode;
                    this.PiCurrentField.Value = DesktopClient.GetInputText();
                    WarehouseProceed();
                }
                else
                {
                    DesktopClient.ShowMessageBoxAsync("Error", $"Batch Key not found", false, false, false);
                }
            }
            else
            {
                DesktopClient.ShowMessageBoxAsync("Error", $"Batch Key not found", false, false, false);
            }
        }

        public void BatchNext()
        {
            // The screen is locked before the async work starts, so input is blocked while the
            // lookup runs.
            DesktopClient.LockScreen("Loading... Please wait", true);

            BatchNextAsync();
        }

        public virtual async Task BatchNextAsync()
        {
            // Check if the record exists in our local DB.
            // If yes, navigate to the page
            // if no, proceed as normal
            var dt = ItemPickBatchLookUp(this.Key);
            // The batch page is opened only when exactly one local row matches Key. Zero rows or
            // several rows both fall back to the normal warehouse step.
            if (dt.Rows.Count == 1)
            {
                // This work runs on the UI thread and is not awaited, so BatchNextAsync returns
                // before the lambda body has executed.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Iropt1T iropt1T = new Iropt1T();
                    iropt1T.ItemPickBatchKey = this.Key;
                    // The batch key is stored in local settings under "Iropt1T" before any page is
                    // built, so the pages opened below can read it.
                    Evtetro.WMS.Desktop.DataAccess.LocalDb.Model.Settings.Set("Iropt1T", iropt1T);

                    WizardPage currentPage = ViewNavigation.Instance.CurrentPage;
                    bool bIsErp = TranCodeTypes.IsErp(WarehouseSetupFunctions.TranCode);
                    DBModel DBModel = new DBModel();
                    DataAccess.ERP.BatchProceed batchProceed = new DataAccess.ERP.BatchProceed(currentPage, DBModel, DBModel.CompanyInfo, bIsErp);

                    int pallettype = (int)ExtensionMethod.TransactionCode.PalletInq;
                    var p = LocalDbService.Instance.GetCurrentPageInfo(pallettype);
                    // The PalletInq page info gets the same batch key as the settings entry above.
                    p.DBModel.ItemPickBatchKey = this.Key;


                    // SetBatchKeyInCurrentField runs first; BatchProceedAsync is then started without being
                    // awaited.
                    SetBatchKeyInCurrentField();
                    BatchProceedAsync();
                });

            }
            else
            {
                DesktopClient.LockScreen("Loading...");
                await WarehouseProceedAsync();
            }
        }

        public void WarehouseProceed()
        {
            WarehouseProceedAsync();
        }

        /// <summary>
        /// Empty in the base; BatchNextAsync and the lookups rely on derived pages to override it.
        /// </summary>
        public virtual async Task WarehouseProceedAsync()
        {
        }

        /// <summary>
        /// Opens a lookup for selecting warehouses.
        /// </summary>
        public void WarehouseLookup()
        {
            WarehouseLookupAsync();
        }

        /// <summary>
        /// Called by 'WarehouseLookup'. Populates the warehouses into the lookup box. Also retrieves the filter text box and checks for 3 characters
        /// and does not allow for filtering.
        /// Virtual is set to indicate that this is a base method which can be overwritten by inherited classes.
        /// </summary>
        /// <returns></returns>
        public virtual async Task WarehouseLookupAsync()
        {
            string strFilter = DesktopClient.activeTextBox.FilterText.Trim();

            // A filter of exactly three characters is cleared, so the full warehouse list is
            // shown. "ABC" lists every warehouse, while "AB" or "ABCD" narrows the list.
            if (!string.IsNullOrEmpty(strFilter) && strFilter.Length == 3)
                strFilter = "";

            //See if there is any text in the input box to pass to the filter
            var warehouses = from s in WMS.Desktop.Services.DeviceSettings.UserWarehouses select new LookupPair<string, string>(s.ERPCode, s.Description);
            // Unlike the other lookups, warehouses are filtered on the code only. Descriptions are
            // never searched.
            warehouses = warehouses.Where(w => w.Warehouse.Contains(strFilter));

            var warehouse = await DesktopClient.ShowLookupAsync<LookupPair<string, string>>("Warehouse Lookup", null, warehouses.ToSortedBindingList());
            if (warehouse != null)
            {
                DesktopClient.SetInputText(warehouse.Warehouse);
                await WarehouseProceedAsync();
            }
            else
            {
                // A cancelled warehouse lookup clears the input instead of keeping the partial
                // text.
                DesktopClient.SetInputText(string.Empty);
            }
        }

        public void BinLookup()
        {
            BinLookupAsync();
        }

        public virtual async Task BinLookupAsync()
        {
            // flush inputs
            DesktopClient.FlushInput();

            // get dataset
            string strFilter = DesktopClient.activeTextBox.FilterText.Trim();
            var items = from s in DesktopClient.dataAccess.GetBins(this.DBModel.WarehouseCode) select new LookupPair<string, string>(s.BinCode, s.Description);
            items = items.Where(capt => capt.Warehouse.Contains(strFilter) || capt.Description.Contains(strFilter));

            // open lookup and request result
            var bin = await DesktopClient.ShowLookupAsync<LookupPair<string, string>>("Bin Lookup", null, items.ToSortedBindingList().OrderBy(sc => sc.Warehouse));

            // if we have a result
            if (bin != null)
            {
                // set the value
                DesktopClient.SetInputText(bin.Warehouse);
                //press proceed
                await BinProceedAsync();
            }
            else
            {
                // Reached whenever the lookup returns null.
                await DesktopClient.ShowMessageBoxAsync("Error", $"No Bins found with filter {strFilter}", false /*Error creates an extra beep, we need it for failure beep and not here*/, false);
            }
        }

        public void BinProceed()
        {
            BinProceedAsync();
        }

        public virtual async Task BinProceedAsync() { }

        public void ItemLookup()
        {
            ItemLookupAsync();
        }

        public virtual async Task ItemLookupAsync()
        {
            // flush inputs
            DesktopClient.FlushInput();

            // get dataset
            string strFilter = DesktopClient.activeTextBox.FilterText.Trim();
            var items = from s in DesktopClient.dataAccess.GetItems(this.DBModel.WarehouseCode) select new LookupPair<string, string>(s.ItemCode, s.Description);
            items = items.Where(w => w.Warehouse.Contains(strFilter) || w.Description.Contains(strFilter));

            // open lookup and request result
            var item = await DesktopClient.ShowLookupAsync<LookupPair<string, string>>("Item Lookup", null, items.ToSortedBindingList().OrderBy(sc => sc.Warehouse));

            // if we have a result
            if (item != null)
            {
                //set the value
                DesktopClient.SetInputText(item.Warehouse);
                //press proceed
                await ItemProceedAsync();
            }
        }

        public void ItemProceed()
        {
            ItemProceedAsync();
        }

        public virtual async Task ItemProceedAsync()
        {


            // The WarehouseSetup page info is cleared and the clear is awaited before CurrentItem
            // is rebuilt from the field value.
            int programCode = (int)ExtensionMethod.TransactionCode.WarehouseSetup;
            ExtensionMethod.TransactionCode tranCode = (ExtensionMethod.TransactionCode)programCode;
            var pi = LocalDbService.Instance.GetCurrentPageInfo(programCode);
            await DesktopClient.dataAccess.ClearPi(this.ERPProfile, tranCode, pi);



            // set value of item
            this.CurrentItem = new CurrentItemModel(this.PiCurrentField.Value, this.DBModel.WarehouseCode, this.DBModel.CompanyInfo, this.ERPProfile);
        }

        /// <summary>
        /// This overload records the line key and restarts the list position at 0 before the item
        /// is built.
        /// </summary>
        public virtual async Task ItemProceedAsync(string linekey)
        {
            this.Key = linekey;
            this.ListCount = 0;

            // set value of item
            this.CurrentItem = new CurrentItemModel(this.PiCurrentField.Value, this.DBModel.WarehouseCode, this.DBModel.CompanyInfo, this.ERPProfile);
            // The error flag is consumed here: it is reset and Finish is skipped. Resetting it
            // keeps the next step from seeing the same error again.
            if (DesktopClient.bHasError)
            {
                DesktopClient.bHasError = false;
                return;
            }
            this.CurrentItem.Finish();
        }

        public void LotLookup()
        {
            LotLookupAsync();
        }

        public virtual async Task LotLookupAsync()
        {
            // flush inputs
            DesktopClient.FlushInput();

            // get dataset
            string strItemCode = DesktopClient.activeTextBox.ArgumentsList[ApplicationState.ITEM_CODE_INDEX];
            string strLocationCode = DesktopClient.activeTextBox.ArgumentsList[ApplicationState.LOCATION_CODE_INDEX];
            string strFilter = DesktopClient.activeTextBox.FilterText.Trim();
            // Unlike the other lookups, the filter is passed to the data layer instead of being
            // applied here.
            var items = from s in DesktopClient.dataAccess.GetLots(strItemCode, strFilter, strLocationCode) select s;

            // open lookup and request result
            var lot = await DesktopClient.ShowLookupAsync<LotInfoRecord>("Lot Lookup", null, items.ToSortedBindingList());

            // if we have a result
            if (lot != null)
            {
                // set the value
                DesktopClient.SetInputText(lot.Lot);
                //press proceed
                await LotProceedAsync();
            }
        }

        public void LotProceed()
        {
            LotProceedAsync();
        }

        public virtual async Task LotProceedAsync() { }

        public void SerialLookup()
        {
            SerialLookupAsync();
        }

        public virtual async Task SerialLookupAsync()
        {
            SkipClosingPrompt = true;

            // flush inputs
            DesktopClient.FlushInput();

            // open lookup and request result
            this._fieldName = DesktopClient.activeTextBox.FieldName;
            // The loader is passed as a delegate, so the lookup fetches the serials itself.
            var serial = await DesktopClient.ShowLookupAsync<string>(ApplicationState.WINDOW_SERIAL_LOOKUP, null, GetSortedSerialsAsync);

            // if we have a result
            if (serial != null)
            {
                //set the value
                DesktopClient.SetInputText(serial);
                //press proceed
                await SerialProceedAsync();
            }
        }

        public void SerialProceed()
        {
            SerialProceedAsync();
        }

        /// <summary>
        /// This function Proceeds from the serials page.
        /// We allow the base class to handle most of the serial proceed handling.
        ///     
        /// Method:
        /// 1) Retrieve the Serial Key in the Input bar.
        /// 2) Check the program code.
        /// 3) If there is no serial, then return.
        /// 4) Validate the key, return if there is an issue.
        /// 5) Check if the current serial is in the Current Serials Table (Used for picks etc.)
        /// 6) If the Serial is not there, call the message, Invalid Serial Number.
        /// 7) If it is there, add to the QuantityScanner (incrememnt), clear the Input Text.
        /// 8) Else...
        /// 9) If Compare Serial Qty ToScanner is true, then check if it's been already scanned.
        ///     a) If it's already scanned, display the message box that it's already used.
        ///     b) Clear Input text.
        /// 
        /// </summary>
        /// <returns>There is no return</returns>
        public virtual async Task SerialProceedAsync()
        {
            //Get the Input... Check if serials are required. This is set from the Basic Setup.
            string serial = DesktopClient.GetInputText();

            // The program code is read once, before validation, and drives the switch below.
            int programCode = WarehouseSetupFunctions.TranCode;//Get the Program Code

            // An empty scan returns silently, with no message.
            if (string.IsNullOrEmpty(serial)) //make sure there is a serial
                return;



            // Check if Serial Exists
            if (await DesktopClient.dataAccess.ValidateSerialAsync(CurrentItem.Item.ItemCode, serial) != ErrorType.NONE)
                return;



            ////Need to check the Serial List. The serial list only gets populated if the user is picking serials
            if (CurrentSerials != null)//If there is a current serial
            {
                // Matching uses Contains, so a scan that is only part of a listed serial also
                // counts as a match. For example "123" matches "A1234", and a scan of "A1234"
                // itself matches too.
                if (CurrentSerials.Exists(o => o.SerialNumber.Contains(serial))) //See if it's in the list
                {
                    // The count goes up before the check, so IsQtyScanned sees a total that
                    // already includes this scan.
                    QtyScanned = QtyScanned + 1; //increment

                    // First cannot fail here: the Exists match above means the list has at least
                    // one entry.
                    if (!IsQtyScanned(CurrentSerials?.First().ItemCode, serial, QtyScanned))
                        return;

                    DesktopClient.SetInputText(""); //Clear the Input Text

                }
                else
                {
                    DesktopClient.ShowMessageBoxAsync(ApplicationState.ERROR_ALERT_TITLE, ApplicationState.INVALID_SERIAL, false, false, false); //Show an invalid serial below the list
                }
            }
            else
            {
                // The duplicate check runs only on the path without a serial list, and only when
                // the profile enables CompareSerialQtyToScanned.
                if (ERPProfile.CompareSerialQtyToScanned)
                {
                    if (IsSerialAlreadyScanned(serial))
                    {
                        await DesktopClient.ShowMessageBoxAsync("ERROR", "Serial No " + serial + " is already scanned", false, false, false);
                        DesktopClient.SetInputText(""); //Clear the Input Text
                        return;
                    }
                }

                //Get the functions for the trancode.
                switch (programCode)
                {
                    // For ItemLookup, every ClickEnter completion on every field is fired, each
                    // after setting PiCurrentField to the serial. The case then returns. Other
                    // codes do nothing more here.
                    case (int)ExtensionMethod.TransactionCode.ItemLookup:
                        foreach (var field in CurrentPage.Fields)
                        {
                            foreach (var cmd in field.Completions)
                            {
                                if (cmd.Value.Equals(CMDString.ClickEnter))
                                {
                                    //Serial is valid.
                                    this.PiCurrentField.Value = serial;
                                    //Trigger the event
                                    await CurrentPage.Command_Completing(null, new CollectingEventArgs() { Command = cmd, HandlingPage = CurrentPage });
                                }
                            }

                        }
                        return;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Opens the lot serial lookup. Gets lot field from focused text box. Gets sorted lot serials.
        /// </summary>
        public void LotSerialLookup()
        {
            LotSerialLookupAsync();
        }

        /// <summary>
        /// Open the lot and serial lookups if necessary. Make sure lot proceed and serial proceed are executed.
        /// </summary>
        /// <returns></returns>
        public virtual async Task LotSerialLookupAsync()
        {
            // flush inputs
            DesktopClient.FlushInput();

            // open lookup and request result - only if no no lot
            string lot = DesktopClient.activeTextBox.ArgumentsList[ApplicationState.LOT_INDEX];
            // Trim makes a whitespace-only lot count as empty, so the lot lookup is opened first.
            if (lot.Trim().Length <= 0)
            {
                // get dataset
                string itemCode = DesktopClient.activeTextBox.ArgumentsList[ApplicationState.ITEM_CODE_INDEX];
                string locationCode = DesktopClient.activeTextBox.ArgumentsList[ApplicationState.LOCATION_CODE_INDEX];
                string filter = DesktopClient.activeTextBox.FilterText.Trim();
                var items = DesktopClient.dataAccess.GetLots(itemCode, filter, locationCode).ToSortedBindingList();

                var answer = await DesktopClient.ShowLookupAsync<LotInfoRecord>("Lot Lookup", null, items);

                if (answer != null)
                {
                    DesktopClient.SetInputText(answer.Lot);
                    await LotProceedAsync();
                }
                else
                {
                    // Cancelling the lot lookup restores focus and skips the serial lookup
                    // entirely.
                    DesktopClient.FocusCurrentField(this.FindCurrentField(), DesktopClient.activeTextBox, DesktopClient.batchContext);
                    return;
                }
            }

            // open lookup and request result
            SkipClosingPrompt = true;
            // The field name is saved before focus changes, since the lookup and the focus calls
            // alter activeTextBox.
            this._fieldName = DesktopClient.activeTextBox.FieldName;
            // Focus moves to the serial field while the serial lookup is open, and moves back to
            // the current field after a pick, before SerialProceedAsync reads the input.
            DesktopClient.UpdateFocusedField(this.FindField(ApplicationState.SERIAL));
            var serial = await DesktopClient.ShowLookupAsync<string>(ApplicationState.WINDOW_SERIAL_LOOKUP, null, GetSortedSerialsAsync);

            // if we have a result
            if (serial != null)
            {
                //Set the value
                DesktopClient.SetInputText(serial);
                //Reset focus
                DesktopClient.UpdateFocusedField(this.FindCurrentField());
                //Press proceed
                await SerialProceedAsync();
            }
            else
            {
                // Focus is restored only when no error was flagged.
                if (!DesktopClient.bHasError)
                    DesktopClient.FocusCurrentField(this.FindCurrentField(), DesktopClient.activeTextBox, DesktopClient.batchContext);
                //Don't need to reset the focus field here since we need to continue on that focused field.
                return;
            }
        }

        public void LotSerialProceed()
        {
            LotSerialProceedAsync();
        }

        /// <summary>
        /// This function occurs when the LotProceed has occurred.
        /// We get the serial number from the Input Text. We check if the lot and serial are empty, if so do nothing.
        /// We then check if the lot is populated and the serial is not. In the even that the serial is empty, we set the lot. Else...
        /// We then check if the serial is populated and if the lot is not. If so, then we call the LotProceed() function.
        /// Else. Both fields are filled in, so we call the SerialProceed function since it's the default behaviour.
        /// </summary>
        /// <returns></returns>
        public virtual async Task LotSerialProceedAsync()
        {
            // get the serial number, lot
            string serial = DesktopClient.GetInputText();
            // The lot comes from the active text box arguments, while the serial comes from the
            // input bar.
            string lot = DesktopClient.activeTextBox.ArgumentsList[ApplicationState.LOT_INDEX];

            //Set all the input records if they needed
            var lotSerial = DesktopClient.dataAccess.GetWarehouseProceedLotSerialData(this.CurrentPage, this.ERPProfile, WarehouseSetupFunctions.TranCode);

            // if serial and lot are empty...
            if (string.IsNullOrEmpty(serial) && string.IsNullOrEmpty(lot))
            {
                // it's a Lot Trans?
                if (this.PiCurrentField != null && this.PiCurrentField.FieldID == 33)
                {
                    // can't trans an empty lot
                    await DesktopClient.ShowMessageBoxAsync(ApplicationState.ERROR_ALERT_TITLE, ApplicationState.INVALID_LOT_FIELD, false);
                    // Only that field stops here. On any other field, empty lot and serial fall
                    // through to SerialProceedAsync, which returns at once on an empty serial.
                    return;
                }
            }

            // if lot is populated and serial is empty...
            if (!string.IsNullOrEmpty(lot) && (string.IsNullOrEmpty(serial) || serial.ToUpper(StringResources.ResourceCulture) == ApplicationState.LOT_TO_SERIAL))
            {
                //We reset this flag here because we only want to update the ERP if the user hits enter in the next step.
                this.ERPProfile.UpdateERP_InProgress = false;
                // Both ERP flags are cleared together before the lot step.
                this.ERPProfile.UpdateWithErpAllowed = false;

                //set lot
                this.PiCurrentField.Value = lot;

                //lot proceed
                await LotProceedAsync();
                return;
            }

            // if serial is populated and lot is empty...
            if (!string.IsNullOrEmpty(serial) && string.IsNullOrEmpty(lot))
            {
                //If there is no lot and CurrentItem is using is an item based lot,
                //perform a validation to see if the serial contains a lot and set the lot if it does.
                //If serial does not contain a lot or CurrentItem is not using item based lot, then the process
                //needs to continue to the lot field.
                if (CurrentItem != null
                    && CurrentItem.UseItemBasedLot
                    && await ValidateLotAsync(CurrentItem.Item.ItemCode,
                                            CurrentItem.Location.LocationCode, "", serial,
                                            false, false))
                {
                    // The scanned value goes into the field and execution continues to
                    // SerialProceedAsync. The local serial is overwritten with the empty lot.
                    this.PiCurrentField.Value = serial;
                    serial = lot;
                }
                else
                {
                    if (CurrentItem != null)
                    {
                        var lotSerInfo = new LotSerInfo();
                        // Tries to read a lot out of the scanned value. If none is found, the
                        // field is left unchanged and execution still reaches SerialProceedAsync.
                        lotSerInfo.GetLotAndSerial(CurrentItem.Item.ItemCode, serial);
                        if (!string.IsNullOrEmpty(lotSerInfo.Lot))
                        {
                            var fe = this.FindCurrentField();
                            bool lot_ok = await DesktopClient.dataAccess.ValidateLot(new LotSerInfo(CurrentItem.Item.ItemCode, lotSerInfo.Lot), CurrentItem.Location.LocationCode, "", true, fe);
                            // A failed lot validation ends the flow without the serial step.
                            if (!lot_ok)
                            {
                                return;
                            }
                            this.PiCurrentField.Value = serial;
                            serial = lot;
                        }
                    }
                    else
                    {
                        // Without a current item the scan cannot be checked as a lot, so the lot
                        // step runs instead.
                        await LotProceedAsync();
                        return;
                    }
                }
            }

            // if serial is populated and lot is populated...
            await SerialProceedAsync();
        }

        public void PalletLookup()
        {
            PalletLookupAsync();
        }

        public virtual async Task PalletLookupAsync()
        {
            // flush inputs
            DesktopClient.FlushInput();

            // open lookup and request result
            SkipClosingPrompt = true;
            var lpn = await DesktopClient.ShowLookupAsync<PalletInfoSet>(((EvtetroFieldType)FieldType.PALLET).ToString(), null, GetSortedPalletsAsync);

            // if we have a result
            if (lpn != null)
            {
                //Set the value
                DesktopClient.SetInputText(lpn.PalletCode);
                //Press Proceed
                await PalletProceedAsync();
            }
        }

        public void PalletProceed()
        {
            PalletProceedAsync();
        }

        public virtual async Task PalletProceedAsync() { }

        public void PalletNext() { PalletNextAsync(); }
        public virtual async Task PalletNextAsync() { }

        public void NextPallet() { NextPalletAsync(); }

        /// <summary>
        /// This function sets the PiCurrentField to empty then calls the NextPageAsync.
        /// This scenario can occur when the user wants to run transactions with pallets, then do non-pallet transactions.
        /// For instance, in a receipt, the user can scan the pallet to receive the product, then scan a purchase order (no pallet) to receive a single product.
        /// </summary>
        /// <returns></returns>
        public virtual async Task NextPalletAsync()
        {
            // Clearing the field first means the next page starts without a pallet, which allows
            // non-pallet transactions after pallet ones.
            this.PiCurrentField.Value = "";
            await NextPageAsync();
        }


        /// <summary>
        /// This function is similar to PalletLookup() but instead of using the GetPallets() function it uses the 
        /// GetSortedPalletLocatesBySerial function to bind a more relevant data to the Pallet Lookup.
        /// Then we confirm in the results to see if there is one result and a dataset of 0, if so, call the PalletProceed() function instead of giving the user a selection.
        /// If there is a result, we set the PiCurrentField value to the lpn field.
        /// </summary>
        /// <returns></returns>
        public void PalletLookupPaged()
        {

            PalletLookupPagedAsync();
        }

        public virtual async Task PalletLookupPagedAsync()
        {
            // flush inputs
            DesktopClient.FlushInput();

            // open lookup and request result
            SkipClosingPrompt = true;
            var pallet = await DesktopClient.ShowPagingLookupAsync<SerialInfoRecord>("Pallet Lookup", null, GetSortedPalletLocatesBySerial);

            // if we have a result, close dialog and move to next page
            if (pallet != null && pallet.Pallet.Count() == 1 && pallet.PalletLocates.Count == 1)
            {
                // Exactly one pallet with exactly one locate goes straight into the field value.
                // Any other result goes through the input bar instead.
                this.PiCurrentField.Value = pallet.PalletLocates.FirstOrDefault().Lpn;
                await PalletProceedAsync();
            }
            else if (pallet != null)
            {
                // Assumes PalletLocates has at least one entry; FirstOrDefault on an empty list
                // yields null and Lpn then throws.
                DesktopClient.SetInputText(pallet.PalletLocates.FirstOrDefault().Lpn);
                await PalletProceedAsync();
            }
        }

        public void PalletTypeLookup()
        {
            PalletTypeLookupAsync();
        }

        public virtual async Task PalletTypeLookupAsync()
        {
            // flush inputs
            DesktopClient.FlushInput();

            // open lookup and request result
            var type = await DesktopClient.ShowLookupAsync<PalletType>("Pallet Lookup", null, GetSortedPalletTypes);

            // if we have a result
            if (type != null)
            {
                DesktopClient.SetInputText(type.TypeCode);
                //Press Proceed
                await PalletTypeProceedAsync();
            }
        }

        public void PalletTypeProceed()
        {
            PalletTypeProceedAsync();
        }

        public virtual async Task PalletTypeProceedAsync() { }

        public void Post()
        {
            // This binds to the parameterless PostAsync overload. C# prefers a candidate that
            // needs no default arguments over PostAsync(bool warn = true).
            PostAsync();
        }

        /// <summary>
        /// This function opens posts the data and automatically moves onto the next page.
        /// </summary>
        /// <returns></returns>
        public virtual async Task PostAsync()
        {
            //Set DataAccess Values
            await DesktopClient.dataAccess.UpdatePiERP_OnDevice(CurrentPage, this.ERPProfile, WarehouseSetupFunctions.TranCode);

            //Post the data.
            await DesktopClient.PostAsync();

            //Proceed to the next page.
            this.DBModel.ResetValues();
            // The model is reset after posting and before moving on, so the next page starts from
            // cleared values.
            await NextPageAsync();
        }

        public virtual async Task PostAsync(bool warn = true)
        {
            //Set DataAccess Values
            await DesktopClient.dataAccess.UpdatePiERP_OnDevice(CurrentPage, this.ERPProfile, WarehouseSetupFunctions.TranCode);

            //Post the data.
            await DesktopClient.PostAsync(warn);

            //Proceed to the next page.
            this.DBModel.ResetValues();
            // Same order as the parameterless overload; warn is only passed through to the client
            // post.
            await NextPageAsync();
        }

        public void UOMLookup()
        {
            UOMLookupAsync();
        }

        public virtual async Task UOMLookupAsync()
        {
            // flush inputs
            DesktopClient.FlushInput();

            // open lookup and request result
            var uom = await DesktopClient.ShowLookupAsync<UomRecord>("Unit of Measurement Lookup", null, DesktopClient.dataAccess.GetUnitOfMeasurements);

            // if we have a result
            if (uom != null)
            {
                DesktopClient.SetInputText(uom.UOM);
                //Press Proceed
                await UOMProceedAsync();
            }
        }

        public void UOMProceed()
        {
            UOMProceedAsync();
        }

        public virtual async Task UOMProceedAsync() { }

        public void QuantityProceed()
        {
            // post errors
            try
            {
                // Only exceptions thrown before QuantityProceedAsync first yields reach this
                // catch. Exceptions raised after an await stay inside the returned task, which is
                // not awaited here.
                QuantityProceedAsync();
            }
            catch (Exception ex)
            {
                DesktopClient.ShowMessageBoxAsync("Error", ex.Message, false, false, false);
            }
        }
        public virtual async Task QuantityProceedAsync() { }

        public virtual void OpenReview()
        {
            OpenReviewAsync();
        }

        /// <summary>
        /// This function opens the review popup page
        /// </summary>
        /// <returns></returns>
        public virtual async Task OpenReviewAsync()
        {
            // create a page and new dbmodel
            WizardPage targetPage = null;
            // Review pages get a new model. Only the pick ticket and sales order cases reuse the
            // current page's model.
            var model = new DBModel(true);
            string source = string.Empty;
            // The PO type text is looked up only when the current field is a PO field with a
            // value. Otherwise source stays empty.
            if (!string.IsNullOrEmpty(PiCurrentField?.Value) && (int?)CurrentPage?.PiCurrentField?.EvtetroFieldType == (int)FieldType.PO)
            {
                source = PoFunctions.GetPoTypeDesc(PiCurrentField.Value); // EXT or WEB
            }
            // create popup in review mode
            switch (WarehouseSetupFunctions.TranCode)
            {

                case (int)ExtensionMethod.TransactionCode.RcvRmaByPO:
                case (int)ExtensionMethod.TransactionCode.RcvPOByVendor:
                case (int)ExtensionMethod.TransactionCode.RcvPOByPONumber:
                    targetPage = new ReceivingPageReview(WarehouseSetupFunctions.TranCode, "POData", false, model, source).CurrentPage;
                    break;

                case (int)ExtensionMethod.TransactionCode.RcvASNReceipts://Receiving ASN
                    targetPage = new ReceivingASNPageBase(WarehouseSetupFunctions.TranCode, ApplicationState.ASN_DATA, false, model).CurrentPage;
                    break;

                case (int)ExtensionMethod.TransactionCode.RcvPalletReceipts:
                    targetPage = new ReceivingPalletReview(ApplicationState.PALLET_DATA, false, model).CurrentPage;
                    break;

                case (int)ExtensionMethod.TransactionCode.RcvInterWarehouseTransfer://Intr-Warehouse Transfer
                    targetPage = new STRReceiveReview(WarehouseSetupFunctions.TranCode, ApplicationState.STR_DATA, false, model).CurrentPage;
                    break;

                case (int)ExtensionMethod.TransactionCode.ShipByPickTicket:
                case (int)ExtensionMethod.TransactionCode.ShipBySalesOrder:
                    // This case passes CurrentPage.DBModel and LoadType, so the review shows the
                    // live pick data.
                    targetPage = new PickTicketReview(WarehouseSetupFunctions.TranCode, ApplicationState.PICK_TICKET_DATA, false, CurrentPage.DBModel, CurrentPage.LoadType).CurrentPage;
                    break;

                case (int)ExtensionMethod.TransactionCode.ShipSingleInvoice:
                case (int)ExtensionMethod.TransactionCode.RcvVoidShipment:
                case (int)ExtensionMethod.TransactionCode.PrintSingleInvoice:
                case (int)ExtensionMethod.TransactionCode.PrintReshipment:
                    targetPage = new ShipInvoice(WarehouseSetupFunctions.TranCode, ApplicationState.INVOICE_REVIEW, false, model).CurrentPage;
                    break;

                case (int)ExtensionMethod.TransactionCode.ShipBatchInvoice:
                case (int)ExtensionMethod.TransactionCode.PrintMultipleInvoice:
                    targetPage = new ShipBatchInvoice(WarehouseSetupFunctions.TranCode, ApplicationState.BATCH_INVOICE_REVIEW, false, model).CurrentPage;
                    break;

                case (int)ExtensionMethod.TransactionCode.ShipPackingSlip:
                case (int)ExtensionMethod.TransactionCode.ShipBillOfLading:
                    targetPage = new ShipPackingSlipOrBol(WarehouseSetupFunctions.TranCode, ApplicationState.PACK_SLIP_REVIEW, false, model).CurrentPage;
                    break;

                case (int)ExtensionMethod.TransactionCode.ShipByBatchPick:
                    targetPage = new BatchPick(WarehouseSetupFunctions.TranCode, ApplicationState.ITEM_PICK, false, model).CurrentPage;
                    break;

                case (int)ExtensionMethod.TransactionCode.TrfItem:
                    targetPage = new ItemTransferViewpublic(WarehouseSetupFunctions.TranCode, ApplicationState.ITEM_XFER, false, model).CurrentPage;
                    break;

                case (int)ExtensionMethod.TransactionCode.TrfLotByItem:
                    targetPage = new LotTransferPage(WarehouseSetupFunctions.TranCode, ApplicationState.LOT_XFER, false, model).CurrentPage;
                    break;

                case (int)ExtensionMethod.TransactionCode.TrfLotNumberByItem:
                    targetPage = new LotNumberTransferPage(WarehouseSetupFunctions.TranCode, ApplicationState.LOT_NUMBER_XFER, false, model).CurrentPage;
                    break;

                case (int)ExtensionMethod.TransactionCode.TrfPalletContents://Pallet Contents Transfer.
                    targetPage = new PalletContentsTransfer(ApplicationState.PALLET_XFER, false, model).CurrentPage;
                    break;

                case (int)ExtensionMethod.TransactionCode.TrfSerialQty://Serial Quantity Transfer.
                    targetPage = new ConfirmLocationFirstPage_v2(WarehouseSetupFunctions.TranCode, ApplicationState.SERIALTRF, false, model).CurrentPage;
                    break;

                case (int)ExtensionMethod.TransactionCode.ItemPick://Item Pick
                    targetPage = new ItemPickReview(ApplicationState.ITEM_PICK, false, model).CurrentPage;
                    break;

                case (int)ExtensionMethod.TransactionCode.ItemLabelPrinting://Item Label Printing
                    targetPage = new ItemLabelPage(false, model).CurrentPage;
                    break;

                case (int)ExtensionMethod.TransactionCode.RcvPutAwayVerification://Put Away Verification
                    targetPage = new ReceivingVerification(false, model).CurrentPage;
                    break;

                case (int)ExtensionMethod.TransactionCode.ChangeStandardCost:
                    targetPage = new ChangeStandardCost(WarehouseSetupFunctions.TranCode, ApplicationState.STANDARD_COST_CHANGE, false, model).CurrentPage;
                    break;

                case (int)ExtensionMethod.TransactionCode.ItemLookup:
                    targetPage = new ItemLookupReview(ApplicationState.ITEM_LOOK_UP, false, model).CurrentPage;
                    break;
                case (int)ExtensionMethod.TransactionCode.PickByWorkOrderClose:
                case (int)ExtensionMethod.TransactionCode.EmployeeTimeTracking:
                    targetPage = new EmployeeWorkCenterWorkOrderLaborProduction(WarehouseSetupFunctions.TranCode, ApplicationState.PICK_WO, false, model).CurrentPage;
                    break;
            }

            //Push the reivew page
            await ViewNavigation.Instance.PushPopupReview(targetPage);
        }

        /// <summary>
        /// These are empty hooks in the base, overridden by pages that use the matching field.
        /// </summary>
        public void BillLookup() { BillLookupAsync(); }
        public virtual async Task BillLookupAsync() { }

        public void BillProceed() { BillProceedAsync(); }
        public virtual async Task BillProceedAsync() { }

        public void CostMethodLookup() { CostMethodLookupAsync(); }
        public virtual async Task CostMethodLookupAsync() { }

        public void CostMethodProceed() { CostMethodProceedAsync(); }
        public virtual async Task CostMethodProceedAsync() { }

        public void WorkTicketLookup() { WorkTicketLookupAsync(); }
        public virtual async Task WorkTicketLookupAsync() { }

        public void WorkTicketProceed() { WorkTicketProceedAsync(); }
        public virtual async Task WorkTicketProceedAsync() { }

        public void EmployeeNoProceed() { EmployeeNoProceedAsync(); }
        public virtual async Task EmployeeNoProceedAsync() { }

        public void EmployeeNoLookup() { EmployeeNoLookupAsync(); }
        public virtual async Task EmployeeNoLookupAsync() { }

        public void StartDateProceed() { StartDateProceedAsync(); }
        public virtual async Task StartDateProceedAsync() { }

        public void StartTimeProceed() { StartTimeProceedAsync(); }
        public virtual async Task StartTimeProceedAsync() { }

        public void EndDateProceed() { EndDateProceedAsync(); }
        public virtual async Task EndDateProceedAsync() { }

        public void EndTimeProceed() { EndTimeProceedAsync(); }
        public virtual async Task EndTimeProceedAsync() { }

        public virtual void ActivityCodeProceed() { ActivityCodeProceedAsync(); }
        public virtual void ActivityCodeLookup() { ActivityCodeLookupAsync(); }

        /// <summary>
        /// Opens the activity code lookup.
        /// </summary>
        /// <returns></returns>
        public virtual async Task ActivityCodeLookupAsync() // Opens the ActivityCode lookup.
        {
            DesktopClient.FlushInput();



            SkipClosingPrompt = true;
            var answer = await DesktopClient.ShowLookupAsync<Activity>(((EvtetroFieldType)FieldType.ACTIVITYCODE).ToString(), null, GetSortedActivityCodeAsync);

            // A picked entry is written to the input and proceeds; cancelling returns focus to the
            // current field.
            if (answer != null)
            {
                string activityCode = answer.ActivityCode;
                DesktopClient.SetInputText(activityCode);
                await ActivityCodeProceedAsync();
            }
            else
            {
                DesktopClient.FocusCurrentField(this.FindCurrentField(), DesktopClient.activeTextBox, DesktopClient.batchContext);
                return;
            }
        }

        public virtual async Task ActivityCodeProceedAsync() { }

        public virtual void WorkCenterProceed() { WorkCenterProceedAsync(); }
        public virtual void WorkCenterLookup() { WorkCenterLookupAsync(); }

        /// <summary>
        /// This function occurs when the user clicks on the lookup of the WorkCenter for the Employee Time Tracking Module.
        /// We first flush the input.
        /// The next step is to delcare a local variable, answer, to receive a result from the ShowLookupAsync of the WorkCenter enum types.
        /// We then convert the result to string and set the text. We call WorkCenterProceedAsync() to perform any operations.
        /// </summary>
        /// <returns></returns>
        public virtual async Task WorkCenterLookupAsync() // Opens the Default Lists.
        {
            DesktopClient.FlushInput();



            SkipClosingPrompt = true;
            var answer = await DesktopClient.ShowLookupAsync<Work_center>(((EvtetroFieldType)FieldType.WORKCENTER).ToString(), null, GetSortedWorkCenterAsync);

            // The uppercase conversion happens in WorkCenterProceedAsync, not here.
            if (answer != null)
            {
                string workCenter = answer.WorkCenter;
                DesktopClient.SetInputText(workCenter);
                await WorkCenterProceedAsync();
            }
            else
            {
                DesktopClient.FocusCurrentField(this.FindCurrentField(), DesktopClient.activeTextBox, DesktopClient.batchContext);
                return;
            }
        }

        public virtual async Task WorkCenterProceedAsync() // Receives the selected WorkCenter value from the lookup and pushes it into the Input Text.
        {
            // Acts only on the work center field. The value is uppercased, marked validated, and
            // the field's ClickEnter completion is fired.
            if (CurrentPage.PiCurrentField.FieldID == ApplicationState.WORKCENTER) //Work Center
            {
                if (!string.IsNullOrEmpty(PiCurrentField.Value))
                    PiCurrentField.Value = PiCurrentField.Value.ToUpper();

                PiCurrentField.FieldValidated = true;

                var click = PiCurrentField.Completions.FirstOrDefault(d => d.Value == CMDString.ClickEnter);
                await CurrentPage.Command_Completing(null, new CollectingEventArgs()
                {
                    Command = click,
                    HandlingPage = CurrentPage,
                });
            }
        }

        public virtual void EmployeeDeptProceed() { EmployeeDeptProceedAsync(); }
        public virtual async Task EmployeeDeptProceedAsync() // Receives the selected EmployeeDepartment value from the lookup and pushes it into the Input Text.
        {
            // Same sequence as the work center step, applied to the employee department field.
            if (CurrentPage.PiCurrentField.FieldID == ApplicationState.EMP_DEPT) //Employee Department
            {
                if (!string.IsNullOrEmpty(PiCurrentField.Value))
                    PiCurrentField.Value = PiCurrentField.Value.ToUpper();

                PiCurrentField.FieldValidated = true;

                var click = PiCurrentField.Completions.FirstOrDefault(d => d.Value == CMDString.ClickEnter);
                await CurrentPage.Command_Completing(null, new CollectingEventArgs()
                {
                    Command = click,
                    HandlingPage = CurrentPage,
                });
            }
        }

        /// <summary>
        /// If the user inputs 'QC' for the department field, redirect the user to the QCPage
        /// </summary>
        /// <returns></returns>
        public virtual void DepartmentProceed() { DepartmentProceedAsync(); }
        public virtual async Task DepartmentProceedAsync()
        {
            DBModel dBModel = new DBModel();
            // The time card is looked up with the raw value, before the uppercase conversion
            // below. The warehouse comes from a new DBModel, not from this page's model.
            var datasetEmployee = DesktopClient.dataAccess.GetEmployeeTimeCard(dBModel.WarehouseCode, PiCurrentField.Value);

            // Routing happens only on the department field. QC_CHECK and RECEIVING each open their
            // own page, and any other value just marks the field validated.
            if (CurrentPage.PiCurrentField.FieldID == ApplicationState.DEPARTMENT) //Employee Department
            {
                if (!string.IsNullOrEmpty(PiCurrentField.Value))
                    PiCurrentField.Value = PiCurrentField.Value.ToUpper();

                PiCurrentField.FieldValidated = true;

                if (PiCurrentField.Value == ApplicationState.QC_CHECK) //Quality Control
                {
                    // The QC path stamps ZFild20 on the fetched time card with the current local
                    // time.
                    datasetEmployee.ZFild20 = System.DateTime.Now;

                    // open qc screen
                    ViewNavigation.Instance.PageDictionary = new System.Collections.Generic.Dictionary<string, ContentPage>()
                            {
                                { ApplicationState.Wiz_QUALITY_CHECKLIST, ViewNavigation.Instance.CurrentPage }
                            };

                    var pagesInfo = new List<PageInfo>()
                        {
                            new PageInfo()
                            {
                                PageType = typeof(QCPage),
                                ProgramCode = WarehouseSetupFunctions.TranCode,
                                LoadType = (int)EvtetroFieldType.QCCODE,
                                DBModel = CurrentPage.DBModel,
                                ErpProfile = null,
                            }
                        };

                    // indicate that we are proceding to the first screen

                    // if we have pages
                    if (pagesInfo.Count > 0)
                    {
                        try
                        {
                            // create popup in review mode
                            Page popup = null;

                            PageInfo page = pagesInfo[0] ;

                            // Activator.CreateInstance needs PageType to have a public constructor
                            // taking a single PageInfo. Otherwise it throws, and the empty catch
                            // below swallows the error.
                            popup = (Page)Activator.CreateInstance(page.PageType, page);

                            // Drops any tracked view of the same page type so only the new
                            // instance remains. If none exists, FirstOrDefault yields null and
                            // Remove does nothing.
                            ViewNavigation.Instance.ListOfViews.Remove(ViewNavigation.Instance.ListOfViews.FirstOrDefault(d => d.Page.GetType() == popup.GetType()));

                            // Parent must point at the current page before navigating, because the
                            // navigation changes CurrentPage.
                            ViewNavigation.Instance.Parent = ViewNavigation.Instance.CurrentPage;
                            SkipClosingPrompt = true;

                            await DesktopClient.mAppContainer.NavigateToAsync(popup);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                else if (PiCurrentField.Value == ApplicationState.RECEIVING) //Receiving
                {
                    // open receiving screen
                    ViewNavigation.Instance.PageDictionary = new System.Collections.Generic.Dictionary<string, ContentPage>()
                            {
                                { ApplicationState.Wiz_RECEIVING, ViewNavigation.Instance.CurrentPage }
                            };

                    // A second entry is added to the fresh dictionary. This fails with
                    // ArgumentException if LblEmployeeProduction equals Wiz_RECEIVING.
                    ViewNavigation.Instance.PageDictionary.Add(StringResources.LblEmployeeProduction, LocalDbService.Instance.GetPopupPageInfo(WarehouseSetupFunctions.TranCode).Page);

                    var pagesInfo = new List<PageInfo>()
                        {
                            new PageInfo()
                            {
                                PageType = typeof(ReceivingPage),
                                ProgramCode = WarehouseSetupFunctions.TranCode,
                                LoadType = (int)EvtetroFieldType.RECEIVINGCODE,
                                DBModel = CurrentPage.DBModel,
                                ErpProfile = null,
                            }
                        };

                    // indicate that we are proceding to the first screen


                    // if we have pages
                    if (pagesInfo.Count > 0)
                    {
                        try
                        {
                            // create popup in review mode
                            Page popup = null;
                            PageInfo page = pagesInfo[0];
                            // Same rule as above: ReceivingPage needs a constructor taking one
                            // PageInfo.
                            popup = (Page)Activator.CreateInstance(page.PageType, page);
                            // Removes an older ReceivingPage view before the new one is pushed.
                            ViewNavigation.Instance.ListOfViews.Remove(ViewNavigation.Instance.ListOfViews.FirstOrDefault(d => d.Page.GetType() == popup.GetType()));
                            ViewNavigation.Instance.Parent = ViewNavigation.Instance.CurrentPage;
                            SkipClosingPrompt = true;
                            await DesktopClient.mAppContainer.NavigateToAsync(popup);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This function opens the EmployeeDepartment for the RCVand QC department pages.
        /// </summary>
        /// <returns></returns>
        public virtual void EmployeeDeptLookup() { DepartmentLookupAsync(); } // Sets this lookup's results to the Department Lookup.

        /// <summary>
        /// This function opens a lookup for the department enum
        /// </summary>
        /// <returns></returns>
        public virtual void DepartmentLookup() { DepartmentLookupAsync(); } // Opens the Default Lists.
        public virtual async Task DepartmentLookupAsync()
        {
            DesktopClient.FlushInput();



            SkipClosingPrompt = true;
            var answer = await DesktopClient.ShowLookupAsync<Employee_Department>(((EvtetroFieldType)FieldType.DEPARTMENT).ToString(), null, GetSortedDepartmentAsync);

            // A picked department goes through DepartmentProceedAsync, which may open the QC or
            // receiving page.
            if (answer != null)
            {
                // The enum value is a character code, so casting to char gives a one-character
                // text. A value of 82 becomes "R".
                string department = ((char)answer.Employee_department).ToString();
                DesktopClient.SetInputText(department);
                await DepartmentProceedAsync();
            }
            else
            {
                DesktopClient.FocusCurrentField(this.FindCurrentField(), DesktopClient.activeTextBox, DesktopClient.batchContext);
                return;
            }
        }

        public virtual void StatusProceed() { StatusProceedAsync(); }
    }
}
