/*
 * Fetches the item lists shown on review screens and caches the latest result in
 * ReviewItemsRepository. The four public methods run the same steps and differ only in the URL
 * builder and its arguments: an optional cache reset, a cache hit returning a copy, then either
 * the offline mapper when the app is not in live mode or a REST call. After a fetch, each item
 * gets a fresh GUID in ID and a DetailKey-descending copy is stored. Because all four share one
 * cache, calling one without reset returns whatever another method stored last.
 */
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Serialization.Json;
using Evtetro.Common;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Repositories;
using Evtetro.WMS.Desktop.Services.ReviewItemsService;
using Evtetro.WMS.Sync.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using XLabs.Ioc;
namespace Evtetro.WMS.Desktop.Services.ReviewItemsService
{
    public class ReviewItemService : RestSharpServiceBase
    {
        /// <summary>
        /// With reset=true the cache is emptied and a fetch always follows; with reset=false cached
        /// items are returned if any exist. Failures are logged and yield the list held at that
        /// point rather than an exception.
        /// </summary>
        public async Task<IList<DelItemLookupFull>> GetItemsAsync(bool reset,string warehouse,ExtensionMethod.TransactionCode code,string orderNo)
        {
            List<DelItemLookupFull> collections = new List<DelItemLookupFull>();
            if (reset)
            {
                // The cache gets this same empty list, so the early return below is skipped and
                // stale items are gone even if the fetch then fails.
                ReviewItemsRepository.Items = collections;
            }

            // A cache hit returns a copy, so changes to the returned list don't affect the cache,
            // though the item objects are shared.
            if (!reset && ReviewItemsRepository.Items.Any())
            {
                return ReviewItemsRepository.Items.ToList();
            }
            
         
            // The URL includes the current user's code, which only affects fresh fetches; a cached
            // result is returned whichever user loaded it.
            var urlProvider = new ReviewItemUrlBuilder(BaseAddress,warehouse,DeviceSettings.CurrentUser.UserCode,code,orderNo);
            // Sets TIMEOUT_MS to 50000 before any request is made, in either mode.
            TIMEOUT_MS = 50000;
            try
            {

                #region OffFast 100
                // Outside live mode the request URI goes to the offline mapper instead of the
                // network, and the method returns from this branch without reaching the REST call.
                if (!DesktopClient.AppHeaderModel.IsLiveMode)
                {
                    collections = await Resolver.Resolve<IOffline100Mapper>().MapRequestAsync<List<DelItemLookupFull>>(urlProvider.GetUri());
                    // ToList forces the lazy Select so each item's ID is actually set; without it
                    // the lambda would never run. Every fetch issues new IDs, so IDs differ
                    // between fetches of the same items.
                    collections.Select(l => { l.ID = Guid.NewGuid().ToString(); return l; }).ToList(); //gera um id unico

                    // An empty result leaves the cache as it was, which after a reset is the empty
                    // list.
                    if (collections.Any())
                    {
                        // The cache holds a sorted copy while the returned list keeps source
                        // order: DetailKey values 1, 3, 2 come back as 1, 3, 2 now, but as 3, 2, 1
                        // from a later cache hit.
                        ReviewItemsRepository.Items = collections.OrderByDescending(l => l.DetailKey).ToList();
                    }

                    return collections;
                }
                #endregion                

                var response = await GetResponseAsync(urlProvider);

                // Any status other than Completed, or null content, skips to returning the empty
                // list without touching the cache; a Completed response with an HTTP error code
                // still reaches deserialization.
                if (response.ResponseStatus == ResponseStatus.Completed && response.Content != null)
                {
                    // The body is read as a Lookup wrapper and only its RecordList is kept.
                    var tmpCollections = new JsonDeserializer().Deserialize<Lookup<DelItemLookupFull>>(response);
                    // A null wrapper, a null RecordList or an empty RecordList all leave
                    // collections as the empty list.
                    if (tmpCollections != null && tmpCollections.RecordList != null && tmpCollections.RecordList.Any())
                    {
                        collections = tmpCollections.RecordList;

                        collections.Select(l => { l.ID = Guid.NewGuid().ToString(); return l; }).ToList(); //gera um id unico

                        if (collections.Any())
                        {
                            ReviewItemsRepository.Items = collections.OrderByDescending(l => l.DetailKey).ToList();
                        }
    
                    }

                }

                return collections;
            }
            catch (Exception ex)
            {
                // The exception is swallowed after logging, so callers can't tell a failure from
                // an empty result.
                Evtetro.Common.LogWriterClass.WriteErrorLog("ReviewItemService", ex, "@ GetItemsAsync");
            }

            return collections;
        }

