/*
 * Drives a screen that splits a sales order's packing allocations into numbered packages, numbered
 * as four-digit strings such as 0001. The master state is the packingAllocations list, and
 * PackLines is rebuilt from it whenever PackageNo changes. The rebuilt grid shows the current
 * package's rows plus placeholder rows for quantity still unpacked elsewhere. Scans arrive as
 * PackingLine messages named "PackingLineUpdated"; each one updates the allocations, is posted to
 * the server and refreshes the Next/Done button state. Back and Next step the package number or,
 * at either end, raise CancelRequested or PostRequested for the hosting page to act on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Xamarin.Forms;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Services;

namespace Evtetro.WMS.Desktop.PageModel
{
    public class PackingGridViewModel : INotifyPropertyChanged
    {
        #region Fields

        private INavigation navigation;
        private bool nextButtonEnabled;
        private bool backButtonEnabled = true;
        private string backButtonText = "Cancel";
        private string nextButtonText = "Next";
        private PackingLine selectedPackLine;
        private ObservableCollection<PackingLine> lines = new ObservableCollection<PackingLine>();
        private bool isRefreshing;
        /// <summary>
        /// Set once a scan has been recorded; while true, leaving through Cancel first asks for
        /// confirmation in CheckForExit.
        /// </summary>
        private bool isDirty = false;
        /// <summary>
        /// Replaced in the constructor before any rows are built, so this initial value is never
        /// shown.
        /// </summary>
        private string packageNo = "00001";
        private string salesOrderNo = "";
        /// <summary>
        /// Holds each allocation's scanned quantity and package assignment, and is the state the
        /// grid is built from; each displayed row is paired with its allocation by Id.
        /// </summary>
        private List<PackingAllocation> packingAllocations = new List<PackingAllocation>();
        private Color nextButtonBackcolor = Color.Green;
        /// <summary>
        /// Read by CmdShowComment, which lists only entries with a non-empty ItemCodeDesc.
        /// </summary>
        public List<SOItemLines> Comments = new List<SOItemLines>();
        #endregion Fields

        #region Constructors

        public PackingGridViewModel(INavigation navigation, List<PackingAllocation> lines)
        {
            this.navigation = navigation;
            packingAllocations = lines;

            // Commands and the message subscription are set up before PackageNo is assigned,
            // because the PackageNo setter immediately rebuilds the rows and updates button state.
            InitSetup();

            if (packingAllocations.Any())
            {
                // Opens at the highest package number already used. String Max orders correctly
                // because numbers are zero-padded to four digits: with 0002, 0001 and an
                // unassigned allocation the screen opens on 0002. If none is assigned, the empty
                // result falls back to 0001.
                this.PackageNo = packingAllocations.Max(p => p.PackageNo.NullToEmptyString()).EmptyStringToNull() ?? "0001";
            }
            else
            {
                this.PackageNo = "0001";
            }

            // Sets the Next/Done text and enabled state for the chosen package; the rebuild
            // started by the setter does this again once its rows arrive.
            CheckForBoxNext();
        }

        #endregion Constructors

        #region Properties

        public string ShipperId { get; set; }
        public string BatchNo { get; set; }
        public string CurrentBatchComment { get; set; }
        public Color NextButtonBackcolor { get { return nextButtonBackcolor; } set { nextButtonBackcolor = value; OnPropertyChanged("NextButtonBackcolor"); } }
        public string SalesOrderNo { get { return salesOrderNo; } set { salesOrderNo = value; OnPropertyChanged("SalesOrderNo"); } }
        public PackingLine SelectedPackLine
        {
            get { return selectedPackLine; }
            set { selectedPackLine = value; OnPropertyChanged("SelectedPackLine"); }
        }

        public ObservableCollection<PackingLine> PackLines
        {
            get { return lines; }
            // ShowItemImages is raised with each new collection so image bindings re-read the
            // device setting for the new rows.
            set { OnPropertyChanged("ShowItemImages"); lines = value; OnPropertyChanged("PackLines"); }
        }

        public string PackageNo
        {
            get { return packageNo; }
            set
            {
                packageNo = value;
                // The field is assigned first so SetLines rebuilds rows for the new number.
                // SetLines is async void, so the PackageNo and Title notifications can fire before
                // the new rows arrive.
                SetLines();

                OnPropertyChanged("PackageNo");
                OnPropertyChanged("Title");
            }
        }

        public string Title
        {
            get { return string.Format("Packing {0}", PackageNo); }
        }

        public bool BackButtonEnabled
        {
            get { return backButtonEnabled; }
            set { backButtonEnabled = value; OnPropertyChanged("BackButtonEnabled"); }
        }

        public bool NextButtonEnabled
        {
            get { return nextButtonEnabled; }
            set
            {
                nextButtonEnabled = value;
                OnPropertyChanged("NextButtonEnabled");
                // Keeps the button colour in step with its state: green when enabled, light grey
                // when not.
                NextButtonBackcolor = NextButtonEnabled ? Color.Green : Color.LightGray;
            }
        }

        public string BackButtonText
        {
            get { return backButtonText; }
            set { backButtonText = value; OnPropertyChanged("BackButtonText"); }
        }

        public string NextButtonText
        {
            get { return nextButtonText; }
            set { nextButtonText = value; OnPropertyChanged("NextButtonText"); }
        }

        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set { isRefreshing = value; OnPropertyChanged("IsRefreshing"); }
        }

        public bool ShowItemImages
        {
            get { return DeviceSettings.CurrentProfile.AllowAutoLoadItemImage; }
            // The assigned value is ignored; assigning only raises a notification so bindings
            // re-read the current profile setting.
            set { OnPropertyChanged("ShowItemImages"); }
        }
        #endregion Properties

        /// <summary>
        /// Occurs when post  requested.
        /// </summary>
        public event EventHandler PostRequested;

        /// <summary>
        /// Occurs when cancel requested.
        /// </summary>
        public event EventHandler CancelRequested;

        #region Commands

        public ICommand BackCommand { get; set; }
        public ICommand NextCommand { get; set; }
        public ICommand RefreshCommand { get; set; }
        public ICommand SendCommand { get; set; }
        public ICommand ShowCommentCommand { get; set; }
        #endregion Commands
        private void CmdBack()
        {
            // CheckForBoxPrevious always returns true. It is called here to refresh
            // BackButtonText, which decides between leaving and stepping back.
            if (CheckForBoxPrevious())
            {
                if (this.BackButtonText == "Cancel")
                {
                    this.CheckForExit();
                }
                else
                {
                    // Steps down one package, so 0003 becomes 0002; the PackageNo setter saves the
                    // current rows and rebuilds the grid.
                    this.PackageNo = (Convert.ToInt32(this.PackageNo) - 1).ToString("D4");
                }
            }
        }

        private async void CmdNext()
        {
            // CheckForBoxNext sets Done once no quantity remains unscanned, so the same button
            // then sends instead of advancing.
            if (this.NextButtonText == "Done")
            {
                await this.CmdSend();
            }
            else
            {
                if (CheckForBoxNext())
                {
                    // Advances only when CheckForBoxNext allows it; the second call re-evaluates
                    // the button for the new, usually empty, package.
                    this.PackageNo = (Convert.ToInt32(this.PackageNo) + 1).ToString("D4");
                    CheckForBoxNext();
                }
            }
        }

        private async void CmdRefresh()
        {
            this.IsRefreshing = true;
            // Forces a server reload, which replaces the local allocation list with the server's
            // records, each given a new Id.
            this.PackLines = await this.GetPackingData(true);
            this.IsRefreshing = false;
        }

        private async Task CmdSend()
        {
            DesktopClient.PlayWarning();
            // PostRequested is raised only after the user confirms.
            if (!await UserDialogs.Instance.ConfirmAsync("You are about to apply the data collected to your server.  Is it OK to proceed ?", "Confirmation", "Yes", "No"))
            {
                return;
            }
            if (PostRequested != null)
            {
                PostRequested(this, EventArgs.Empty);
            }
        }
        private async Task CmdShowComment()
        {
            if (this.Comments != null)
            {
                // Projects to code and description so the lookup shows only those two columns.
                var datasource = Comments.Where(s => !s.ItemCodeDesc.IsNullOrEmpty()).Select(s => new { ItemCode = s.ItemCode, ItemCodeDesc = s.ItemCodeDesc });
                await DesktopClient.ShowLookupAsync("Item Comment", null, datasource.ToSortedBindingList());
            }
        }
        #region INotifyPropertyChanged

        /// <summary>
        /// Occurs when property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion INotifyPropertyChanged

        public void Unsubscribe()
        {
            // Removes the subscription made in InitSetup; until this is called, PackingLineUpdated
            // messages keep driving this instance.
            MessagingCenter.Unsubscribe<PackingLine>(this, "PackingLineUpdated");
        }
        private void InitSetup()
        {
            // The canExecute delegates also change button text and enabled state whenever Command
            // queries them.
            this.BackCommand = new Command(this.CmdBack, this.CheckForBoxPrevious);
            this.NextCommand = new Command(this.CmdNext, this.CheckForBoxNext);
            this.RefreshCommand = new Command(this.CmdRefresh);
            this.SendCommand = new Command(async () => await this.CmdSend());
            this.ShowCommentCommand = new Command(async () => await CmdShowComment());
            // Each PackingLine published under this message name is applied to the allocations and
            // posted to the server.
            MessagingCenter.Subscribe<PackingLine>(this, "PackingLineUpdated", async message =>
            {
                await this.UpdatePackingLine(message);
                // Recomputed after the update: the model is dirty only while some displayed row
                // has a scanned quantity, overriding the true set inside UpdatePackingLine.
                isDirty = PackLines.Sum(r => r.QtyScanned) > 0;
            });
        }

        /// <summary>
        /// Saves the displayed rows into their allocations before the grid switches to another
        /// package, then rebuilds the grid.
        /// </summary>
        private async void SetLines()
        {
            PackLines.ToList().ForEach(row =>
            {
                var line = this.packingAllocations.FirstOrDefault(r => r.Id == row.Id);
                if (line != null)
                {
                    // A row that was in a package but now has nothing scanned releases its
                    // allocation back to unassigned, so it appears under whichever package is
                    // opened next.
                    if (row.QtyScanned == 0 && !row.PackageNo.IsNullOrEmpty())
                    {
                        line.PackageNo = null;
                    }
                    line.QtyScanned = row.QtyScanned;
                }
            });

            // Clearing first empties the grid at once; the rebuilt collection replaces it when the
            // await completes.
            this.PackLines.Clear();
            this.PackLines = await this.GetPackingData();
        }

        private async Task<ObservableCollection<PackingLine>> GetPackingData(bool reload = false)
        {
            var lines = new ObservableCollection<PackingLine>();

            try
            {
                // The server is called only on an explicit refresh or when there are no local
                // allocations; otherwise rows come from the in-memory allocations.
                if (reload || !packingAllocations.Any())
                {
                    var existingData = await DesktopClient.GetJsonAsync<ResponseRecordList<PackingAllocation>>(
                        string.Format("Shipping/GetPackingLines4SO?companyCode={0}&salesOrderNo={1}&UserId={2}&allowOverPacking={3}",
                        DeviceSettings.CurrentCompany.ERPCode.NullToEmptyString(),
                        this.SalesOrderNo,
                        DeviceSettings.CurrentUser.UserCode,
                        Convert.ToBoolean(false)),
                        "Please wait. Retrieving Packing lines...",
                        true,
                        50,
                        CompressionRequestMode.Compress);

                    // Empty or error replies return an empty collection, which callers assign to
                    // PackLines. An exception only logs and returns the rows built so far.
                    if (existingData == null || existingData.RecordList.Count == 0)
                    {
                        DesktopClient.PlayWarning();
                        await UserDialogs.Instance.ConfirmAsync(this.Title, "Internal error has occured while retrieving Packing lines.", "Ok");
                        DesktopClient.UnlockScreen();
                        return new ObservableCollection<PackingLine>();
                    }
                    if (!existingData.ErrorDescription.Equals(string.Empty))
                    {
                        DesktopClient.PlayWarning();
                        await UserDialogs.Instance.ConfirmAsync("Warning", string.Format("{0}", existingData.ErrorDescription), "Ok");
                        return new ObservableCollection<PackingLine>();
                    }
                    // ToList forces the lazy Select to run. It is the step that stamps each record
                    // with a new GUID Id, which later pairs rows with allocations.
                    existingData.RecordList.Select(r =>
                    {
                        r.Id = Guid.NewGuid().ToString();
                        return r;
                    }).ToList();
                    this.packingAllocations = existingData.RecordList;
                }
                // First pass: allocations in the current package, or in no package yet, become
                // editable rows. QtyAllocated is reduced by what the same line, bin and lot
                // already hold in other packages. Unassigned rows are shown as belonging to the
                // current package.
                packingAllocations.Where(r => r.PackageNo.NullToEmptyString() == this.PackageNo || (r.PackageNo.IsNullOrEmpty())).ToList().ForEach(row =>
                {

                    lines.Add(new PackingLine
                    {
                        Id = row.Id,
                        BinLocation = row.BinLocation,
                        ItemCode = row.ItemCode,
                        ItemCodeDesc = row.ItemCodeDesc,
                        LineKey = row.LineKey,
                        LotSerialNo = row.LotSerialNo,
                        QtyAllocated = row.QtyAllocated - packingAllocations.Where(r => r.LineKey == row.LineKey && r.PackageNo != row.PackageNo && r.BinLocation.NullToEmptyString() == row.BinLocation.NullToEmptyString() && r.LotSerialNo.NullToEmptyString() == row.LotSerialNo.NullToEmptyString()).Sum(r => r.QtyScanned),
                        QtyScanned = row.QtyScanned,
                        HeaderKey = row.HeaderKey,
                        DetailKey = row.DetailKey,
                        DistributionKey = row.DistributionKey,
                        PackageNo = row.PackageNo ?? this.PackageNo,
                        WarehouseCode = row.WarehouseCode,
                        UOM = row.UOM ?? "EACH",
                        ImageFile = row.ImageFile,
                        Valuation = row.Valuation
                    });
                });

                // Second pass: for allocations packed elsewhere with quantity left, add one
                // placeholder row per line, bin and lot not already shown. Example: with 10
                // allocated and 4 packed in 0001, opening 0002 gives a placeholder with
                // QtyAllocated 10 - 4 = 6, QtyAllocatedOrg 10 and ParentId set to that allocation.
                packingAllocations.Where(r => r.PackageNo.IsNullOrEmpty() || r.PackageNo.NullToEmptyString() != this.PackageNo).ToList().ForEach(row =>
                {
                    var line = lines.FirstOrDefault(r => r.LineKey == row.LineKey && r.BinLocation.NullToEmptyString() == row.BinLocation.NullToEmptyString() && r.LotSerialNo.NullToEmptyString() == row.LotSerialNo.NullToEmptyString());
                    // Because lines grows inside this loop, a later allocation with the same key
                    // finds the placeholder already added and adds no second one.
                    if (line == null && row.QtyAllocated - row.QtyScanned > 0)
                    {
                        lines.Add(new PackingLine
                        {
                            Id = string.Empty,
                            BinLocation = row.BinLocation,
                            ItemCode = row.ItemCode,
                            ItemCodeDesc = row.ItemCodeDesc,
                            LineKey = row.LineKey,
                            LotSerialNo = row.LotSerialNo,
                            QtyAllocated = row.QtyAllocated - packingAllocations.Where(r => r.LineKey == row.LineKey && r.BinLocation.NullToEmptyString() == row.BinLocation.NullToEmptyString() && r.LotSerialNo.NullToEmptyString() == row.LotSerialNo.NullToEmptyString() && r.PackageNo != this.PackageNo).Sum(r => r.QtyScanned),
                            QtyScanned = 0,
                            HeaderKey = null,
                            DetailKey = null,
                            DistributionKey = null,
                            PackageNo = null,
                            ParentId = row.Id,
                            QtyAllocatedOrg = row.QtyAllocated,
                            WarehouseCode = row.WarehouseCode,
                            UOM = row.UOM ?? "EACH",
                            ImageFile = row.ImageFile,
                            Valuation = row.Valuation
                        });
                    }
                });
            }
            catch (Exception ex)
            {
                Common.LogWriterClass.WriteErrorLog("GetPackingData", string.Format("Error raised: {0}", ex.Message), "None");
            }

            // Button state is recomputed from the allocations after every build, including after a
            // caught exception.
            this.CheckForBoxPrevious();
            this.CheckForBoxNext();
            
            // Rows are ordered by item code, then bin, with a missing bin sorting as empty text.
            return new ObservableCollection<PackingLine>(lines.OrderBy(r => r.ItemCode).ThenBy(r => r.BinLocation.NullToEmptyString()));

        }

        /// <summary>
        /// Always leaves Back enabled and returns true; only the label changes, to Previous above
        /// package 1 and to Cancel at package 1 or below. PackageNo must be numeric text for
        /// Convert.ToInt32.
        /// </summary>
        private bool CheckForBoxPrevious()
        {
            if (Convert.ToInt32(this.PackageNo) > 1)
            {
                this.BackButtonText = "Previous";
            }
            else
            {
                this.BackButtonText = "Cancel";
            }

            this.BackButtonEnabled = true;
            return this.BackButtonEnabled;
        }

        private bool CheckForBoxNext()
        {

            // QtyAllocated is part of the grouping key so split records share a group, because a
            // placeholder scan adds an allocation carrying its parent's original QtyAllocated.
            // With 10 allocated, 4 scanned on the original and 6 on the split record, the group's
            // remainder is 10 - 10 = 0.
            var totalAllocationGroup = packingAllocations
                    .GroupBy(allocation => new
                    {
                        LineKey = allocation.LineKey,
                        BinLocation = allocation.BinLocation,
                        LotSerialNo = allocation.LotSerialNo,
                        QtyAllocated = allocation.QtyAllocated
                    }, allocationGroup => allocationGroup);

            decimal total = 0;
            totalAllocationGroup.ToList().ForEach(r =>
            {
                total += r.Key.QtyAllocated - r.Sum(a => a.QtyScanned);
            });


            // When nothing is left to scan across all groups, the button switches to Done, which
            // sends instead of advancing.
            if (total <= 0)
            {
                this.NextButtonText = "Done";
            }
            else
            {
                this.NextButtonText = "Next";
            }

            // Next needs some scan overall and a current package no higher than the highest
            // package in use. With 0001 and 0002 in use, Next works on 0002 but is disabled on an
            // empty 0003. The Sum test runs first, so the Max calls are reached only when
            // allocations exist.
            this.NextButtonEnabled = packingAllocations.Sum(r => r.QtyScanned) > 0 && (Convert.ToInt32(this.PackageNo) <= Convert.ToInt32(packingAllocations.Max(a => a.PackageNo.NullToZeroDecimal())) || this.PackageNo == packingAllocations.Max(a => a.PackageNo.NullToEmptyString()) && packingAllocations.Any(r => r.PackageNo == this.PackageNo));

            return this.NextButtonEnabled;

        }

        /// <summary>
        /// Raises CancelRequested, first asking the user when scans have been made, unless skip is
        /// true; answering No keeps the user on the screen.
        /// </summary>
        private async void CheckForExit(bool skip = false)
        {
            if (isDirty && !skip)
            {
                DesktopClient.PlayWarning();
                if (!await UserDialogs.Instance.ConfirmAsync("Exit without sending data to the server?", "Warning!", "Yes", "No"))
                {
                    return;
                }
            }
            if (CancelRequested != null)
            {
                CancelRequested(this, EventArgs.Empty);
            }

        }

        private Task UpdatePackingLine(PackingLine line)
        {
            // A row with an Id maps to an existing allocation; a row without one is a placeholder
            // from the second pass of GetPackingData.
            if (!line.Id.IsNullOrEmpty())
            {
                var allocationLine = this.packingAllocations.FirstOrDefault(l => l.Id.NullToEmptyString() == line.Id);
                if (allocationLine != null && line.QtyScanned > 0)
                {
                    // A positive quantity moves the allocation into the current package.
                    allocationLine.QtyScanned = line.QtyScanned;
                    allocationLine.PackageNo = this.PackageNo;
                }
                else if (allocationLine != null && line.QtyScanned == 0)
                {
                    // A zero quantity returns the allocation to unassigned, so it appears under
                    // whichever package is shown.
                    allocationLine.PackageNo = null;
                }
            }
            else
            {
                // A placeholder becomes a real allocation only once something is scanned on it.
                // The new Id ties the row to the added record, and ParentId is cleared.
                if (line.QtyScanned > 0)
                {
                    line.Id = Guid.NewGuid().ToString();
                    line.ParentId = null;
                    line.PackageNo = this.PackageNo;
                    // The new record takes QtyAllocatedOrg, the parent's full allocation, so
                    // CheckForBoxNext groups it with its parent.
                    packingAllocations.Add(new PackingAllocation
                    {
                        BinLocation = line.BinLocation,
                        Id = line.Id,
                        ItemCode = line.ItemCode,
                        ItemCodeDesc = line.ItemCodeDesc,
                        LineKey = line.LineKey,
                        QtyAllocated = line.QtyAllocatedOrg,
                        QtyScanned = line.QtyScanned,
                        LotSerialNo = line.LotSerialNo,
                        PackageNo = this.PackageNo,
                        WarehouseCode = line.WarehouseCode,
                        UOM = line.UOM ?? "EACH",
                        ImageFile = line.ImageFile
                    });
                }
            }
            CheckForBoxNext();
            // All local bookkeeping above finishes before this method returns; only the server
            // post below runs asynchronously.
            isDirty = true;

            // Invoking the async lambda at once makes the returned Task finish only after the post
            // and any follow-up dialogs, and the message handler awaits that Task.
            return ((Func<Task>)(async () =>
            {
                var populatePackingLine = new PopulateItem()
                {
                    UOM = line.UOM ?? "EACH",
                    ItemCode = line.ItemCode,
                    ItemCodeDesc = line.ItemCodeDesc,
                    BinLocation = line.BinLocation,
                    Lotsn = line.LotSerialNo,
                    OrderNo = this.SalesOrderNo,
                    Qty = line.QtyScanned,
                    LineKey = line.LineKey,
                    UDF_1 = line.HeaderKey,
                    UDF_2 = line.DetailKey,
                    UDF_3 = line.DistributionKey,
                    UDF_4 = line.Id,
                    DeviceID = DeviceSettings.DeviceId,
                    MasUserID = DeviceSettings.CurrentUser.UserCode,
                    WarehouseCode = line.WarehouseCode,
                    CompanyCode = DeviceSettings.CurrentCompanyCode,
                    BatchComment = CurrentBatchComment,
                    BatchNo = BatchNo
                };

                // The line's Id is sent as UDF_4, and StringValue in the reply is matched against
                // allocation Ids to store the returned keys.
                var response = await DesktopClient.PostJsonAsync<ResponseSet>(
                    String.Format("Populate/PostPopulatePackingLine?companyCode={0}", DeviceSettings.CurrentCompanyCode),
                    populatePackingLine,
                    string.Empty,
                    false,
                    45);
                if (response.BooleanValue)
                {
                    if (!response.StringValue.IsNullOrEmpty())
                    {
                        // Keys are copied onto the row only when a HeaderKey came back.
                        if (line != null && !response.Keys.HeaderKey.IsNullOrEmpty())
                        {
                            line.HeaderKey = response.Keys.HeaderKey;
                            line.DetailKey = response.Keys.DetailKey;
                            line.DistributionKey = response.Keys.DistributionKey;
                        }
                        var allocationLine = this.packingAllocations.FirstOrDefault(l => l.Id == response.StringValue);
                        if (allocationLine != null)
                        {
                            allocationLine.HeaderKey = response.Keys.HeaderKey;
                            allocationLine.DetailKey = response.Keys.DetailKey;
                            allocationLine.DistributionKey = response.Keys.DistributionKey;
                        }
                    }

                }
                else
                {
                    if (!response.ErrorDescription.IsNullOrEmpty())
                    {
                        DesktopClient.PlayError();
                        await UserDialogs.Instance.AlertAsync("Error Saving Packing Qty", response.ErrorDescription, "Ok");
                        this.PackLines.Clear();
                        // After a rejected save the grid is rebuilt from the local allocations,
                        // not reloaded from the server.
                        this.PackLines = await this.GetPackingData();
                    }
                }

                // Sums over every allocation record; the send prompt appears only when that total
                // is exactly zero.
                if (packingAllocations.Sum(p => p.QtyAllocated - p.QtyScanned) == 0)
                {
                    DesktopClient.PlayWarning();
                    if (await UserDialogs.Instance.ConfirmAsync("All lines have been packed for this order.  Do you wish to submit the data?", "Send Data", "Yes", "No"))
                    {
                        if (PostRequested != null)
                        {
                            PostRequested(this, EventArgs.Empty);
                        }
                    }
                }
            }))();
        }
    }
}
