/*
 * Feeds a bindable list of work tickets that grows 50 rows at a time from the inquiry service, and
 * filters it either on the server or locally. LoadQueuedPages is the single fetch loop:
 * LoadNextPage and ShouldLoadMore queue extra pages and start the loop when it is idle. Each
 * fetched page goes through AddWorkTickets into both the shown Items and the _allitems cache. A
 * FilterText change restarts paging from page 0 under a new _loadVersion while loading is
 * unfinished; once loading is finished, it filters the cache through ReloadCollection instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Evtetro.WMS.Desktop.DataAccess;
using System.ComponentModel.Design;
using Evtetro.Common;
using Newtonsoft.Json;

namespace Evtetro.WMS.Desktop.Services
{
    public sealed class WorkTicketBindingService
    {
        #region Member Attributes

        // Filter Criteria
        private string _filter = string.Empty;
        private readonly int _tranCode = -1;

        // Data Access
        private readonly WorkTicketInquiryService _service = new WorkTicketInquiryService();

        private const int _pageSize = 50;
        /// <summary>
        /// Zero-based index of the next page to request, which is also the count of pages already
        /// accepted.
        /// </summary>
        private int _currentPage;
        /// <summary>
        /// Pages the fetch loop still owes; it starts at 2, so the first LoadQueuedPages run
        /// fetches up to two pages before stopping.
        /// </summary>
        private int _queuedPages = 2;
        private readonly object Locker = new object();
        private bool _isLoading;
        /// <summary>
        /// Bumped on every server-side filter change; the fetch loop compares it with the value it
        /// captured before awaiting, so it can drop pages that answer an older filter.
        /// </summary>
        private int _loadVersion;
        private int _totalCount = -1;
        private string _searchText = string.Empty;

        /// <summary>
        /// Every entry accepted so far, independent of FilterText; ReloadCollection rebuilds Items
        /// from it.
        /// </summary>
        private  List<WorkTicketLookupMicro> _allitems = new List<WorkTicketLookupMicro>();

        private SmartCollection<WorkTicketLookupMicro> _items =
            new SmartCollection<WorkTicketLookupMicro>();

        private BindingServiceScopeEnum _wtFilterEnum;
        private string _parentItem = string.Empty;
        private int _totalPages;

        #endregion

        public delegate void DataPageLoadedEvent();

        public event DataPageLoadedEvent eventDataPageLoaded;

        private bool _AutoIssue;

        #region Constructor and Destructor

        public WorkTicketBindingService(string filter) : this(filter, -1)
        {
        }



        public WorkTicketBindingService(string filter, int tranCode, string parentItem = "", bool isAutoIssue = false)
        {
            _filter = filter;
            _tranCode = tranCode;
            _parentItem = parentItem;
            _AutoIssue = isAutoIssue;
        }

        #endregion

        #region Public Properties

        public BindingServiceScopeEnum WTFilterEnum
        {
            get { return _wtFilterEnum; }
            set
            {
                if (_wtFilterEnum != value)
                {
                    _wtFilterEnum = value;
                    ReloadCollection();
                }
            }
        }

        public string FilterText
        {
            get { return _searchText; }
            set
            {
                if (value != _searchText)
                {
                    _searchText = value;
                    // Once every page is in, filtering is local over _allitems; before that, the
                    // text becomes the server filter and paging restarts.
                    if (IsFinishedLoading)
                    {
                        ReloadCollection();
                    }
                    else
                    {
                        _filter = value;
                        _currentPage = 0;
                        // A fetch loop already awaiting a reply sees the changed version and
                        // discards that page instead of adding rows from the old filter.
                        ++_loadVersion;
                        _items.Clear();
                        if (!_isLoading)
                        {
                            LoadQueuedPages();
                        }
                    }

                }
            }
        }

        public SmartCollection<WorkTicketLookupMicro> Items
        {
            get { return _items; }
        }

        public int PageSize
        {
            get { return _pageSize; }
        }

        public int CurrentPage
        {
            get { return _currentPage; }
        }

        /// <summary>
        /// Both counters start at 0, so this reads false before the first page; an empty result (0
        /// total, 0 pages) makes it true once page 0 is accepted.
        /// </summary>
        public bool IsFinishedLoading
        {
            get { return _totalPages < _currentPage; }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
        }

        public int Count
        {
            get { return _totalCount; }
        }

        /// <summary>
        /// Once set, the fetch loop stops after its current request and raises no further page
        /// events.
        /// </summary>
        public bool ShutDown { get; set; }

        #endregion

        #region Public Interface

        /// <summary>
        /// Called with the row being shown; when fewer than half a page (25 rows) remain below it,
        /// another page is queued. With 50 rows loaded, row 30 leaves 20 and triggers a load, while
        /// row 20 leaves 30 and does not.
        /// </summary>
        public async Task ShouldLoadMore(WorkTicketLookupMicro item)
        {
            if (!IsFinishedLoading && (_items.Count - item.Index) < (PageSize * 0.5))
            {
                LoadNextPage();
            }
        }

        public void LoadNextPage()
        {
            // Nothing is queued once every page has been requested, or before the first page has
            // set _totalPages.
            if (_currentPage < _totalPages)
            {
                lock (Locker)
                {
                    ++_queuedPages;
                }

                if (!_isLoading) // if not pre-empted we can kick this off
                    LoadQueuedPages();
            }
        }


        public async Task LoadQueuedPages(bool ignoreMakeToStock = false, List<WorkTicketLookup> exceptWorkTickets = null)
        {
            try
            {
                // Runs on the very first call, when the total is still unknown, or while pages
                // remain; otherwise it only reaches the empty-list check at the end.
                if (_totalCount < 0 || _currentPage < _totalPages)
                {
                    _isLoading = true;

                    do
                    {
                        int version = _loadVersion;
                        LogWriterClass.WriteLog("WorkTicketService", string.Format("Enter get records currentpage = {0}  total pages = {1}  in queue: {2}",
                                _currentPage, _totalPages, _queuedPages));
                        var stopwatch = Stopwatch.StartNew();
                        Lookup<WorkTicketLookup> result = new Lookup<WorkTicketLookup>();
                        if (_AutoIssue)
                        {
                            result = await _service.GetAutoIssueWorkTicketLookupsAsync(_filter, _currentPage, _pageSize,  _tranCode);
                        }
                        else
                        {
                            result = await _service.GetWorkTicketLookupsAsync(_filter, _currentPage, _pageSize, _tranCode, "", _parentItem);
                        }

                        stopwatch.Stop();
                        LogWriterClass.WriteLog("WorkTicketServiceBindingService", string.Format("Time to get {0} records {1}", result.RecordList.Count, stopwatch.ElapsedMilliseconds));


                        if (ShutDown)
                            return;

                        // A page requested under an earlier filter is dropped, and the loop goes on from page 0.
                        if (version != _loadVersion)
                            continue;

                        // Only the first page's TotalCount is used; the page count is the ceiling
                        // of total over 50, so 120 rows give (120 + 49) / 50 = 3 pages.
                        if (_currentPage == 0)
                        {
                            _totalCount = result.TotalCount;
                            _totalPages = (_totalCount + _pageSize - 1) / _pageSize;
                        }


                        ++_currentPage;
                        --_queuedPages;
                        if (result.RecordList.Count > 0)
                        {
                            // Add items to the data grid
                            AddWorkTickets(result.RecordList, ignoreMakeToStock, exceptWorkTickets);
                        }


                        LogWriterClass.WriteLog("WorkTicketServiceBindingService", String.Format("Added {0} records, list size ={1} currentpage = {2} still queued: {3}",
                            result.RecordList.Count, _items.Count, _currentPage, _queuedPages));



                        if (!ShutDown && eventDataPageLoaded != null)
                        {
                            eventDataPageLoaded();
                        }
                    } while (_queuedPages > 0 && _items.Count < _totalCount && !ShutDown);
                    _isLoading = false;
                }
            }
            catch (Exception)
            {
				// A failed request clears the flag so that a later LoadNextPage or filter change
				// can start the loop again; the exception itself is dropped.
				_isLoading = false;
            }


            // If every row so far was filtered out or the load failed on an empty list, another
            // page is requested so the list does not stay blank while pages remain.
            if (_items.Count == 0 && _currentPage < _totalPages)
            {
                LoadNextPage();
            }
        }

        /// <summary>
        /// Treats two lookups as the same work ticket when their WTNumber values match; GetHashCode
        /// needs a non-null WTNumber.
        /// </summary>
        private sealed class WtLookupComparer : IEqualityComparer<WorkTicketLookup>
        {
            public bool Equals(WorkTicketLookup x, WorkTicketLookup y)
            {
                return x.WTNumber == y.WTNumber;
            }

            public int GetHashCode(WorkTicketLookup obj)
            {
                return obj.WTNumber.GetHashCode();
            }
        }

        private void AddWorkTickets(List<WorkTicketLookup> items, bool ignoreMakeToStock = false, List<WorkTicketLookup> exceptWorkTickets = null)
        {
            if (items.Count > 0)
            {
                if (exceptWorkTickets != null)
                {
                    // Except also collapses repeats of the same WTNumber within the page, since it
                    // yields distinct elements.
                    items = items.Except(exceptWorkTickets, new WtLookupComparer()).ToList();
                }

                foreach (var item in items)
                {
                    // MakeToStock entries carry the parent item code in Details and are keyed
                    // differently per application module; modules other than the two below add
                    // nothing.
                    if (!ignoreMakeToStock && _tranCode == (int)ExtensionMethod.TransactionCode.MakeToStock)
                    {
                        WorkTicketLookupMicro wtm = null;
                        if (DeviceSettings.CurrentCompany.ApplicationModule == AppModule.ProductionManagement)
                        {
                            wtm = new WorkTicketLookupMicro { WorkTicket = item.WTNumber ?? "", Details = item.ParentItemCode };
                            // The same wtm object goes into both lists, so when both adds happen
                            // its Index ends up as its position in _allitems.
                            if (_items.All(i => i.WorkTicket != (item.WTNumber ?? "")))
                            {
                                wtm.Index = _items.Count;
                                _items.Add(wtm);
                            }

                            if (_allitems.All(i => i.WorkTicket != (item.WTNumber ?? "")))
                            {
                                wtm.Index = _allitems.Count;
                                _allitems.Add(wtm);
                            }
                        }
                        else if (DeviceSettings.CurrentCompany.ApplicationModule == AppModule.JobOps)
                        {
                           
                            // The key joins the sales order and ticket number, so order 1001 and
                            // ticket 7 give "1001-7".
                            wtm = new WorkTicketLookupMicro { WorkTicket = item.SalesOrderNo + "-" + item.WTNumber, Details = item.ParentItemCode };
                            if (_items.All(i => i.WorkTicket != (item.SalesOrderNo + "-" + item.WTNumber )))
                            {
                                wtm.Index = _items.Count;
                                _items.Add(wtm);
                            }

                            if (_allitems.All(i => i.WorkTicket != (item.SalesOrderNo + "-" + item.WTNumber)))
                            {
                                wtm.Index = _allitems.Count;
                                _allitems.Add(wtm);
                            }
                            
                        }
                    }
                    else
                    {
                        // Duplicates here are judged by comparing the ToString text of the stored
                        // entry with that of the incoming lookup; Details stays unset.
                        if (_items.All(i => i.ToString() != item.ToString()))
                        {
                            _items.Add(new WorkTicketLookupMicro { WorkTicket = item.ToString(), Index = _items.Count });
                        }

                        if (_allitems.All(i => i.ToString() != item.ToString()))
                        {
                            _allitems.Add(new WorkTicketLookupMicro { WorkTicket = item.ToString(), Index = _allitems.Count });
                        }
                    }


                }
            }
        }

        /// <summary>
        /// Contains no await, so it finishes before the setters that call it return.
        /// </summary>
        private async Task ReloadCollection()
        {
            _items.Clear();
            if (string.IsNullOrEmpty(_searchText))
            {
                // Restores every cached entry and renumbers Index in place on the shared objects,
                // so ShouldLoadMore measures rows against the rebuilt list.
                _items.AddRange(_allitems.Select((r, index) => { r.Index = index; return r; }));
            }
            else
            {
                // if scope enum = details then filter on item code
                if (WTFilterEnum == BindingServiceScopeEnum.Details)
                {
                    // Matching ignores case and skips entries without Details; copies are added so
                    // the cached entries keep their own Index.
                    _items.AddRange(_allitems.Where(r => r.Details != null && r.Details.ToUpper().Contains(_searchText.ToUpper())).Select(r => new WorkTicketLookupMicro { WorkTicket = r.WorkTicket, Details = r.Details, Index = _items.Count }));
                }
                else
                {
                    _items.AddRange(_allitems.Where(r => r.WorkTicket.ToUpper().Contains(_searchText.ToUpper())).Select(r => new WorkTicketLookupMicro { WorkTicket = r.WorkTicket, Details = r.Details, Index = _items.Count }));
                }

            }

            // An empty local result still triggers one more server page while pages remain.
            if (_items.Count == 0 && _currentPage < _totalPages)
            {
                LoadNextPage();
            }
        }

        #endregion
    }
}
