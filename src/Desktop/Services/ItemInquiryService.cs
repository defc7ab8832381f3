/*
 * Talks to the warehouse REST service for item inquiry lines and several paged item lookups,
 * deserializing responses with RestSharp into Lookup results. Inquiry lines are fetched either
 * through the base class's LoadAllPages with callbacks or by the GetItemInquiryLines loop.
 * GetItemsInBackground uses that loop to fill ItemInquiryRepository for the current company and
 * warehouse. IsLoadingItems and DeviceSettings.IsLoadingItemInquiry are shared flags raised before
 * a load starts, and GetItemsInBackground clears IsLoadingItems once its items are stored. Item
 * lookups go through the offline mapper when the app header is not in live mode, and through HTTP
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Repositories;
using Evtetro.WMS.Desktop.Utilities;
using Evtetro.WMS.Sync.Services;
using XLabs.Ioc;

namespace Evtetro.WMS.Desktop.Services
{
    public  class ItemInquiryService : RestSharpPagedService<ItemInquiryLine>
    {
        /// <summary>
        /// Guard flag: while it is true, GetItemsInBackground returns at once, so a second
        /// background load is not started on top of one in progress.
        /// </summary>
        private bool _isLoadingItems;
        /// <summary>
        /// Page size requested by the callback-based loader. GetItemInquiryLines instead uses
        /// whatever size its caller passes.
        /// </summary>
        private const int PAGE_SIZE = 500;
        private IOffline100Mapper _mapper;

        public ItemInquiryService() 
        {
            // Resolved once from the XLabs container and used by GetItemLookupsAsync for requests
            // made when not in live mode.
            _mapper = XLabs.Ioc.Resolver.Resolve<IOffline100Mapper>();
            
        }

        public bool IsLoadingItems
        {
            get => _isLoadingItems;
            set => _isLoadingItems = value;
        }

    

        /// <summary>
        /// Gives each line a fresh GUID as its ID. The ToList call forces the Select to run, so the
        /// assignments actually happen, and the projected list itself is discarded. Because IDs are
        /// random, the same line fetched twice gets two different IDs.
        /// </summary>
        protected override void ProcItems(IEnumerable<ItemInquiryLine> items)
        {
            //needs to be overridden cause we don't use the ID def here
            items.Select(i =>
            {
                i.ID = Guid.NewGuid().ToString();
                return i;
            }).ToList();
        }

        

        public void StartGetItemsInquiryLinesAsync(string warehouseCode, string itemCode, string binLocation, string lotSerialNo, Action<List<ItemInquiryLine>> success, 
            Action<Exception> error)
        {
            // Always starts at page 0 with PAGE_SIZE. The blank-filter overload below reuses this
            // path.
            var url = new ItemInquiryLinesUrlBuilder(BaseAddress, CompanyCode, warehouseCode,itemCode,binLocation,lotSerialNo, 0, PAGE_SIZE);
            IsLoadingItems = true;

            // The loading indicator is raised only when the repository holds no inquiry lines for
            // this company yet, so a refresh of an already populated company does not raise it.
            DeviceSettings.IsLoadingItemInquiry = !ItemInquiryRepository.Items.Any(i => i.CompanyCode == CompanyCode);

            // LoadAllPages comes from the base paged service and reports through either the
            // success or the error callback.
            LoadAllPages(url, success, error);
            
        }

        public void StartGetItemsInquiryLinesAsync(Action<List<ItemInquiryLine>> success, Action<Exception> error)
        {            
            StartGetItemsInquiryLinesAsync("", "", "", "", success, error);          
        }

        public async Task<Lookup<ItemLookup>> GetItemLookupsAsync(string warehouse, string filter, int currentPage, int pageSize, int tranCode = -1, string filterField = "", bool excludeNegQtyOnHand = false, string binCode = "")
        {            
            var items = new List<ItemLookup>();
            var list = new Lookup<ItemLookup>() { RecordList = items };
            var bUseFreeze = false;
            var url = new PagedItemLookupUrlBuilder(BaseAddress, DeviceSettings.CurrentCompanyCode, warehouse, filter, pageSize, currentPage, tranCode, excludeNegQtyOnHand, binCode);
            // Offline branch: the same URI is handed to the mapper, and its result is returned as
            // is. It skips the ID and warehouse rewrite done for live responses below.
            if (!DesktopClient.AppHeaderModel.IsLiveMode)
            {
                if (bUseFreeze)
                {
                    var itemsFrz = await _mapper.MapRequestAsync<Lookup<FreezeItem>>(url.GetUri(), null).ConfigureAwait(false);
                    list.RecordList = itemsFrz.RecordList
                        .Select(i => new ItemLookup
                        {
                            CompanyCode = i.CompanyCode,
                            ItemCode = i.ItemCode,
                            ItemDescription = i.ItemCodeDesc,
                            ID = string.Format("{0}|{1}", i.ItemCode, i.CompanyCode),
                            Valuation = i.Valuation
                        }).ToList();
                    list.TotalCount = itemsFrz.TotalCount;
                    return list;
                }
                return await _mapper.MapRequestAsync<Lookup<ItemLookup>>(url.GetUri(), null).ConfigureAwait(false);
            }

            // Raises the base service timeout to 50 seconds before the request is sent.
            TIMEOUT_MS = 50000;
            var response = await GetResponseAsync(url);
            // A failed or empty response yields the empty list created above rather than an
            // exception.
            if (response.ResponseStatus != RestSharp.ResponseStatus.Completed || response.Content == null) return list;
            var json = new RestSharp.Serialization.Json.JsonDeserializer();
            if (bUseFreeze)
            {
                var itemsFrz = json.Deserialize<ResultsSet<FreezeItem>>(response);

                list.RecordList = itemsFrz.RecordList
                    .Select(i => new ItemLookup
                    {
                        CompanyCode = i.CompanyCode,
                        ItemCode = i.ItemCode,
                        ItemDescription = i.ItemCodeDesc,
                        ID = string.Format("{0}|{1}", i.ItemCode, i.CompanyCode),
                        Valuation = i.Valuation
                    }).ToList();
                list.TotalCount = itemsFrz.TotalRecords;

            }
            else
            {

                list = json.Deserialize<Lookup<ItemLookup>>(response);

                // For transaction code 14, inactive items are dropped after deserialization. This
                // runs before the count check, so a page holding only inactive items comes back
                // empty.
                if (tranCode == 14)
                {
                    list.RecordList.RemoveAll(r => r.InactiveItem);
                }

            }

            if (list.RecordList.Count > 0)
            {
                items = list.RecordList;
                // Rewrites the ID to a composite key of item, warehouse and company. For example,
                // item "A100" in warehouse "01" for company "ABC" gives "A100||01||ABC". The same
                // company and warehouse are stamped on the record so the key fields agree, and
                // ToList forces these in-place changes to run.
                items.Select(i => { i.ID = string.Format("{0}||{1}||{2}", i.ItemCode, warehouse, DeviceSettings.CurrentCompanyCode);
                    i.CompanyCode = DeviceSettings.CurrentCompanyCode;
                    i.WarehouseCode = warehouse; //used for primary key
                    return i;
                }).ToList();
            }
            return list;
        }

        public async Task<Lookup<ItemInquiryLine>> GetItemInquiryLines(string warehouseCode, string itemCode, string binLocation, string lotSerialNo, int currentPage = 0, int pageSize=-1)
        {
            var list = new Lookup<ItemInquiryLine> { RecordList = new List<ItemInquiryLine>() };
            

            var totalPages = 1; // you must have a min of 1 page

            //paged calls
            var loadAllPages = currentPage < totalPages;
            // The loop starts only when the requested page is below the initial single page. A
            // caller passing currentPage 1 or more therefore gets an empty list without any
            // request being made.
            while (loadAllPages)
            {
                var url = new ItemInquiryLinesUrlBuilder(BaseAddress, CompanyCode, warehouseCode, itemCode, binLocation, lotSerialNo, currentPage, pageSize);
                TIMEOUT_MS = 50000;
                var response = await GetResponseAsync(url);
                // A failed page ends the loop and returns the lines gathered from earlier pages,
                // so the caller can receive a partial result with no error set.
                if (response.ResponseStatus != RestSharp.ResponseStatus.Completed || response.Content == null) return list;

                var json = new RestSharp.Serialization.Json.JsonDeserializer();
                var resultsSet = json.Deserialize<ResultsSet<ItemInquiryLine>>(response);
                // This is overwritten on every page, so only the last page's error string
                // survives.
                list.ErrorDescription = resultsSet.Status.errorString;
                //if it's a null list, then we are done here
                if (resultsSet.RecordList != null && resultsSet.RecordList.Count > 0)
                {
                    //because we don't put id in db, give it a guid
                    resultsSet.RecordList.Select(i =>
                    {
                        i.ID = Guid.NewGuid().ToString();
                        return i;
                    }).ToList();

                    list.RecordList.AddRange(resultsSet.RecordList);

                }

                //if there are no pages, then don't continue
                if (pageSize > -1)
                {
                    // With a page size of zero or more, paging follows the server's reported
                    // TotalPages and CurrentPageNumber. The loop continues while the reported page
                    // is below the reported total.
                    totalPages = resultsSet.TotalPages;
                    currentPage = resultsSet.CurrentPageNumber;
                }               

                // With a negative page size, the loop stops after the first request. For example,
                // with pageSize -1 and currentPage 0 there is one call; then currentPage becomes
                // totalPages, still 1, and 1 < 1 is false.
                if (pageSize < 0)
                    currentPage = totalPages;

                loadAllPages = currentPage < totalPages;
            }
            return list;

        }

        /// <summary>
        /// Live-only lookup against the parts usage inventory endpoint. Unlike GetItemLookupsAsync,
        /// it has no offline branch and leaves the server's IDs untouched.
        /// </summary>
        public async Task<Lookup<ItemLookup>> Get_PUS_InventoryItemLookupsAsync(string filter, int currentPage, int pageSize, string filterField = "", bool excludeNegQtyOnHand = false)
        {
            var items = new List<ItemLookup>();
            var list = new Lookup<ItemLookup>() { RecordList = items };
            var bUseFreeze = false;
            var url = new PagedPUSInventoryItemLookupUrlBuilder(BaseAddress, DeviceSettings.CurrentCompanyCode, filter, pageSize, currentPage, excludeNegQtyOnHand);
           
            TIMEOUT_MS = 50000;
            var response = await GetResponseAsync(url);
            if (response.ResponseStatus != RestSharp.ResponseStatus.Completed || response.Content == null) return list;
            var json = new RestSharp.Serialization.Json.JsonDeserializer();
            if (bUseFreeze)
            {
                var itemsFrz = json.Deserialize<ResultsSet<FreezeItem>>(response);

                list.RecordList = itemsFrz.RecordList
                    .Select(i => new ItemLookup
                    {
                        CompanyCode = i.CompanyCode,
                        ItemCode = i.ItemCode,
                        ItemDescription = i.ItemCodeDesc,
                        ID = string.Format("{0}|{1}", i.ItemCode, i.CompanyCode),
                        Valuation = i.Valuation
                    }).ToList();
                list.TotalCount = itemsFrz.TotalRecords;

            }
            else
            {
                list = json.Deserialize<Lookup<ItemLookup>>(response);
            }

            if (list.RecordList.Count > 0)
            {
                items = list.RecordList;
            }
            return list;
        }

        /// <summary>
        /// Uses the same request, timeout and failure handling as the parts usage lookup, aimed at
        /// the parent item endpoint.
        /// </summary>
        public async Task<Lookup<ItemLookup>> ParentItemLookupsAsync(string filter, int currentPage, int pageSize)
        {
            var items = new List<ItemLookup>();
            var list = new Lookup<ItemLookup>() { RecordList = items };
            var bUseFreeze = false;
            var url = new PagedParentItemLookupUrlBuilder(BaseAddress, DeviceSettings.CurrentCompanyCode, filter, pageSize, currentPage);

            TIMEOUT_MS = 50000;
            var response = await GetResponseAsync(url);
            if (response.ResponseStatus != RestSharp.ResponseStatus.Completed || response.Content == null) return list;
            var json = new RestSharp.Serialization.Json.JsonDeserializer();
            if (bUseFreeze)
            {
                var itemsFrz = json.Deserialize<ResultsSet<FreezeItem>>(response);

                list.RecordList = itemsFrz.RecordList
                    .Select(i => new ItemLookup
                    {
                        CompanyCode = i.CompanyCode,
                        ItemCode = i.ItemCode,
                        ItemDescription = i.ItemCodeDesc,
                        ID = string.Format("{0}|{1}", i.ItemCode, i.CompanyCode),
                        Valuation = i.Valuation
                    }).ToList();
                list.TotalCount = itemsFrz.TotalRecords;

            }
            else
            {
                list = json.Deserialize<Lookup<ItemLookup>>(response);
            }

            if (list.RecordList.Count > 0)
            {
                items = list.RecordList;
            }
            return list;
        }

        public async Task GetItemsInBackground(bool showWarning = false)
        {
            //dont allow this to be run concurrently and don't run if there is no need
            if (IsLoadingItems) return;

            // Skips the load when the repository already has some line for the current company and
            // some line for the current warehouse. The two checks are independent, so different
            // records may satisfy them.
            if (ItemInquiryRepository.Items.Any(i => i.CompanyCode == DeviceSettings.CurrentCompanyCode)
                && ItemInquiryRepository.Items.Any(i => i.WarehouseCode == DeviceSettings.CurrentWarehouseCode))
                return;

            IsLoadingItems = true;
            DeviceSettings.IsLoadingItemInquiry = true;
            // Requests all lines for the current warehouse with no other filters and page size -1,
            // which makes GetItemInquiryLines issue a single request.
            var list = await GetItemInquiryLines(DeviceSettings.CurrentWarehouseCode,"","","", 0, -1);
            // The server's error text is shown only when the caller asks for it; the lines are
            // stored either way.
            if (showWarning && !string.IsNullOrEmpty(list.ErrorDescription))
            {
                 await DesktopClient.ShowMessageBoxAsync("Server Message",
                    $"The server returned this message while getting the items:\n{list.ErrorDescription}", false, false, false);
            }
            // Appends rather than replaces. The early return above is what keeps an already
            // populated company and warehouse from being loaded twice.
            ItemInquiryRepository.Items.AddRange(list.RecordList.ToList());
            IsLoadingItems = false;
        }

        
    }


}
