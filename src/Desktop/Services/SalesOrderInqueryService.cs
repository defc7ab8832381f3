/*
 * Requests sales orders for the current company from the web API, either paged or as one batch,
 * and validates a single sales-order number. Each method builds its URL with one of the
 * sales-order URL builders, sends it through the inherited GetResponseAsync and deserializes the
 * JSON body into a Lookup. None of these methods catches exceptions, so a failed request or
 * deserialization reaches the caller.
 */
using System;
using System.Collections.Generic;
using Evtetro.WMS.Desktop.DataAccess;
using System.Threading.Tasks;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Utilities;

namespace Evtetro.WMS.Desktop.Services
{
    public sealed class SalesOrderInqueryService : RestSharpPagedService<SOLookupMicro>
    {
        private bool isLoadingItems;
        /// <summary>
        /// A fixed batch size used only by GetSalesOrderLookupsAsync; the paged method takes its
        /// size from the caller.
        /// </summary>
        private const int PAGE_SIZE = 500;

        public bool IsLoadingItems { get => isLoadingItems; set => isLoadingItems = value; }

        /// <summary>
        /// RestSharpPagedService requires this override, and here it does nothing with the items.
        /// </summary>
        protected override void ProcItems(IEnumerable<SOLookupMicro> items)
        {
        }

        public async Task<Lookup<SOLookupMicro>> GetSalesOrderLookupAsync(string filter, int currentPage, int pageSize)
        {
            var list = new List<SOLookupMicro>();
            // The result starts with an empty RecordList, so a response that isn't completed, or
            // has no body, returns zero records instead of a missing list.
            var result = new Lookup<SOLookupMicro>
            {
                RecordList = list
            };

            // For example, filter "12", page 3 and size 50 give the path
            // api/MakeToStock/{company}/SalesOrderLookupPaged with filter=12, currentPage=3 and
            // pageSize=50.
            UriBuilderBase builder = new PagedSalesOrderLookupUrlBuilder(BaseAddress,
                DeviceSettings.CurrentCompanyCode, filter, pageSize, currentPage);
            TIMEOUT_MS = 50000;
            var response =
                await GetResponseAsync(builder,
                    CompressionRequestMode.BothComressionDecompression);
            
            if (response.ResponseStatus == RestSharp.ResponseStatus.Completed && response.Content != null)
            {
                var deserializer = new RestSharp.Serialization.Json.JsonSerializer();
                // The deserialized object replaces result completely, including its RecordList.
                result = deserializer.Deserialize<Lookup<SOLookupMicro>>(response);

                if (result.RecordList.Count > 0)
                {
                    list = result.RecordList;
                }
            }

            return result;
        }

        public async Task<Lookup<SOLookupMicro>> ValidateSalesOrder(string soNumber)
        {
            // Unlike the two lookup methods, this result is created without setting RecordList.
            var result = new Lookup<SOLookupMicro>();

            // api/MakeToStock/TrainerL01/ValidateSalesOrder?soNumber=1

            UriBuilderBase builder = new SalesOrderValidationUrlBuilder(BaseAddress, DeviceSettings.CurrentCompanyCode,
                soNumber);
            TIMEOUT_MS = 50000;
            var response =
                await GetResponseAsync(builder,
                    CompressionRequestMode.BothComressionDecompression);

            if (response.ResponseStatus == RestSharp.ResponseStatus.Completed && response.Content != null)
            {
                var deserializer = new RestSharp.Serialization.Json.JsonSerializer();
                result = deserializer.Deserialize<Lookup<SOLookupMicro>>(response);
            }

            return result;
        }

        /// <summary>
        /// Single request for the first page of PAGE_SIZE sales orders matching the filter. A failed
        /// call yields an empty RecordList.
        /// </summary>
        public async Task<Lookup<SOLookupMicro>> GetSalesOrderLookupsAsync(string filter)
        {
            var list = new List<SOLookupMicro>();
            var result = new Lookup<SOLookupMicro>
            {
                RecordList = list
            };

            UriBuilderBase builder = new PagedSalesOrderLookupUrlBuilder(BaseAddress,
                DeviceSettings.CurrentCompanyCode, filter, PAGE_SIZE);
            TIMEOUT_MS = 50000;
            var response =
                await GetResponseAsync(builder,
                    CompressionRequestMode.BothComressionDecompression);

            if (response.ResponseStatus == RestSharp.ResponseStatus.Completed && response.Content != null)
            {
                var deserializer = new RestSharp.Serialization.Json.JsonSerializer();
                result = deserializer.Deserialize<Lookup<SOLookupMicro>>(response);

                if (result.RecordList.Count > 0)
                {
                    list = result.RecordList;
                }
            }

            return result;
        }


    }
}
