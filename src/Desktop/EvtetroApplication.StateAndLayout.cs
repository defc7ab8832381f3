/*
 * Holds the per-screen scan state of a warehouse page (bin, lot, serial, unit of measure, order
 * and shipment numbers) and builds its layout: a header, a top strip coloured by connection state,
 * a scrolling list of input panels, an info bar, an optional toolbar and a busy indicator, with a
 * hidden overflow menu laid over the whole page. The ordered Fields list defines the form.
 * GetField binds a Field to its on-screen panel, CurrentField moves input focus through
 * DesktopClient.activeTextBox, and AdjustVisibleFields hides and clears every field after the one
 * being edited. SetCurrentItem resets lot, serial and scan-each counting when a new item arrives.
 * GetUpdatedMultiBinStatusAsync refreshes the multi-bin flags of the profile's warehouses from the
 * server.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using Evtetro.WMS.Desktop;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Services;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using XLabs.Enums;
using ImageButton = XLabs.Forms.Controls.ImageButton;

namespace Evtetro.WMS.Desktop {
    public partial class EvtetroApplication : MyContentPage {
        #region "Properties"

        public List<string> CostMethods = new List<string> { "ACTUAL", "BUDGET", "STANDARD" };

        #endregion

        #region "Private/Protected Properties"

        /// <summary>
        /// Default lengths for the lot and serial inputs, 15 characters each until changed.
        /// </summary>
        private int _lotFieldLength = 15;
        private int _serialFieldLength = 15;
        protected string CurrentAliasCode = "";
        protected string CurrentBinCode = "";
        protected string CurrentLotCode = "";
        protected string CurrentSerial = "";
        protected string CurrentUOM = "EACH";
        protected string StandardUOM = "EACH";
        public string CurrentCountCard = "";
        /// <summary>
        /// Starts as a standard EACH unit with every conversion value at 1, so quantities convert
        /// unchanged until another unit is chosen; it matches the CurrentUOM and StandardUOM
        /// strings above.
        /// </summary>
        protected UnitOfMeasure _CurrentUOM = new UnitOfMeasure() { UOM = "EACH", UOMType = UnitOfMeasure.Type.Standard, ConversionFactor = 1, DisplayConversion = 1, PopulateConversion = 1 };
        protected string CurrentQuantity = "";
        protected string ShipperId = "";
        protected string BatchNo = "";
        protected string SONumber = "";
        protected string TrxOrderNumber = "";
        protected string RMANumber = "";
        protected string LineKey = "";
        protected string PackageNo = "";
        /// <summary>
        /// SetCurrentItem compares incoming item codes against this value, not against the public
        /// PreviousItemCode, to decide whether the scan-each counter restarts.
        /// </summary>
        protected string _previousItemCode = string.Empty;
        private List<string> _ignoreList = new List<string>();

        #endregion

        #region Public Properties

        public string LandedCostNo = string.Empty;
        public string PutAwayListNo = string.Empty;
        public string PreviousItemCode = string.Empty;
        public DelItemLookupFull CurrentDeleteItem { get; set; }
        public Employee CurrentEmployee { get; set; }
        public DelEmployeeLookup CurrentDeleteEmployee { get; set; }
        public bool HidesBackButton { get; set; }
        public bool HidesCancelButton { get; set; }
        public bool NextBoxEnabled { get; set; }
        public bool ScanEach { get; set; }
        public bool ScanEachItem { get; set; }
        public bool ShowsScanEach { get; set; }
        public int ShowsScanEachOption { get; set; }
        public bool UseMultiBin { get; set; }
        public bool ExceedQOH { get; set; }
        public bool MinusQty { get; set; }
        public bool UsePallet { get; set; }
        public bool UseStdUOM { get; set; }
        public bool UseASNInput { get; set; }
        public string TrackingNo { get; set; }
        protected bool UseAliasConversionQty { get; set; }
        protected decimal QtyAvailable { get; set; }

        public List<Field> Fields = new List<Field>();
        public List<FieldAction> Actions = new List<FieldAction>();
        public string PostUrl = string.Empty;
        public Evtetro.WMS.Desktop.Classes.RangeOfSerialNumbers SerialRange = new Classes.RangeOfSerialNumbers();
        public PrintFactory PrintFactory {
            get {
                // Created on first read and then reused; assigning null makes the next read create
                // a fresh PrintFactory.
                this._printFactory = this._printFactory ?? new PrintFactory();
                return this._printFactory;
            }
            set {
                this._printFactory = value;
            }
        }
        public GS1Barcode GS1Barcode { get; set; }
        public ScrollView ScrollView {
            get {
                return _scrollview;
            }
        }
        public Field CurrentField {
            get {
                return _CurrentField;
            }
            set {
                // Runs only when the field really changes, so setting the same field again keeps
                // its colours and the active text box as they are.
                if (this._CurrentField != value) {
                    if (this._CurrentField != null && this._CurrentField.TextBox != null) {
                        // The field being left gets its colours reset to default before focus
                        // moves on.
                        this._CurrentField.TextBox.BackgroundColor = Color.Default;
                        this._CurrentField.TextBox.TextColor = Color.Default;
                    }
                    this._CurrentField = value;
                    if (value != null) {
                        if (this._CurrentField.TextBox != null) {
                            DesktopClient.activeTextBox = this._CurrentField.TextBox;
                        } else {
                            // A field without its own TextBox is matched to the panel whose
                            // StyleId is "panel" plus the field name, searched in the current
                            // application's list rather than this page's.
                            var top = (InputPanel)DesktopClient.CurrentApplication.TableListView.Children.FirstOrDefault((p) => ((InputPanel)p).StyleId == "panel" + this._CurrentField.Name);
                            if (top == null) {
                                // When no panel matches, a detached InputPanel is built from the
                                // field's text and label; it is not added to any list, but its
                                // TextField still becomes the active text box.
                                top = new InputPanel(this._CurrentField.HasSwitch);
                                top.Text = this._CurrentField.Text;
                                top.Label = this._CurrentField.LabelValue;
                            }
                            DesktopClient.activeTextBox = top.TextField;
                        }
                    } else {
                        DesktopClient.activeTextBox = null;
                        Console.WriteLine("set current field to null");
                    }
                }
            }
        }
        public void ScrollToTop() {
            Device.BeginInvokeOnMainThread(async () => {
                // Scrolls to vertical offset 10 without animation, dispatched to the UI thread so
                // it can be called from background work.
                await this._scrollview.ScrollToAsync(0, 10, false);
            });
        }
        public Grid MainGrid {
            get {
                return this._mainGrid;
            }
            private set {
                this._mainGrid = value;
            }
        }
        public StackLayout ToolBar {
            get {
                return this._toolBar;
            }
            set {
                this._toolBar = value;
            }
        }
        public Grid HeaderGrid {
            get {
                return this._headerGrid;
            }
            set {
                this._headerGrid = value;
            }
        }
        public Grid ToolbarGrid {
            get {
                return this._toolGrid;
            }
            set {
                this._toolGrid = value;
            }
        }
        public Label InfoBar { get; set; }
        public ActivityIndicator Indicator { get; set; }
        public ImageButton AbcButton {
            get {
                return this._abc;
            }
            set {
                this._abc = value;
            }
        }
        #endregion

        #region Constructors and Methods

        public EvtetroApplication() : this(string.Empty, string.Empty, ApplicationMode.OneByOne) { }

        public EvtetroApplication(string title, string key, ApplicationMode mode) {
            this._headerGrid = this.CreateHeaderGrid();
            // The launcher screen gets its own variant of the content grid.
            this._mainGrid = this.CreateContentGrid(key == "Launcher");
            this._toolBar = this.CreateToolBar();
            this._toolGrid = this.CreateToolGrid();
            this.InfoBar = this.CreateInfoBar();

            var topLine = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, HeightRequest = 5 };
            topLine.SetBinding(BackgroundColorProperty, "ConnectionBackColor");
            // Must run before the grid rows are filled, because it creates the _scrollview added
            // to the body row below.
            this.CreateListView();
            this._mainGrid.Children.Add(this._headerGrid, 0, RowIndexHeader);
            this._mainGrid.Children.Add(topLine, 0, RowIndexIndicator);
            this._mainGrid.Children.Add(this._scrollview, 0, RowIndexBody);
            // The info bar spans columns 0 to 1 and rows RowIndexInfoBar up to RowIndexToolbar.
            this._mainGrid.Children.Add(this.InfoBar, 0, 1, RowIndexInfoBar, RowIndexToolbar);

            // The launcher gets the full toolbar; other screens get the tool grid only when a
            // scanner is attached or the screen is the login, and otherwise the toolbar row stays
            // empty.
            if (key == "Launcher") {
                this._mainGrid.Children.Add(this._toolBar, 0, RowIndexToolbar);
            } else if (DesktopClient.ScannerAttached | key == "Login") {
                this._mainGrid.Children.Add(this._toolGrid, 0, RowIndexToolbar);
            }
            this.Indicator = new ActivityIndicator() { IsVisible = false, IsRunning = false, Color = Color.Accent, BackgroundColor = Color.Transparent, Scale = 1 };
            // Shares the body cell with the scroll view and is added after it, so it draws on top
            // of the inputs when shown.
            this._mainGrid.Children.Add(this.Indicator, 0, RowIndexBody);

            // The header model is shared through DesktopClient, so this title replaces any earlier
            // one; it is also the binding context that resolves the top strip's
            // ConnectionBackColor binding.
            DesktopClient.AppHeaderModel.Title = title;
            this.BindingContext = DesktopClient.AppHeaderModel;
            this.Title = title;
            this.Key = key;
            this.Mode = mode;

            var absoluteLayout = new AbsoluteLayout() { Padding = 0 };

            this._menuStack = new StackLayout() { Orientation = StackOrientation.Vertical, BackgroundColor = Color.Transparent, Spacing = 0 };
            // Shadowed frame that hosts the overflow buttons, rounded only on iOS.
            this._shadow = new Frame {
                HasShadow = true,
                CornerRadius = Device.RuntimePlatform == Device.iOS ? 10 : 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = this._menuStack,
                OutlineColor = Color.Gray,
                BackgroundColor = Color.FromRgb(248, 248, 248),
                Padding = 5
            };
            var mRight = 1d;
            if (Device.RuntimePlatform == Device.Android) {
                mRight = 2;
            }
            // Layout of the overflow overlay: the menu sits in the auto-sized right column of row
            // 0, while the transparent grids fill the space left of and below it so taps there
            // land on this grid's close gesture.
            Grid grdActLn = new Grid {
                BackgroundColor = Color.Transparent,
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions = new ColumnDefinitionCollection {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },    //Everything in this colum just recieves Fill
                    new ColumnDefinition { Width = new GridLength(mRight, GridUnitType.Auto) }    //Everything in this colum takes its minimum width
                },
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                }
            };
            //Grid that sits on top and transparent to allow shadow
            grdActLn.Children.Add(new Grid {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            }, 0, 0);
            grdActLn.Children.Add(this._shadow, 1, 0);
            grdActLn.Children.Add(new Grid {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.FillAndExpand
            }, 0, 1, 1, 2);

            // Starts hidden; OverflowIsVisible shows and hides it.
            this._overflowMenu = new StackLayout { Spacing = 0, Orientation = StackOrientation.Vertical, IsVisible = false,
                Children = {
                    grdActLn,
                }
            };
            var closeTap = new TapGestureRecognizer();
            // Tapping outside the menu closes it and gives input back to the current application's
            // current field, if there is one.
            closeTap.Tapped += (s, e) => {
                this._overflowMenu.IsVisible = false;
                if (DesktopClient.CurrentApplication.CurrentField != null) {
                    DesktopClient.ActivateInputFor(DesktopClient.CurrentApplication.CurrentField);
                }
            };
            grdActLn.GestureRecognizers.Add(closeTap);

            // Both layers fill the whole page through proportional bounds; the overflow menu is
            // added second, so it covers the main grid when visible.
            absoluteLayout.Children.Add(this._mainGrid, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            absoluteLayout.Children.Add(this._overflowMenu, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            this.Content = absoluteLayout;
            this.Padding = DesktopClient.ScreenPadding;
            NavigationPage.SetBackButtonTitle(this, "Cancel");
        }
        public StackLayout MenuStack {
            get {
                return this._menuStack;
            }
        }
        public bool OverflowIsVisible {
            get {
                return this._overflowMenu.IsVisible;
            }
            set {
                this._overflowMenu.IsVisible = value;
            }
        }
        /// <summary>
        /// Only removes the buttons and separators; the menu's visibility is left as it is.
        /// </summary>
        public void ResetOverflowMenu() {
            this._menuStack.Children.Clear();
        }
        public void AddOverflowButton(string caption, FileImageSource image, System.Windows.Input.ICommand doAction) {
            // A 1-unit grey separator goes in only when buttons already exist, so three calls give
            // button, line, button, line, button.
            if (this._menuStack.Children.Any()) {
                this._menuStack.Children.Add(new BoxView {
                    BackgroundColor = Color.FromRgb(220, 220, 220),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 1,
                    Margin = 0
                });
            }
            var img = string.Empty;
            if (image != null) {
                img = image.File;
                // On Android the dark icon variant is used: "scan.png" becomes "scan_black.png",
                // while a name that already ends in "_black.png" is kept. Replace changes every
                // ".png" in the name, not only the last.
                if (Device.RuntimePlatform == "Android" && !image.File.EndsWith("_black.png"))
                    img = img.Replace(".png", "_black.png");
            }

            ImageButton lblDraftLabel = new ImageButton {
                MinimumWidthRequest = 400,
                Image = img,
                ImageTintColor = Device.RuntimePlatform == "iOS" ? Color.DodgerBlue : Color.Black,
                Orientation = ImageOrientation.ImageToLeft,
                Text = caption,
                HorizontalOptions = LayoutOptions.Start,
                BorderWidth = 1,
                BorderRadius = 0,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                Margin = 0
            };

            lblDraftLabel.Command = new Command(() => {
                // Taps are ignored while the current application is busy; otherwise the menu
                // closes before the command runs with a null parameter.
                if (DesktopClient.CurrentApplication != null && !DesktopClient.CurrentApplication.IsBusy) {
                    this.OverflowIsVisible = false;
                    doAction.Execute(null);
                }
            });

            this._menuStack.Children.Add(lblDraftLabel);
        }
        public void AddOverflowToggleButton(string caption, FileImageSource image, FieldAction fa, System.Windows.Input.ICommand doAction) {
            if (this._menuStack.Children.Any()) {
                this._menuStack.Children.Add(new BoxView {
                    BackgroundColor = Color.FromRgb(220, 220, 220),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 1,
                    Margin = 0
                });
            }
            var img = string.Empty;
            if (image != null) {
                img = image.File;
                if (Device.RuntimePlatform == "Android" && !image.File.EndsWith("_black.png"))
                    img = img.Replace(".png", "_black.png");
            }

            ImageButton lblDraftLabel = new ImageButton {
                MinimumWidthRequest = 400,
                Image = img,
                ImageTintColor = Device.RuntimePlatform == "iOS" ? Color.DodgerBlue : Color.Black,
                Orientation = ImageOrientation.ImageToLeft,
                Text = caption,
                HorizontalOptions = LayoutOptions.Start,
                BorderWidth = 1,
                BorderRadius = 0,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                Margin = 0
            };

            lblDraftLabel.Command = new Command(() => {
                // Unlike AddOverflowButton, this does not check IsBusy. IsSelected is flipped
                // before fa.doAction runs, so the action sees the new toggle state.
                this.OverflowIsVisible = false;
                fa.IsSelected = !fa.IsSelected;
                fa.doAction();
            });

            this._menuStack.Children.Add(lblDraftLabel);
        }
        public List<Field> VisibleFields() {
            List<Field> ret = new List<Field>();
            // Returns a new list, so adding or removing entries does not change Fields, though the
            // Field objects are shared.
            ret = (from f in this.Fields where f.Visible == true select f).ToList<Field>();
            return ret;
        }
        Grid _toolGrid = new Grid();
        public InputPanelListView TableListView = new InputPanelListView();
        private void CreateListView() {
            // Replaces the TableListView created by the field initializer and wraps the new one in
            // the vertical scroll view.
            this.TableListView = new InputPanelListView();
            this._scrollview = new ScrollView() { Orientation = ScrollOrientation.Vertical, Content = this.TableListView };
        }
        public ObservableCollection<InputPanel> TableSectionList = new ObservableCollection<InputPanel>();
        public void SetCurrentItem(CurrentItemModel model) {
            try {
                if (model != null && model.ItemCode != null)
                    DesktopClient.PlaySuccess();
                this.CurrentItem = model;
                this.CurrentLotCode = string.Empty;
                this.CurrentSerial = string.Empty;
                // GetField never returns null, so when no QtyScanned field exists the changes
                // below go to a detached placeholder.
                Field field = this.GetField("QtyScanned");
                if (field != null) {
                    // Item codes are compared after null-to-empty conversion and ignoring case:
                    // "abc" followed by "ABC" is not a new item, and a null current item never
                    // counts as new.
                    bool isNewItem = this.CurrentItem != null && !ExtensionMethod.NullToEmptyString(this._previousItemCode).Equals(ExtensionMethod.NullToEmptyString(this.CurrentItem.ItemCode), StringComparison.OrdinalIgnoreCase);
                    if (isNewItem && this.ScanEachItem) {
                        // For per-item scanning, the scanned count restarts at 0 and the new code
                        // is remembered, so further scans of the same item keep adding to the
                        // count.
                        this.QtyScanned = 0;
                        field.ValueAsInt = this.QtyScanned;
                        this._previousItemCode = ExtensionMethod.NullToEmptyString(this.CurrentItem.ItemCode);
                    }

                    // The counter shows while either scan-each mode is on.
                    field.Visible = this.ScanEach || this.ScanEachItem;
                }
            } catch (Exception) {
            }
        }

        public Field GetField(string name) {
            // Placeholder returned when no field has the name, with empty action lists, so callers
            // can read and set it without null checks.
            Field temp = new Field() { Actions = new List<FieldAction>(), ContextActions = new List<FieldAction>() };
            var panel = this.TableListView.Children.FirstOrDefault(p => ((InputPanel)p).StyleId == "panel" + name) as InputPanel;
            Field ret = this.Fields.FirstOrDefault(f => f.Name == name);
            if (ret != null) {
                if (panel != null) {
                    // Rebinds the stored field to the TextField of its panel each time it is
                    // looked up, when that panel exists in the list.
                    ret.TextBox = panel.TextField;
                }
                // Null entries are removed from the stored field's own action list, not from a
                // copy.
                ret.Actions.RemoveAll(a => a == null);
            }
            return ret ?? temp;
        }

        public void AdjustVisibleFields(Field field) {
            this.AdjustVisibleFields(field.Name, true, this._ignoreList);
        }

        public void AdjustVisibleFields(string currentFieldName) {
            this.AdjustVisibleFields(currentFieldName, true, this._ignoreList);
        }

        public void AdjustVisibleFields(string currentFieldName, bool clearFields, IEnumerable<string> ignoreFields) {
            // Nothing to adjust on an empty form, and ShowValues screens keep every field as it
            // is.
            if (this.Fields == null || this.Fields.Count == 0)
                return;
            if ((int)this.Mode == (int)ApplicationMode.ShowValues)
                return;
            // Moving to any field other than quantity (in any case) ends plain scan-each mode: the
            // counter is hidden and emptied and the Quantity label goes back to "Quantity".
            // Per-item scanning stays on.
            if (this.ScanEach && !this.ScanEachItem && !string.Equals(currentFieldName, "quantity", StringComparison.OrdinalIgnoreCase)) {
                this.ScanEach = false;
                if (GetField("QtyScanned") != null) {
                    GetField("QtyScanned").Visible = false;
                    GetField("QtyScanned").Value = string.Empty;
                }
                GetField("Quantity").LabelValue = "Quantity";
            }
            // The ignore set is chosen here from the scan-each flags: QtyScanned escapes clearing
            // only while both modes are on.
            if (this.ScanEach && this.ScanEachItem) {
                ignoreFields = new List<string> { "QtyScanned" };
            } else {
                ignoreFields = new List<string>();
            }
            Field current = this.Fields.FirstOrDefault((x) => x.Name == currentFieldName);
            int showintUntil = 0;
            // With fields [Item, Bin, Lot, Qty] and current "Bin" at index 1, Lot and Qty are
            // hidden and emptied while Item and Bin are untouched. An unknown name leaves the
            // limit at 0, so every field after the first is cleared.
            if (current != null) {
                showintUntil = Fields.IndexOf(current);
            } else {
                current = Fields[0];
            }

            // Fields at or before the current one are never made visible here; only later ones are
            // hidden.
            foreach (Field fld in this.Fields)
                if (this.Fields.IndexOf(fld) > showintUntil) {
                    if (ignoreFields == null || !ignoreFields.Contains(fld.Name)) {
                        fld.Visible = false;
                        fld.Value = "";
                    }
                }
        }

        public virtual async Task<Lookup<Warehouse>> GetUpdatedMultiBinStatusAsync() {
            var oUpdatedWhseMBList = new Lookup<Warehouse>();
            try {

                // The profile's warehouse ERP codes go into one query value, and the company ERP
                // code is sent as empty text when it is null.
                var whseList = ConvertArrayToString(DeviceSettings.CurrentProfile.Warehouses.Select(w => w.ERPCode).ToArray());
                oUpdatedWhseMBList = await DesktopClient.GetJsonAsync<Lookup<Warehouse>>($"WMSLogin/GetUpdatedMultiBinStatus4Warehouse?companyCode={DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString()}&warehouseList={whseList}", "", true, 50 , CompressionRequestMode.Batch);
                // Matches on both warehouse and company ERP codes and copies only IsMultiBin onto
                // the profile warehouse, leaving its other settings unchanged.
                oUpdatedWhseMBList.RecordList.ForEach(uw => {
                    // A warehouse returned by the server but absent from the profile is skipped.
                    var wh = DeviceSettings.CurrentProfile.Warehouses.FirstOrDefault(w => w.ERPCode == uw.ERPCode && w.CompanyERPCode == uw.CompanyERPCode);
                    if (wh != null) {
                        wh.IsMultiBin = uw.IsMultiBin;
                    }
                });
                // The screen is unlocked on both success and failure; on failure the result is the
                // empty Lookup created at the start, and the profile keeps its earlier flags.
                DesktopClient.UnlockScreen();
            } catch (Exception) {
                DesktopClient.UnlockScreen();
            }

            return oUpdatedWhseMBList;
        }
        #endregion

        #region "Events"

        /// <summary>
        /// Uses CancelEventHandler, so a subscriber can set Cancel on the event arguments to ask
        /// that closing stop.
        /// </summary>
        public event CancelEventHandler OnEvtetroApplicationClosing;
        public event EventHandler<FieldChangedEventArgs> OnInputFieldChanged;
        #endregion
    }
}
