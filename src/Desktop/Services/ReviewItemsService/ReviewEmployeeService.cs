/*
 * Loads the employee lookup list for a transaction code and caches it in
 * ReviewEmployeeRepository.Employees. A non-empty cache is returned as a copy unless reset is
 * true, which empties the cache first. Offline, the request URI goes to IOffline100Mapper; live,
 * the response is deserialized as Lookup<DelEmployeeLookup>. Each fetched item gets a new Guid
 * string as ID. Exceptions are logged, and the list gathered so far, often empty, is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RestSharp;
using RestSharp.Serialization.Json;
using Evtetro.Common;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Repositories;
using Evtetro.WMS.Sync.Services;
using XLabs.Ioc;

namespace Evtetro.WMS.Desktop.Services.ReviewItemsService
{
    public class ReviewEmployeeService : RestSharpServiceBase
    {
        public async Task<IList<DelEmployeeLookup>> GetEmployeesAsync(bool reset, ExtensionMethod.TransactionCode code)
        {
            var items = new List<DelEmployeeLookup>();

            if (reset)
                ReviewEmployeeRepository.Employees = items;

            // ToList hands back a copy, so callers cannot change the cached list itself.
            if (!reset && ReviewEmployeeRepository.Employees.Any())
                return ReviewEmployeeRepository.Employees.ToList();

            var builder = new ReviewEmployeeUrlBuilder(BaseAddress, DeviceSettings.CurrentUser.UserCode, code);
            this.TIMEOUT_MS = 50000;

            try
            {
                if (!DesktopClient.AppHeaderModel.IsLiveMode)
                {
                    items = await Resolver.Resolve<IOffline100Mapper>().MapRequestAsync<List<DelEmployeeLookup>>(builder.GetUri());
                    // ToList forces the lambda to run for each item; the list it produces is
                    // discarded.
                    items.Select((l) => { l.ID = Guid.NewGuid().ToString(); return l; }).ToList();
                    // The cache is sorted by DetailKey descending, but the caller gets items in
                    // the order they were mapped.
                    if (items.Any()) ReviewEmployeeRepository.Employees = items.OrderByDescending(l => l.DetailKey).ToList<DelEmployeeLookup>();
                    return items;
                }

                IRestResponse res = await this.GetResponseAsync(builder);
                if (res.ResponseStatus == ResponseStatus.Completed && res.Content != null)
                {
                    JsonDeserializer deserial = new JsonDeserializer();
                    var dataLookupOut = deserial.Deserialize<Lookup<DelEmployeeLookup>>(res);
                    // A null or empty RecordList leaves items empty and the cache unchanged.
                    if (dataLookupOut != null && dataLookupOut.RecordList != null && dataLookupOut.RecordList.Any())
                    {
                        items = dataLookupOut.RecordList;
                        items.Select((l) => { l.ID = Guid.NewGuid().ToString(); return l; }).ToList();
                        // The live cache is ordered by StartDate descending, unlike the offline
                        // path's DetailKey order.
                        if (items.Any()) ReviewEmployeeRepository.Employees = items.OrderByDescending(l => l.StartDate).ToList<DelEmployeeLookup>();
                    }
                }
            }
            catch(Exception expG)
            {
                LogWriterClass.WriteErrorLog("ReviewEmployeeService", expG, "@ GetEmployeesAsync");
            }

            return items;
        
        }
    }
}
