/*
 * Loads sales order lookups from SalesOrderInqueryService in pages of 50 into a bindable
 * SmartCollection, and keeps a separate cache of every record received. LoadNextPage adds a page
 * to the queue and starts LoadQueuedPages if no load is running. LoadQueuedPages, guarded by a
 * one-slot semaphore, fetches pages until the queue is empty or every record is in, learns the
 * totals from page 0, and raises eventDataPageLoaded after each page. Setting FilterText either
 * filters the cache locally or restarts server paging with the new text. GetSalesOrderLookup is a
 * separate one-shot fetch using the constructor filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evtetro.Common;
using Evtetro.WMS.Desktop.DataAccess;
using System.Diagnostics;

namespace Evtetro.WMS.Desktop.Services
{
    public sealed class SalesOrderBindingService
    {
        public delegate void DataPageLoadedEvent();

        public event DataPageLoadedEvent eventDataPageLoaded;
        private const int pageSize = 50;
        private int currentPage = 0;
        private bool isLoading = false;
        private string filter = string.Empty;
        private readonly int tranCode = -1;
        int totalPages = 0;
        readonly SalesOrderInqueryService service = new SalesOrderInqueryService();
      /// <summary>
      /// Starting at 2 lets the first LoadQueuedPages call fetch up to two pages before the loop
      /// stops on an empty queue.
      /// </summary>
      int queuedPages =2;

       readonly object Locker = new object();

        /// <summary>
        /// Only one LoadQueuedPages loop runs at a time, because later callers wait here until the
        /// current run releases the gate.
        /// </summary>
        private readonly SemaphoreSlim loadGate = new SemaphoreSlim(1, 1);

        /// <summary>
        /// A value of -1 means the total is still unknown, and LoadQueuedPages fetches the first
        /// page in that case even though totalPages is 0.
        /// </summary>
        int totalCount = -1;
        

        public SalesOrderBindingService(string filter)
            : this(filter, -1)
        {
            
        }

        public SalesOrderBindingService(string filter, int tranCode) 
        {
     
            this.filter = filter;
            this.tranCode = tranCode;

        }



        string searchText = string.Empty;
        public string FilterText
        {
            get
            {
                return searchText;
            }
            set
            {

                if (value != searchText)
                {
                    
                    searchText = value;
                    // IsFinishedLoading true means the filter is applied in memory to allitems;
                    // otherwise the server filter changes and paging restarts at page 0.
                    if (IsFinishedLoading)
                    {
                        ReloadCollection();
                    }
                    else
                    {
                        // A loop still awaiting a page under the old filter sees pageFilter differ
                        // from filter and breaks, so that stale page is not added.
                        filter = value;
                        currentPage = 0;
                        allitems.Clear();
                        Task.Run(async () =>
                        {
                            _items.Clear();
                            await LoadQueuedPages();
                        });

                    }
                }
            }
        }
        List<SOLookupMicro> allitems = new List<SOLookupMicro>();

        SmartCollection<SOLookupMicro> _items = new SmartCollection<SOLookupMicro>();
   

        public SmartCollection<SOLookupMicro> Items
        {
            get
            {
                return _items;
            }
        }

        public int PageSize
        {
            get
            {
                return pageSize;
            }
        }

        public int CurrentPage
        {
            get
            {
                return currentPage;
            }
        }

        public bool IsFinishedLoading
        {
            get
            {
                // This is true only once currentPage is greater than totalPages, so with
                // totalPages 3 it needs currentPage 4.
                return totalPages < currentPage;
            }
        }

        public bool IsLoading
        {
            get
            {
                return this.isLoading;
            }
        }
        
        public int Count
        {
            get
            {
                return totalCount;
            }
        }

        public bool ShutDown { get; set;}

        public void LoadNextPage()
        {
            // Before the first page arrives totalPages is 0, so this call queues nothing.
            if (currentPage < totalPages)
            {
                lock (Locker)
                {
                    queuedPages++;
                }
                if (!this.isLoading)
                    LoadQueuedPages();
            }


        }

        public async Task LoadQueuedPages()
        {
            await loadGate.WaitAsync();
            try {
                if (totalCount < 0 || currentPage < totalPages) {
                    this.isLoading = true;
                    do {

                        LogWriterClass.WriteLog("SalesOrderBindingService", string.Format("Enter get records currentpage = {0}  total pages = {1}  in queue: {2}", currentPage, totalPages, queuedPages), "None");
                        Stopwatch stopWatch = Stopwatch.StartNew();
                        Lookup<SOLookupMicro> gridLookup = new Lookup<SOLookupMicro>();

                        // The filter is captured before the await so a change made during the
                        // fetch can be detected afterwards.
                        string pageFilter = filter;
                        gridLookup = await service.GetSalesOrderLookupAsync(pageFilter, currentPage, pageSize);
                        stopWatch.Stop();
                        LogWriterClass.WriteLog("SalesOrderBindingService", string.Format("Time to get {0} records {1}", gridLookup.RecordList.Count, stopWatch.ElapsedMilliseconds), "None");
						if (ShutDown) {
							return;
						}
						if (pageFilter != filter) {
							break;
						}
						// Totals come only from page 0, and the division rounds up: 120 records
						// give (120 + 49) / 50 = 3 pages.
						if (currentPage == 0) {
							totalCount = gridLookup.TotalCount;
							totalPages = (totalCount + pageSize - 1) / pageSize ;
                        }
                        currentPage++;
                        // Each fetched page uses up one queued request, even when it added no new
                        // items.
                        queuedPages--;
						if (gridLookup.RecordList.Count > 0)
							AddItems(gridLookup.RecordList);
						LogWriterClass.WriteLog("SalesOrderBindingService", string.Format("Added {0} records, list size ={1} currentpage = {2} still queued: {3}", gridLookup.RecordList.Count, _items.Count, currentPage, queuedPages), "None");

						if (!ShutDown && eventDataPageLoaded != null) {
							eventDataPageLoaded();
						}
					} while (queuedPages > 0 && _items.Count < totalCount && ShutDown == false);
					this.isLoading = false;
				}
			} catch (Exception) {
				isLoading = false;
			} finally {
				loadGate.Release();
			}

			// If the collection is still empty, for example because every record was a duplicate,
			// another page is requested while pages remain.
			if (_items.Count == 0 && currentPage < totalPages) {
				LoadNextPage();
			}
        }

        private void AddItems(List<SOLookupMicro> items)
        {
            if (items.Count > 0)
            {
                
                foreach (SOLookupMicro item in items)
                {

                   
                    // Duplicates are checked by SONumber with a linear scan, separately for the
                    // visible list and the cache.
                    if (_items.All(i => i.SONumber != item.SONumber))
                    {
                        _items.Add(item);
                    }
                    if (allitems.All(i => i.SONumber != item.SONumber))
                    {
                        allitems.Add(item);
                    }
                }
                
            }
        }
    

        private async Task ReloadCollection()
        {
            _items.Clear();
            // The match is a case-insensitive substring test on SONumber, with nulls on either
            // side treated as empty strings.
            _items.AddRange(allitems.Where(i => i.SONumber.NullToEmptyString().ToUpper().Contains(searchText.NullToEmptyString().ToUpper())));
						if (_items.Count == 0 && currentPage < totalPages) {
							LoadNextPage();
						}
        }

        public async Task<Lookup<SOLookupMicro>> GetSalesOrderLookup()
        {
            Lookup<SOLookupMicro> gridLookup = new Lookup<SOLookupMicro>();
            try
            {
                Stopwatch stopWatch = Stopwatch.StartNew();

                gridLookup = await service.GetSalesOrderLookupsAsync(filter);
                stopWatch.Stop();
                LogWriterClass.WriteLog("SalesOrderBindingService.GetSalesOrderLookup", string.Format("Time to get {0} records {1}", gridLookup.RecordList.Count, stopWatch.ElapsedMilliseconds), "None");
            }
            catch (Exception ex)
            {
                // Failures come back in ErrorDescription on an empty lookup instead of being
                // thrown.
                gridLookup.ErrorDescription = ex.Message;
            }
            return gridLookup;

        }

    }
}