        /// <summary>
        /// Same cache and fetch steps as GetItemsAsync, but the URL carries requireCountPalletItems
        /// instead of an order number.
        /// </summary>
        public async Task<IList<DelItemLookupFull>> GetPalletItemsAsync(bool reset,string warehouse, ExtensionMethod.TransactionCode code,bool requireCountPalletItems)
        {
            List<DelItemLookupFull> collections = new List<DelItemLookupFull>();
            if (reset)
            {
                // The cache is shared, so a reset here also clears items stored by the other
                // methods.
                ReviewItemsRepository.Items = collections;
            }

            // Without reset, a list cached by another method, such as GetItemsAsync, is returned
            // here as pallet items and no fetch is made.
            if (!reset && ReviewItemsRepository.Items.Any())
            {
                return ReviewItemsRepository.Items.ToList();
            }

            var urlProvider = new ReviewPalletItemUrlBuilder(BaseAddress, warehouse, DeviceSettings.CurrentUser.UserCode, code,requireCountPalletItems);
            TIMEOUT_MS = 50000;
            try
            {

                #region OffFast 100
                if (!DesktopClient.AppHeaderModel.IsLiveMode)
                {
                    collections = await Resolver.Resolve<IOffline100Mapper>().MapRequestAsync<List<DelItemLookupFull>>(urlProvider.GetUri());
                    collections.Select(l => { l.ID = Guid.NewGuid().ToString(); return l; }).ToList(); //gera um id unico

                    if (collections.Any())
                    {
                        ReviewItemsRepository.Items = collections.OrderByDescending(l => l.DetailKey).ToList();
                    }

                    return collections;
                }
                #endregion

                var response = await GetResponseAsync(urlProvider);

                if (response.ResponseStatus == ResponseStatus.Completed && response.Content != null)
                {
                    var tmpCollections = new JsonDeserializer().Deserialize<Lookup<DelItemLookupFull>>(response);
                    if (tmpCollections != null && tmpCollections.RecordList != null && tmpCollections.RecordList.Any())
                    {
                        collections = tmpCollections.RecordList;

                        collections.Select(l => { l.ID = Guid.NewGuid().ToString(); return l; }).ToList(); //gera um id unico

                        if (collections.Any())
                        {
                            ReviewItemsRepository.Items = collections.OrderByDescending(l => l.DetailKey).ToList();
                        }

                    }

                }

                return collections;
            }
            catch (Exception ex)
            {
                Evtetro.Common.LogWriterClass.WriteErrorLog("ReviewItemService", ex, "@ GetItemsAsync");
            }

            return collections;
        }

