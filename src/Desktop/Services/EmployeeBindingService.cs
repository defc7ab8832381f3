/*
 * Pages employee records from EmployeeInquiryService into a bindable SmartCollection, 50 at a
 * time, and filters them on the server or, once loading has finished, locally. LoadQueuedPages
 * does the fetching, and a one-slot semaphore lets only one pass fetch at a time. Each pass takes
 * pages while _queuedPages is positive and raises eventDataPageLoaded after each one. LoadNextPage
 * queues one more page, and FilterText restarts paging from page 0 with the new filter. AddItems
 * feeds both the visible list and the unfiltered _allitems that ReloadCollection searches, and the
 * remaining methods are one-shot wrappers that turn exceptions into ErrorDescription.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evtetro.Common;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Interfaces;
using Evtetro.WMS.Desktop.Utilities;


namespace Evtetro.WMS.Desktop.Services
{
	public sealed class EmployeeBindingService 
	{
        const int _pageSize = 50;
        private string _filter = string.Empty;
        /// <summary>
        /// This stays -1 unless the two-argument constructor is given a code, and it is passed
        /// unchanged to every paged request.
        /// </summary>
        private readonly int _tranCode = -1;
        private int _currentPage = 0;
        private readonly EmployeeInquiryService _service = new EmployeeInquiryService();
        /// <summary>
        /// It starts at 2, so the first LoadQueuedPages call fetches up to two pages. Each loaded
        /// page subtracts one, and each LoadNextPage call adds one.
        /// </summary>
        private int _queuedPages = 2;
        private bool _isLoading = false;
        private readonly object Locker = new object();
        private readonly SemaphoreSlim _loadGate = new SemaphoreSlim(1, 1);
        private int _totalPages;
        /// <summary>
        /// A value of -1 means no first page has arrived yet, and LoadQueuedPages uses this to let
        /// the first fetch through before _totalPages is known.
        /// </summary>
        private int _totalCount = -1;
        private string _searchText = string.Empty;
        /// <summary>
        /// Holds every record fetched, with no filter applied, and local filtering searches this
        /// list.
        /// </summary>
        List<Employee> _allitems = new List<Employee>();

        SmartCollection<Employee> _items = new SmartCollection<Employee>();
        public delegate void DataPageLoadedEvent();

        public event DataPageLoadedEvent eventDataPageLoaded;

        public EmployeeBindingService(string filter = null)
            : this(filter, -1)
        {
        }

        public EmployeeBindingService(string filter, int tranCode)
        {
            _filter = filter;
            _tranCode = tranCode;
        }


		public string FilterText 
        {
            get => _searchText;

            set 
            {
                // Setting the same text again does nothing, so repeated bindings don't restart
                // paging.
                if (value != _searchText)
                {
                    _searchText = value;

                    // Local filtering
                    if (IsFinishedLoading)
                    {
                        ReloadCollection();
                        return;
                    }

                    // The search text is a new search or more text has been entered
                    _filter = value;
                    // Resetting to page 0 makes any fetch still in flight fail the stale check in
                    // LoadQueuedPages, and it makes the next fetch recompute the totals.
                    _currentPage = 0;

                    // Runs on the thread pool and clears _items first. The load then waits on
                    // _loadGate, so it starts only after any running pass has ended.
                    Task.Run(async () => {
                        _items.Clear();
                        await LoadQueuedPages();
                    });
                }
            }
        }

        public SmartCollection<Employee> Items => _items;


        public int PageSize => _pageSize;

        public int CurrentPage => _currentPage;

        /// <summary>
        /// Compares the index of the next page to request with _totalPages from the first response.
        /// Before that response both are 0, so this is false.
        /// </summary>
        public bool IsFinishedLoading => _totalPages < _currentPage; // all pages are loaded
        
        public bool IsLoading => _isLoading;

        /// <summary>
        /// This is -1 until the first page reports the server's total.
        /// </summary>
        public int Count => _totalCount;

        public bool ShutDown { get; set; }


        public void LoadNextPage()
        {
            // Nothing is queued before the first page has set _totalPages, because both values
            // start at 0.
            if (_currentPage < _totalPages)
            {
                lock (Locker)
                {
                    _queuedPages++;
                }

                // The returned task isn't awaited, so the caller continues while the pass runs.
                if (!_isLoading)
                {
                    LoadQueuedPages();
                }
            }
        }
        

        public async Task LoadQueuedPages()
        {
            await _loadGate.WaitAsync();
            try
            {
                // Lets the first fetch through while _totalCount is still -1, and later lets
                // fetches through only while pages remain.
                if (_totalCount < 0 || _currentPage < _totalPages)
                {
                    _isLoading = true;

                    do
                    {
                        LogWriterClass.WriteLog("EmployeeBindingService", string.Format("Enter get records currentpage = {0}  total pages = {1}  in queue: {2}", _currentPage, _totalPages, _queuedPages), "None");
                        var watch = System.Diagnostics.Stopwatch.StartNew();

                        var lookup = new Lookup<Employee>();

                        // Filter and page are captured before the await so that the check after it
                        // can tell whether FilterText changed them in the meantime.
                        var filter = _filter;
                        var page = _currentPage;
                        lookup = await _service.GetEmployeeNumberLookupsAsync(filter, page, _pageSize, _tranCode);
                        watch.Stop();

                        LogWriterClass.WriteLog("EmployeeBindingService", $"Time to get {lookup.RecordList.Count} records {watch.ElapsedMilliseconds}", "None");

                        if (ShutDown)
                        {
                            // Leaves at once, and the finally block still releases the gate.
                            return;
                        }

                        // A filter change during the request makes this page stale; the next load starts over.
                        if (filter != _filter || page != _currentPage)
                        {
                            break;
                        }

                        if (_currentPage == 0)
                        {
                            _totalCount = lookup.TotalCount;
                            // Ceiling division: 120 records gives (120 + 49) / 50 = 3 pages, 100
                            // gives 149 / 50 = 2, and 0 gives 0.
                            _totalPages = (_totalCount + _pageSize - 1) / _pageSize;
                        }

                        // The page count advances before the items are added, so CurrentPage
                        // already counts this page when eventDataPageLoaded fires.
                        _currentPage++;
                        _queuedPages--;

                        if (lookup.RecordList.Count > 0)
                        {
                            AddItems(lookup.RecordList);
                        }

                        LogWriterClass.WriteLog("EmployeeBindingService", string.Format("Added {0} records, list size ={1} currentpage = {2} still queued: {3}", 
                            lookup.RecordList.Count,
                            _items.Count,
                            _currentPage,
                            _queuedPages
                            ), "None");

                        if (!ShutDown)
                        {
                            eventDataPageLoaded?.Invoke();
                        }
                    } while (_queuedPages > 0 && _items.Count < _totalCount && !ShutDown);

                    _isLoading = false;
                }
            }
            catch (Exception ex)
            {
                // A failure ends the pass without rethrowing. A fetch that throws leaves
                // _currentPage on that page, so the next load asks for the same page again.
                _isLoading = false;
            }
            finally
            {
                _loadGate.Release();
            }

            // This runs after the gate is released so that LoadNextPage can start a new pass. It
            // keeps fetching while the visible list is still empty and pages remain.
            if (_items.Count == 0 && _currentPage < _totalPages)
            {
                LoadNextPage();
            }
        }

        /// <summary>
        /// A one-shot, unpaged lookup with the current filter that leaves Items and the paging
        /// state untouched.
        /// </summary>
        public async Task<Lookup<Employee>> GetEmployeeLookup()
        {
            var result = new Lookup<Employee>();

            try
            {
                var watch = System.Diagnostics.Stopwatch.StartNew();
               
                result = await _service.GetEmployeeLookupsAsync(_filter);
                watch.Stop();

                LogWriterClass.WriteLog("EmployeeBindingService.GetEmployeeLookup", $"Time to get {result.RecordList.Count} records {watch.ElapsedMilliseconds}", "None");
            }
            catch (Exception ex)
            {
                result.ErrorDescription = ex.Message;
            }

            return result;
        }


        public async Task<Lookup<DepartmentLookup>> GetDepartmentLookupItems()
        {
            var result = new Lookup<DepartmentLookup>();

            try
            {
                var watch = System.Diagnostics.Stopwatch.StartNew();
               
                result = await _service.GetDepartmentLookupItems(_filter);
                watch.Stop();

                LogWriterClass.WriteLog("EmployeeBindingService.GetDepartmentLookupItems", $"Time to get {result.RecordList.Count} records {watch.ElapsedMilliseconds}", "None");
            }
            catch (Exception ex)
            {
                result.ErrorDescription = ex.Message;
            }

            return result;
        }


        /// <summary>
        /// Passes the code straight to the inquiry service. If that call throws, the message goes
        /// on the fresh empty ResponseSet.
        /// </summary>
        public async Task<ResponseSet> ValidateDepartment(string miscellaneousCode)
        {
            var result = new ResponseSet();

            try
            {
                result = await _service.ValidateDepartment(miscellaneousCode);

            }
            catch (Exception ex)
            {
                result.ErrorDescription = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Two records count as the same when their ToString text matches. Each list is checked on
        /// its own, so every new record costs a scan of both lists, and a record already in
        /// _allitems can still be added back to a cleared _items.
        /// </summary>
        void AddItems(List<Employee> items)
        {
            if (items.Count > 0)
            {
                foreach (var item in items)
                {
                    if (_items.All(i => i.ToString () != item.ToString()))
                    {
                        _items.Add(item);
                    }

                    if (_allitems.All(i => i.ToString () != item.ToString()))
                    {
                        _allitems.Add (item);  // add them to non filtered list
                    }
                }
            }
        }

        /// <summary>
        /// Has no await, so it runs to completion synchronously. Items becomes the records of
        /// _allitems whose text contains the search text, and if none match while pages remain,
        /// one more page is requested.
        /// </summary>
        async Task ReloadCollection()
        {
            _items.Clear();

            // A case-insensitive substring match on the ToString text. An empty search text
            // matches every record, because every string contains the empty string.
            _items.AddRange(_allitems.Where(i => i.ToString().ToUpper().Contains(_searchText.NullToEmptyString().ToUpper())));

            if (_items.Count == 0 && _currentPage < _totalPages)
            {
                LoadNextPage();
            }
        }
	}


}
