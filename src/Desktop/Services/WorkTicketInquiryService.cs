/*
 * Requests one page of work ticket lookups from the server, in a regular and an auto-issue variant
 * that differ only in the parent item and the flag passed to PagedWorkTicketLookupUrlBuilder. Both
 * fill the URL with the current company code and the profile's work ticket class filter, and both
 * use a 50-second timeout and compressed requests. Each returns a Lookup whose RecordList is never
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Microsoft.AspNet.SignalR.Client;
using Evtetro.WMS.Desktop.DataAccess;
using System.Threading.Tasks;
using XLabs.Ioc;
using XLabs.Platform.Services;
using RestSharp;
using Evtetro.Common;

namespace Evtetro.WMS.Desktop.Services
{
    public sealed class WorkTicketInquiryService : RestSharpPagedService<ItemInquiryLine>
    {
        private bool _isLoadingItems;
        private const int PAGE_SIZE = 500;

        public bool IsLoadingItems
        {
            get { return _isLoadingItems; }
            set { _isLoadingItems = value; }
        }

        /// <summary>
        /// ToList forces the lazy Select to run, so every item gets a new GUID string as its ID;
        /// the list built is discarded.
        /// </summary>
        protected override void ProcItems(IEnumerable<ItemInquiryLine> items)
        {
            items.Select(i =>
            {
                i.ID = Guid.NewGuid().ToString();
                return i;
            }).ToList();
        }

        public async Task<Lookup<WorkTicketLookup>> GetWorkTicketLookupsAsync(string filter, int currentPage, int pageSize, int tranCode = -1, string filterField = "", string parentItem="")
        {
            var records = new List<WorkTicketLookup>();
            Lookup<WorkTicketLookup> result = new Lookup<WorkTicketLookup>() { RecordList = records };
            UriBuilderBase builder = new PagedWorkTicketLookupUrlBuilder(BaseAddress, DeviceSettings.CurrentCompanyCode,
                filter, pageSize, currentPage, tranCode, DeviceSettings.CurrentProfile.WTClassFilter, parentItem, false);

            TIMEOUT_MS = 50000;
            // Nothing here catches exceptions, so anything thrown by the request or the
            // deserializer reaches the caller, where LoadQueuedPages catches it.
            var returnValue = await GetResponseAsync(builder, CompressionRequestMode.Always);
            
            // On any status other than Completed, or with no content, the result is the starting
            // Lookup with an empty RecordList.
            if (returnValue.ResponseStatus == ResponseStatus.Completed && returnValue.Content != null)
            {
                var jsonDeserializer = new RestSharp.Serialization.Json.JsonDeserializer();
                // A null deserialization is replaced by a fresh Lookup, and a missing RecordList
                // by an empty list, so callers can read RecordList.Count directly.
                result = jsonDeserializer.Deserialize<Lookup<WorkTicketLookup>>(returnValue) ?? new Lookup<WorkTicketLookup>();
                if (result.RecordList == null)
                    result.RecordList = records;
                if (result.RecordList.Count > 0)
                {
                    records = result.RecordList;
                }
            }
            return result;
        }

        public async Task<Lookup<WorkTicketLookup>> GetAutoIssueWorkTicketLookupsAsync(string filter, int currentPage, int pageSize, int tranCode)
        {
            var records = new List<WorkTicketLookup>();
            Lookup<WorkTicketLookup> result = new Lookup<WorkTicketLookup>() { RecordList = records };
            // Same flow as GetWorkTicketLookupsAsync, but with an empty parent item and the flag
            // set to true.
            UriBuilderBase builder = new PagedWorkTicketLookupUrlBuilder(BaseAddress, DeviceSettings.CurrentCompanyCode,
                filter, pageSize, currentPage, tranCode, DeviceSettings.CurrentProfile.WTClassFilter,"",true);

            TIMEOUT_MS = 50000;
            var returnValue = await GetResponseAsync(builder, CompressionRequestMode.Always);

            if (returnValue.ResponseStatus == ResponseStatus.Completed && returnValue.Content != null)
            {
                var jsonDeserializer = new RestSharp.Serialization.Json.JsonDeserializer();
                result = jsonDeserializer.Deserialize<Lookup<WorkTicketLookup>>(returnValue) ?? new Lookup<WorkTicketLookup>();
                if (result.RecordList == null)
                    result.RecordList = records;
                if (result.RecordList.Count > 0)
                {
                    records = result.RecordList;
                }
            }
            return result;
        }

    }
}