        /// <summary>
        /// Same flow with the work ticket in the URL; a cached list is returned whichever work
        /// ticket it was loaded for.
        /// </summary>
        public async Task<IList<DelItemLookupFull>> GetPartsUsageItemsAsync(bool reset, string warehouse, ExtensionMethod.TransactionCode code, string workTicket)
        {
            List<DelItemLookupFull> collections = new List<DelItemLookupFull>();
            if (reset)
            {
                ReviewItemsRepository.Items = collections;
            }

            if (!reset && ReviewItemsRepository.Items.Any())
            {
                return ReviewItemsRepository.Items.ToList();
            }

            var urlProvider = new ReviewPartsUsageItemUrlBuilder(BaseAddress, warehouse, DeviceSettings.CurrentUser.UserCode, code, workTicket);
            TIMEOUT_MS = 50000;
            try
            {

                #region OffFast 100
                if (!DesktopClient.AppHeaderModel.IsLiveMode)
                {
                    // The offline mapper is resolved from the container on each call rather than
                    // held by the service.
                    collections = await Resolver.Resolve<IOffline100Mapper>().MapRequestAsync<List<DelItemLookupFull>>(urlProvider.GetUri());
                    collections.Select(l => { l.ID = Guid.NewGuid().ToString(); return l; }).ToList(); //gera um id unico

                    if (collections.Any())
                    {
                        ReviewItemsRepository.Items = collections.OrderByDescending(l => l.DetailKey).ToList();
                    }

                    return collections;
                }
                #endregion

                var response = await GetResponseAsync(urlProvider);

                if (response.ResponseStatus == ResponseStatus.Completed && response.Content != null)
                {
                    var tmpCollections = new JsonDeserializer().Deserialize<Lookup<DelItemLookupFull>>(response);
                    if (tmpCollections != null && tmpCollections.RecordList != null && tmpCollections.RecordList.Any())
                    {
                        collections = tmpCollections.RecordList;

                        collections.Select(l => { l.ID = Guid.NewGuid().ToString(); return l; }).ToList(); //gera um id unico

                        if (collections.Any())
                        {
                            ReviewItemsRepository.Items = collections.OrderByDescending(l => l.DetailKey).ToList();
                        }

                    }

                }

                return collections;
            }
            catch (Exception ex)
            {
                Evtetro.Common.LogWriterClass.WriteErrorLog("ReviewItemService", ex, "@ GetPartsUsageItemsAsync");
            }

            return collections;
        }

        /// <summary>
        /// Same flow with only the warehouse and current user in the URL; no transaction code or
        /// order filter is passed.
        /// </summary>
        public async Task<IList<DelItemLookupFull>> GetMakeToStockWorkTicketAsync(bool reset, string warehouse)
        {
            List<DelItemLookupFull> collections = new List<DelItemLookupFull>();
            if (reset)
            {
                ReviewItemsRepository.Items = collections;
            }

            if (!reset && ReviewItemsRepository.Items.Any())
            {
                return ReviewItemsRepository.Items.ToList();
            }

            var urlProvider = new ReviewMakeToStockUrlBuilder(BaseAddress, warehouse, DeviceSettings.CurrentUser.UserCode);
            TIMEOUT_MS = 50000;
            try
            {

                #region OffFast 100
                if (!DesktopClient.AppHeaderModel.IsLiveMode)
                {
                    collections = await Resolver.Resolve<IOffline100Mapper>().MapRequestAsync<List<DelItemLookupFull>>(urlProvider.GetUri());
                    collections.Select(l => { l.ID = Guid.NewGuid().ToString(); return l; }).ToList(); //gera um id unico

                    if (collections.Any())
                    {
                        ReviewItemsRepository.Items = collections.OrderByDescending(l => l.DetailKey).ToList();
                    }

                    return collections;
                }
                #endregion

                var response = await GetResponseAsync(urlProvider);

                if (response.ResponseStatus == ResponseStatus.Completed && response.Content != null)
                {
                    var tmpCollections = new JsonDeserializer().Deserialize<Lookup<DelItemLookupFull>>(response);
                    if (tmpCollections != null && tmpCollections.RecordList != null && tmpCollections.RecordList.Any())
                    {
                        collections = tmpCollections.RecordList;

                        collections.Select(l => { l.ID = Guid.NewGuid().ToString(); return l; }).ToList(); //gera um id unico

                        if (collections.Any())
                        {
                            ReviewItemsRepository.Items = collections.OrderByDescending(l => l.DetailKey).ToList();
                        }

                    }

                }

                return collections;
            }
            catch (Exception ex)
            {
                Evtetro.Common.LogWriterClass.WriteErrorLog("ReviewItemService", ex, "@ GetMakeToStockWorkTicketAsync");
            }

            // Reached only after a caught exception, returning whatever collections held at that
            // moment.
            return collections;
        }

    }
}
