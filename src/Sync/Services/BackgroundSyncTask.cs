/*
 * Runs the device's background sync: it uploads captured PopulateMaster lines, posts queued print
 * jobs, then asks the server for a sync file built from what the local database already holds, and
 * it can download that file separately. A timer, every 900000 ms (15 minutes) by default, calls
 * StartChecking, which makes a fresh cancellation source that cancels itself after 15 minutes and
 * starts StartBackgroundSync. The _isBusy flag keeps passes from overlapping. _runTask decides
 * whether the timer is re-armed when a pass ends. Progress reaches the UI as MessagingCenter
 * messages sent on the main thread, plus entries in the Log collection.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Ioc;

using System.Net;
using System.ComponentModel;
using System.Linq;

using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Native;
using Evtetro.WMS.Desktop;
using Evtetro.WMS.Sync.Model;
using Evtetro.WMS.Sync.Helpers;
using Humanizer;
using Evtetro.WMS.Sync.Messages;

using System.Collections.ObjectModel;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Evtetro.WMS.Sync.Services
{
    /// <summary>
    /// Sync state lives in instance fields, so every caller that shares one instance shares one
    /// timer, one busy flag and one cancellation source.
    /// </summary>
    public class BackgroundSyncTask : IBackgroundSyncTask
    {
        #region Var Block
        /// <summary>
        /// The five service fields are set once in a constructor and never replaced.
        /// </summary>
        private ICurrentService _currentService;
        private ISignalRService _signalRService;
        private IDataAsyncService _dataService;
        private IDeviceService _deviceService;
        private IFileServiceShared _fileService;

        /// <summary>
        /// Created disabled. It is switched on by the WaitTime setter or at the end of a sync pass.
        /// StartChecking switches it off, so a pass that is still running does not get a second
        /// tick.
        /// </summary>
        private System.Timers.Timer _timer;

        /// <summary>
        /// Timer interval in milliseconds. Zero or less means periodic sync is off, so
        /// EnableSyncAsync does nothing and the setter stops the timer.
        /// </summary>
        private double _waitTime;
        /// <summary>
        /// True while periodic sync is wanted. A pass reads it at the end to decide whether to
        /// restart the timer.
        /// </summary>
        private bool _runTask;
        /// <summary>
        /// Set under _busyLock in StartBackgroundSync and cleared in its finally block. StartReload
        /// reads and sets it without the lock.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Lock object used only to make the check and set of _isBusy in StartBackgroundSync one
        /// atomic step.
        /// </summary>
        private readonly object _busyLock = new object();
        /// <summary>
        /// Sync history for display. New entries are inserted at index 0, so the newest is first.
        /// </summary>
        private ObservableCollection<Sync100Log> _log = new ObservableCollection<Sync100Log>();
        /// <summary>
        /// StartChecking and ResetTokenSource replace this source, so anything holding an older
        /// instance does not see later cancellations.
        /// </summary>
        private CancellationTokenSource _tokenSource = new CancellationTokenSource();
        /// <summary>
        /// DateTime.MinValue means no sync response has arrived yet. LastCheckHumanized checks for
        /// exactly this value.
        /// </summary>
        private DateTime _lastCheck = DateTime.MinValue;
        /// <summary>
        /// Set to true when a download completes without error or cancellation.
        /// </summary>
        private bool done = false;
        #endregion

        /// <summary>
        /// Returns whichever source is current at the time of the call. A caller that keeps it may
        /// hold one that StartChecking has since replaced.
        /// </summary>
        public CancellationTokenSource TokenSource { get { return _tokenSource; } }

        /// <summary>
        /// Raised only through RaiseMessage, which the DownloadBuildMessage subscription calls.
        /// </summary>
        public event SyncEvent eventServerStatus;

        /// <summary>
        /// Takes its dependencies directly and, unlike the parameterless constructor, subscribes to
        /// no MessagingCenter messages.
        /// </summary>
        public BackgroundSyncTask(ICurrentService currentService, ISignalRService signalRService, 
            IDataAsyncService dataService, IDeviceService deviceService, IFileServiceShared fileService)
        {
            _currentService = currentService;
            _signalRService = signalRService;
            _dataService = dataService;
            _deviceService = deviceService;
            _fileService = fileService;

            // Installs the process-wide certificate callback before any request is made.
            CertificateTrust();

            // 900000 ms is 15 minutes. The same value is used for the auto-cancel in
            // ResetTokenSource and StartChecking.
            _waitTime = 900000;

            _timer = new System.Timers.Timer();
            _timer.Enabled = false;
            // Reads the property, not the field, but the value is the same here; the setter is not
            // called.
            _timer.Interval = WaitTime;
            // Each tick starts StartChecking on the thread pool and does not wait for it. Because
            // StartChecking stops the timer, a pass that runs long does not collect extra ticks.
            _timer.Elapsed += (a, b) =>
            {
                Task.Run(() => { return StartChecking(); });
            };
        }

        /// <summary>
        /// Resolves the services from the XLabs Resolver, so they must be registered before this
        /// runs. It also subscribes this instance to the two messages below.
        /// </summary>
        public BackgroundSyncTask()
        {
            _currentService = Resolver.Resolve<ICurrentService>();
            _deviceService = Resolver.Resolve<IDeviceService>();
            _dataService = Resolver.Resolve<IDataAsyncService>();
            _fileService = Resolver.Resolve<IFileServiceShared>();

            _signalRService = Resolver.Resolve<ISignalRService>();

            CertificateTrust();

            _waitTime = 900000;

            _timer = new System.Timers.Timer();
            _timer.Enabled = false;
            _timer.Interval = WaitTime;
            _timer.Elapsed += (a, b) =>
            {
                Task.Run(() => { return StartChecking(); });
            };

            // When a download finishes, the server-side sync file named by FilePath is deleted
            // through the SignalR service. DownloadSyncFile sends this message and also calls
            // DeleteSyncFile itself.
            MessagingCenter.Subscribe<DownloadFinishedMessage>(this, "DownloadFinishedMessage", async (message) =>
            {
                _signalRService.DeleteSyncFile(message.FilePath);
            });

            // Passes the build status text on to eventServerStatus subscribers, always flagged as
            // a success.
            MessagingCenter.Subscribe<DownloadBuildMessage>(this, "DownloadBuildMessage", async (message) =>
            {
                RaiseMessage(true, message.Message);
            });
        }

        /// <summary>
        /// Replaces the current source with one that cancels itself 15 minutes from now.
        /// </summary>
        public void ResetTokenSource()
        {
            this._tokenSource = new CancellationTokenSource();
            this._tokenSource.CancelAfter(TimeSpan.FromMilliseconds(900000));
        }

        /// <summary>
        /// Starts EnableSyncAsync without awaiting it, so this returns before the first check has
        /// run.
        /// </summary>
        public void EnableSync()
        {
            EnableSyncAsync();
        }

        /// <summary>
        /// Returns without doing anything if sync is already on or WaitTime is zero or negative.
        /// Otherwise it marks sync as wanted and runs one check right away.
        /// </summary>
        public async Task EnableSyncAsync()
        {
            if (_runTask || (_waitTime <= 0))
                return;

            _runTask = true;
            await StartChecking();
        }

        /// <summary>
        /// Stops future timer ticks. It does not cancel a pass that is already running, and that
        /// pass still sets the timer from the flag when it ends.
        /// </summary>
        public void DisableSync()
        {
            _runTask = false;
            _timer.Enabled = false;
        }

        /// <summary>
        /// Stops periodic sync first, so no tick starts during the wipe. It then clears SyncHistory
        /// before resetting the database.
        /// </summary>
        public async Task FlushSyncData()
        {
            _runTask = false;
            _timer.Enabled = false;
            await _dataService.DeleteAllRecords("SyncHistory", "*");
            await _dataService.ResetDatabase();
        }

        /// <summary>
        /// Does nothing unless the desktop client is in live mode.
        /// </summary>
        public async Task StartChecking()
        {
            if (!DesktopClient.AppHeaderModel.IsLiveMode)
                return;

            // The flag is saved, cleared and then restored around the timer stop. The net effect
            // on _runTask is none, while the timer stays off until the pass ends.
            bool flag = _runTask;

            _runTask = false;
            _timer.Enabled = false;

            // The task is created unstarted. When it runs it installs a new token source, starts
            // the sync without awaiting it, and only then arms the 15-minute auto-cancel.
            Task checkTask = new Task(() =>
            {
                _tokenSource = new CancellationTokenSource();
                this.StartBackgroundSync(_tokenSource, false);
                this._tokenSource.CancelAfter(TimeSpan.FromMilliseconds(900000));
            });

            _runTask = flag;

            // Awaiting this only waits for checkTask to be started, not for the sync to finish.
            await Task.Run(() => {
                checkTask.Start();
            });
        }

        /// <summary>
        /// Uploads captured lines, sends queued print jobs, then requests a sync file.
        /// sendInProcess widens the upload to lines that are not yet marked. forceUpdate is passed
        /// on to the server request.
        /// </summary>
        public async Task StartBackgroundSync(CancellationTokenSource token, bool sendInProcess, bool forceUpdate = false)
        {
            // The check and the set happen under one lock, so only one caller can claim the busy
            // flag. Any later caller returns at once while a pass is running.
            lock (_busyLock)
            {
                if (_isBusy)
                {
                    return;
                }
                _isBusy = true;
            }

            try
            {
            // The work runs under token.Token. If that token is already cancelled, Task.Run does
            // not start the body, and the finally block still clears _isBusy.
            await Task.Run(async () =>
            {
                _isBusy = true;

                string qualifier = string.Empty;
                // With sendInProcess, rows with Processing 0 are first marked 1, and the select is
                // widened to include every positive value. Without it, only rows with Processing 2
                // are uploaded.
                if (sendInProcess)
                {
                    await _dataService.ExecuteQuery("update PopulateMaster set Processing = 1 where Processing = ?", 0);
                    qualifier = " or Processing > 0";
                }

                // The qualifier is spliced into the SQL text, and the ? parameter is bound to 2.
                // With sendInProcess the query reads "Processing = 2 or Processing > 0".
                var populateMasters = await _dataService.QueryString<PopulateMaster>(string.Format("select * from PopulateMaster where Processing = ? {0}", qualifier), 2).ConfigureAwait(false);
                if (populateMasters.Any())
                {
                    BasicMessage message = new BasicMessage() { Message = "Uploading captured data..." };

                    _log.Insert(0, new Sync100Log()
                    {
                        Company = "All",
                        RecordType = string.Format("Collected lines: {0}", populateMasters.Count),
                        Detail = string.Format("Sync started: {0}", DateTime.Now)
                    });

                    // UploadCapturedData passes the whole list to the SignalR service in one call.
                    // BooleanValue reports success and Int32Value the count the server accepted.
                    var response = await UploadCapturedData(populateMasters).ConfigureAwait(false);
                    if (response.BooleanValue)
                    {
                        message.Message = string.Format("Uploaded {0} lines", response.Int32Value);

                        _log.Insert(0, new Sync100Log()
                        {
                            Company = "All",
                            RecordType = string.Format("Sent lines: {0}", populateMasters.Count),
                            Detail = string.Format("Sync finished: {0}", DateTime.Now)
                        });

                        // Negating marks a row as sent while keeping its old state as the
                        // magnitude, so 2 becomes -2 and 1 becomes -1. InProcessItems and
                        // ProcessedItems no longer count these rows.
                        foreach (var line in populateMasters)
                        {
                            await _dataService.ExecuteQuery("update PopulateMaster set Processing = -Processing where ID = ?", line.ID);
                        }

                        // Deletes sent rows (negative Processing) whose Date falls before the day
                        // two days ago. Sent rows stay visible for about two days. The cutoff date
                        // is written into the SQL as a literal.
                        var sql = string.Format("delete From PopulateMaster where Processing < ? and strftime('%s', date(Date)) < strftime('%s', date('{0}')) ",
                            DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd"));

                        await _dataService.ExecuteQuery(sql, 0).ConfigureAwait(false);
                    }
                }

                // Each PrintData row is tried in ID order. Rows missing entity data, entity type
                // or URL, and rows with a type not listed below, are never posted.
                await Task.Run(async () =>
                {
                    var allData = await _dataService.QueryString<Model.PrintData>("select * from PrintData where ID > ?", 0).ConfigureAwait(false);

                    foreach (var label in allData)
                    {
                        var printed = false;
                        if (!label.EntityData.IsNullOrEmpty() && !label.EntityType.IsNullOrEmpty() && !label.UrlData.IsNullOrEmpty())
                        {
                            // The type name picks the model the JSON is deserialized into. All
                            // four cases post to the row's own URL and take printed from the
                            // response's BooleanValue.
                            switch (label.EntityType)
                            {
                                case "SOPrintData":
                                    var printData = Newtonsoft.Json.JsonConvert.DeserializeObject<SOPrintData>(label.EntityData);

                                    var response1 = await DesktopClient.PostJsonResponseSetAsync(label.UrlData, printData, "Please wait. Printing in progress...").ConfigureAwait(false);
                                    Console.WriteLine(string.Format("Print result: {0}", response1.BooleanValue));
                                    printed = response1.BooleanValue;
                                    break;
                                case "POPrintData":
                                    var printData1 = Newtonsoft.Json.JsonConvert.DeserializeObject<POPrintData>(label.EntityData);

                                    var response2 = await DesktopClient.PostJsonResponseSetAsync(label.UrlData, printData1, "Please wait. Printing in progress...").ConfigureAwait(false);
                                    Console.WriteLine(string.Format("Print result: {0}", response2.BooleanValue));
                                    printed = response2.BooleanValue;
                                    break;
                                case "PltPrintData":
                                    var pltPrintData = Newtonsoft.Json.JsonConvert.DeserializeObject<PalletPrintData>(label.EntityData);

                                    var response3 = await DesktopClient.PostJsonResponseSetAsync(label.UrlData, pltPrintData, "Please wait. Printing in progress...").ConfigureAwait(false);
                                    Console.WriteLine(string.Format("Print result: {0}", response3.BooleanValue));
                                    printed = response3.BooleanValue;
                                    break;
                                case "ITPrintData":
                                    var itPrintData = Newtonsoft.Json.JsonConvert.DeserializeObject<ITPrintData>(label.EntityData);

                                    var response4 = await DesktopClient.PostJsonResponseSetAsync(label.UrlData, itPrintData, "Please wait. Printing in progress...").ConfigureAwait(false);
                                    Console.WriteLine(string.Format("Print result: {0}", response4.BooleanValue));
                                    printed = response4.BooleanValue;
                                    break;
                            }
                        }
                        
                        // A label that was not printed stays queued for the next sync.
                        if (printed)
                            await _dataService.ExecuteQuery("delete from PrintData where ID = ? ", label.ID).ConfigureAwait(false);
                    }
                });

                // Sent on the main thread, since MessagingCenter subscribers here update the UI.
                BasicMessage message3 = new BasicMessage() { Message = "Building download file..." };
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send<BasicMessage>(message3, "BasicMessage");
                });

                // The check is on the token passed in, but the request below uses the current
                // _tokenSource's token.
                if (!token.IsCancellationRequested)
                {
                    _log.Insert(0, new Sync100Log()
                    {
                        Company = "All",
                        RecordType = "Requesting sync",
                        Detail = string.Format("Sync started: {0}", DateTime.Now)
                    });

                    await RequestSyncFile(_currentService.CurrentUser.MFProfile.Companies, forceUpdate, LoadStaticDataType.Everything, _tokenSource.Token).ConfigureAwait(false);
                    // After a completed request, periodic sync is switched on and the timer
                    // restarts, even if DisableSync was called during the pass.
                    _timer.Enabled = _runTask = true;
                }
                else
                    _timer.Enabled = _runTask;
            }, token.Token);
            }
            finally
            {
                // Runs on success, failure and cancellation alike, so a failing pass does not
                // leave the instance stuck busy.
                _isBusy = false;
            }
        }

        /// <summary>
        /// Requests a new sync file without uploading or printing first. The busy check here is not
        /// under _busyLock.
        /// </summary>
        public async Task StartReload(CancellationTokenSource token, bool forceUpdate, LoadStaticDataType type)
        {
            if (_isBusy)
            {
                return;
            }

            await Task.Run(async () =>
            {
                _isBusy = true;

                BasicMessage message2 = new BasicMessage() { Message = "Building download file..." };

                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send<BasicMessage>(message2, "BasicMessage");
                });

                // The request uses _tokenSource's token, not the one passed in.
                await RequestSyncFile(_currentService.CurrentUser.MFProfile.Companies, forceUpdate, type, _tokenSource.Token);
            }, token.Token);

            // Reached only if the awaited task completes without throwing.
            _isBusy = false;
        }

        public bool IsBusy
        {
            get { return _isBusy; }
        }

        /// <summary>
        /// Setting a positive value also starts the timer. Setting zero or less stops it but keeps
        /// the value, so EnableSyncAsync stays a no-op until a positive value is set.
        /// </summary>
        public double WaitTime
        {
            get { return _waitTime; }
            set
            {
                _waitTime = value;
                if (value <= 0)
                {
                    _timer.Enabled = false;
                    return;
                }

                _timer.Interval = value;

                if (!_timer.Enabled)
                    _timer.Enabled = true;
            }
        }

        public ObservableCollection<Sync100Log> Log
        {
            get { return _log; }
            set { _log = value; }
        }

        public DateTime LastCheck
        {
            get { return _lastCheck; }
            set { _lastCheck = value; }
        }

        /// <summary>
        /// Humanizer turns the time since the last server response into words such as "5 minutes".
        /// It is computed on every read.
        /// </summary>
        public string LastCheckHumanized
        {
            get
            {
                if (_lastCheck == DateTime.MinValue)
                    return "No sync has been performed since the app has been started.";

                return (DateTime.Now - _lastCheck).Humanize();
            }
        }

        private async Task<ResponseSet> UploadCapturedData(List<PopulateMaster> lines)
        {
            return await _signalRService.UploadCollectedData(lines);
        }

        /// <summary>
        /// Builds one request per company describing what the device already holds, sends them
        /// together, and stores the returned records as the current sync history. The failure,
        /// error and cancellation paths each report through MessagingCenter instead of throwing.
        /// </summary>
        private async Task RequestSyncFile(IEnumerable<Company> companies, bool forceUpdate, LoadStaticDataType type, CancellationToken token)
        {
            List<Record100SyncRequest> records = new List<Record100SyncRequest>();
            try
            {
                foreach (Company company in companies)
                {
                    // ERPCode is used only when CompanyCode is null.
                    var companyCode = company.CompanyCode ?? company.ERPCode;

                    var syncRequest = new Record100SyncRequest { CompanyCode = companyCode };

                    // Each query takes the highest RowID in one table for this company, so the
                    // server can send only rows past it.
                    syncRequest.LastAliasItemRowId = await _dataService.ExecuteLongAsync("select RowID from AliasItem where CompanyCode = ? order by RowID desc limit 1", companyCode);
                    syncRequest.LastBinLocationRowId = await _dataService.ExecuteLongAsync("select RowID from MultiBin where CompanyCode = ? order by RowID desc limit 1", companyCode);
                    syncRequest.LastItemRowId = await _dataService.ExecuteLongAsync("select RowID from Item where CompanyCode = ? order by RowID desc limit 1", companyCode);
                    syncRequest.LastItemWarehouseRowId = await _dataService.ExecuteLongAsync("select RowID from ItemWarehouse where CompanyCode = ? order by RowID desc limit 1", companyCode);
                    syncRequest.LastItemLotSerialRowId = await _dataService.ExecuteLongAsync("select RowID from ItemLotSerial where CompanyCode = ? order by RowID desc limit 1", companyCode);
                    syncRequest.LastItemFreezeRowId = await _dataService.ExecuteLongAsync("select RowID from FreezeItem where CompanyCode = ? order by RowID desc limit 1", companyCode);
                    syncRequest.LastPalletRowId = await _dataService.ExecuteLongAsync("select RowID from Pallet where CompanyCode = ? order by RowID desc limit 1", companyCode);
                    syncRequest.LastUnitOfMeasureRowId = await _dataService.ExecuteLongAsync("select RowID from UnitsOfMeasure where CompanyCode = ? order by RowID desc limit 1", companyCode);
                    syncRequest.LastPurchaseOrderRowId = await _dataService.ExecuteLongAsync("select RowID from PurchaseOrder where CompanyCode = ? order by RowID desc limit 1", companyCode);
                    syncRequest.LastPurchaseOrderItemRowId = await _dataService.ExecuteLongAsync("select RowID from PurchaseOrderItem where CompanyCode = ? order by RowID desc limit 1", companyCode);
                    syncRequest.LastSalesOrderRowId = await _dataService.ExecuteLongAsync("select RowID from SalesOrder where CompanyCode = ? order by RowID desc limit 1", companyCode);
                    syncRequest.LastSalesOrderItemRowId = await _dataService.ExecuteLongAsync("select RowID from SalesOrderItem where CompanyCode = ? order by RowID desc limit 1", companyCode);
                    syncRequest.LastSalesOrderDistributionRowId = await _dataService.ExecuteLongAsync("select RowID from OrderTierDist where CompanyCode = ? order by RowID desc limit 1", companyCode);
                    syncRequest.LastJobMasterRowId = await _dataService.ExecuteLongAsync("select RowID from JobMaster where CompanyCode = ? order by RowID desc limit 1", companyCode);
                    syncRequest.LastCostCodeRowId = await _dataService.ExecuteLongAsync("select RowID from CostCodes where CompanyCode = ? order by RowID desc limit 1", companyCode);
                    syncRequest.LastProductLineRowId = await _dataService.ExecuteLongAsync("select RowID from ProductLine where CompanyCode = ? order by RowID desc limit 1", companyCode);
                    syncRequest.LastGlAccountRowId = await _dataService.ExecuteLongAsync("select RowID from GLAccount where CompanyCode = ? order by RowID desc limit 1", companyCode);
                    syncRequest.LastInvoiceDistributionRowId = await _dataService.ExecuteLongAsync("select RowID from InvoiceTierDist where CompanyCode = ? order by RowID desc limit 1", companyCode);

                    // Each query takes the latest SyncDate of a SyncType 0 load for one data set.
                    // The data set names must match what is written to SyncHistory.
                    syncRequest.LastAliasItemLoad = await _dataService.ExecuteLongAsync("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ? and SyncType = 0 order by SyncDate desc limit 1", companyCode, "aliasitem");
                    syncRequest.LastItemLoad = await _dataService.ExecuteLongAsync("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ? and SyncType = 0 order by SyncDate desc limit 1", companyCode, "item");
                    syncRequest.LastItemWarehouseLoad = await _dataService.ExecuteLongAsync("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ? and SyncType = 0 order by SyncDate desc limit 1", companyCode, "itemwarehouse");
                    syncRequest.LastItemLotSerialLoad = await _dataService.ExecuteLongAsync("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ? and SyncType = 0 order by SyncDate desc limit 1", companyCode, "itemlotserial");
                    syncRequest.LastItemFreezeLoad = await _dataService.ExecuteLongAsync("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ? and SyncType = 0 order by SyncDate desc limit 1", companyCode, "itemfreeze");
                    syncRequest.LastUnitOfMeasureLoad = await _dataService.ExecuteLongAsync("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ? and SyncType = 0 order by SyncDate desc limit 1", companyCode, "unitsofmeasure");
                    syncRequest.LastBinLoad = await _dataService.ExecuteLongAsync("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ? and SyncType = 0 order by SyncDate desc limit 1", companyCode, "multibin");
                    syncRequest.LastPalletLoad = await _dataService.ExecuteLongAsync("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ? and SyncType = 0 order by SyncDate desc limit 1", companyCode, "pallet");
                    syncRequest.LastSalesOrderLoad = await _dataService.ExecuteLongAsync("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ? and SyncType = 0 order by SyncDate desc limit 1", companyCode, "salesorder");
                    syncRequest.LastSalesOrderItemLoad = await _dataService.ExecuteLongAsync("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ? and SyncType = 0 order by SyncDate desc limit 1", companyCode, "salesorderitem");
                    syncRequest.LastOrderTierLoad = await _dataService.ExecuteLongAsync("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ? and SyncType = 0 order by SyncDate desc limit 1", companyCode, "ordertierdist");
                    syncRequest.LastPurchaseOrderLoad = await _dataService.ExecuteLongAsync("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ? and SyncType = 0 order by SyncDate desc limit 1", companyCode, "purchaseorder");
                    syncRequest.LastPurchaseOrderItemLoad = await _dataService.ExecuteLongAsync("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ? and SyncType = 0 order by SyncDate desc limit 1", companyCode, "purchaseorderitem");
                    syncRequest.LastJobMasterLoad = await _dataService.ExecuteLongAsync("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ? and SyncType = 0 order by SyncDate desc limit 1", companyCode, "jobmaster");
                    syncRequest.LastCostCodeLoad = await _dataService.ExecuteLongAsync("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ? and SyncType = 0 order by SyncDate desc limit 1", companyCode, "costcode");
                    syncRequest.LastGlAccountLoad = await _dataService.ExecuteLongAsync("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ? and SyncType = 0 order by SyncDate desc limit 1", companyCode, "glaccount");
                    syncRequest.LastProductLineLoad = await _dataService.ExecuteLongAsync("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ? and SyncType = 0 order by SyncDate desc limit 1", companyCode, "productline");
                    syncRequest.LastInvoiceTierLoad = await _dataService.ExecuteLongAsync("select SyncDate from SyncHistory where CompanyCode = ? and DataSet = ? and SyncType = 0 order by SyncDate desc limit 1", companyCode, "invoicetierdist");
                    
                    // Builds a bit mask from the company's warehouse switches: item 1, bin 2,
                    // sales orders 4, purchase orders 8. With item and sales order sync on, the
                    // value is 1 + 4 = 5.
                    syncRequest.SyncType = 0;
                    if (company.EnableItemSyncForWarehouse)
                        syncRequest.SyncType = (byte)(syncRequest.SyncType + 1);
                    if (company.EnableBinSyncForWarehouse)
                        syncRequest.SyncType = (byte)(syncRequest.SyncType + 2);
                    if (company.EnableSOSyncForWarehouse)
                        syncRequest.SyncType = (byte)(syncRequest.SyncType + 4);
                    if (company.EnablePOSyncForWarehouse)
                        syncRequest.SyncType = (byte)(syncRequest.SyncType + 8);

                    records.Add(syncRequest);
                }
                // Cancellation is checked only after every company has been queried. Its
                // CancelledMessage is sent here, so the catch below skips sending a second one.
                if (token.IsCancellationRequested)
                {
                    MessagingCenter.Send<CancelledMessage>(new CancelledMessage(), "CancelledMessage");
                    token.ThrowIfCancellationRequested();
                }

                ResponseRecordList<Record100SyncRequest> response = await _signalRService.RequestSyncFile(records, forceUpdate);
                // Set once any response arrives, successful or not. LastCheckHumanized measures
                // from this moment.
                _lastCheck = DateTime.Now;
                // Success needs both the flag and a non-empty StringValue. Only then is
                // SyncHistory replaced and CancelledMessage not sent.
                if (response.BooleanValue && !string.IsNullOrEmpty(response.StringValue))
                {
                    _currentService.SyncHistory = response.RecordList;
                    return;
                }
                else
                {
                    Console.WriteLine("RequestSyncFile failed: {0}", response.ErrorDescription);

                    BasicMessage message = new BasicMessage() { Message = string.Format("RequestSyncFile failed: {0}", response.ErrorDescription) };
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send<BasicMessage>(message, "BasicMessage");
                    });
                }

                // Reached only on a failed response. It tells listeners that no sync file is
                // coming.
                MessagingCenter.Send<CancelledMessage>(new CancelledMessage(), "CancelledMessage");
            }
            catch (Exception ex)
            {
                Console.WriteLine("RequestSyncFile failed: {0}", ex.Message);

                BasicMessage message = new BasicMessage() { Message = string.Format("RequestSyncFile failed: {0}", ex.Message) };
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send<BasicMessage>(message, "BasicMessage");
                });

                // Every error is shown. A cancellation already sent CancelledMessage before it
                // threw, so it is not sent twice.
                if (!(ex is OperationCanceledException))
                    MessagingCenter.Send<CancelledMessage>(new CancelledMessage(), "CancelledMessage");
            }
        }

        /// <summary>
        /// Downloads a server-built sync file into the personal folder. Progress, completion and
        /// failure are reported as messages. It does nothing but log when the SignalR service is
        /// not connected.
        /// </summary>
        public async Task DownloadSyncFile(string filename, CancellationToken token)
        {
            try
            {
                if (_signalRService.IsConnected)
                {
                    string basePath = _fileService.PrependPersonalFolder(filename);

                    WebClient wc = new WebClient();

                    // No separator is added between the address and "api", so WebAddress must
                    // already end with one.
                    Uri url = new Uri(string.Format("{0}api/RecordCount/Get?fileName={1}", _currentService.WebAddress, filename));

                    // A failed or cancelled download leaves without any message. A successful one
                    // announces the file name (not the local path) and deletes the server copy.
                    wc.DownloadFileCompleted += (object sender, AsyncCompletedEventArgs e) =>
                    {
                        if (e.Error != null || e.Cancelled)
                            return;
                        DownloadFinishedMessage message1 = new DownloadFinishedMessage() { FilePath = filename, Url = url.ToString() };
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            MessagingCenter.Send<DownloadFinishedMessage>(message1, "DownloadFinishedMessage");
                        });

                        _signalRService.DeleteSyncFile(filename);
                        done = true;
                    };
                    // The token is checked only when progress is reported, so a cancellation takes
                    // effect on the next progress event. Exceptions in this handler are swallowed
                    // so they do not escape the WebClient callback.
                    wc.DownloadProgressChanged += (object sender, DownloadProgressChangedEventArgs e) =>
                    {
                        try
                        {
                            DownloadProgressMessage message2 = new DownloadProgressMessage()
                            {
                                BytesWritten = e.BytesReceived,
                                TotalBytesExpectedToWrite = e.TotalBytesToReceive,
                                Percentage = e.ProgressPercentage
                            };

                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                MessagingCenter.Send<DownloadProgressMessage>(message2, "DownloadProgressMessage");
                            });

                            // On cancellation the server copy is deleted and the transfer stopped.
                            // The awaited download then ends with an exception, which the catch
                            // below reports.
                            if (token.IsCancellationRequested)
                            {
                                _signalRService.DeleteSyncFile(filename);
                                wc.CancelAsync();
                            }
                        }
                        catch(Exception ex)
                        {

                        }
                    };

                    try
                    {
                        // Every download carries the "product" header and Basic authorization
                        // built from the device's token.
                        wc.Headers.Add("product", "MF");
                        wc.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", _deviceService.AuthorizationToken));
                        // The file is written to basePath, the personal-folder path of the file
                        // name.
                        await wc.DownloadFileTaskAsync(url, basePath);
                        return;
                    }
                    catch(Exception ex)
                    {
                        BasicMessage message = new BasicMessage() { Message = string.Format("RequestSyncFile failed: {0}", ex.Message) };
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            MessagingCenter.Send<BasicMessage>(message, "BasicMessage");
                        });

                        return;
                    }
                }
                else
                {
                    Console.WriteLine("GetRecordCounts failed: {0}", "Server offline");
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void RaiseMessage(bool result, string message)
        {
            if (eventServerStatus != null)
            {
                eventServerStatus(this, new SyncEventArgs(result, message));
            }
        }

        /// <summary>
        /// Counts PopulateMaster rows with Processing above -1, that is 0, 1 or 2. Rows already
        /// sent (negative) are left out. A transCode above 0 adds a filter on BCTransactionCode,
        /// written into the SQL as a literal.
        /// </summary>
        public async Task<int> InProcessItems(int transCode = 0)
        {
            var addition = string.Empty;
            if (transCode > 0)
                addition = string.Format(" and BCTransactionCode = {0}", transCode);

            var now = await this._dataService.ExecuteIntAsync(string.Format("select count(*) from PopulateMaster where Processing > ? {0}", addition), -1).ConfigureAwait(false);

            return now;
        }

        /// <summary>
        /// Counts only rows with Processing 2, the state the default upload selects. The transCode
        /// filter works as in InProcessItems.
        /// </summary>
        public async Task<int> ProcessedItems(int transCode = 0)
        {
            var addition = string.Empty;

            if (transCode > 0)
                addition = string.Format(" and BCTransactionCode = {0}", transCode);

            return await this._dataService.ExecuteIntAsync(string.Format("select count(*) from PopulateMaster where Processing = ? {0}", addition), 2).ConfigureAwait(false);
        }

        /// <summary>
        /// Replaces the callback for the whole process, so it affects every connection that
        /// ServicePointManager governs, not just this class's.
        /// </summary>
        internal void CertificateTrust()
        {
            ServicePointManager.ServerCertificateValidationCallback = ValidateRemoteCertificate;
        }

        /// <summary>
        /// A certificate with no policy errors is accepted. With any error, it is accepted only if
        /// its subject contains "localhost", and a null certificate is rejected.
        /// </summary>
        public static bool ValidateRemoteCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors policyErrors)
        {
            if (policyErrors == SslPolicyErrors.None)
                return true;

            return cert != null && cert.Subject.Contains("localhost");
        }
    }
}
