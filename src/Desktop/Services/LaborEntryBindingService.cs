/*
 * Provides the batch-number calls used by labor entry: validating a batch number for an employee
 * and fetching the batch lookup list. Both build a URL with a builder, set the timeout, await
 * GetResponseAsync without compression, and deserialize JSON only when the request completed with
 * content. ValidateBatchNumberAsync takes the company code from the inherited CompanyCode member,
 * while GetBatchNumberLookup reads DeviceSettings.CurrentCompanyCode.
 */
using System.Threading.Tasks;
using Evtetro.WMS.Desktop.Utilities;
using Evtetro.WMS.Desktop.DataAccess;
using RestSharp;
using Evtetro.Common;
using System;
using System.Diagnostics;

namespace Evtetro.WMS.Desktop.Services
{
    public sealed class LaborEntryBindingService : RestSharpServiceBase
    {
        /// <summary>
        /// Validates batch number
        /// </summary>
        public async Task<ResponseSet> ValidateBatchNumberAsync(string batchNumber, string employee)
        {
            var response = new ResponseSet();
            var builder = new ValidateBatchNumberUriBuilder(BaseAddress, CompanyCode, batchNumber, employee);
            TIMEOUT_MS = 50000;
            IRestResponse httpResponse = await GetResponseAsync(builder, CompressionRequestMode.None);

            if (ResponseStatus.Completed == httpResponse.ResponseStatus && httpResponse.Content != null)
            {
                var deserializer = new RestSharp.Serialization.Json.JsonDeserializer();
                var DeserializeResponse = deserializer.Deserialize<ResponseSet>(httpResponse);
                // A null deserialization result is ignored, so this method returns a ResponseSet
                // instance rather than null.
                if (DeserializeResponse != null)
                {
                    response = DeserializeResponse;
                }
            }

            return response;
        }

        
        public async Task<Lookup<BatchNumber>> GetBatchNumberLookup(string employee)
        {
            var lookup = new Lookup<BatchNumber>();
            // Any exception from building, requesting or deserializing is caught, and its message
            // is stored in ErrorDescription of the lookup as it stands at that point; the timing
            // log entry is then skipped.
            try
            {
                LogWriterClass.WriteLog("LaborEntryBindingService.GetBatchNumberLookup", "Gets batch numbers", "None");
                Stopwatch watch = Stopwatch.StartNew();
                var recordList = new System.Collections.Generic.List<BatchNumber>();
                var builder = new BatchNumberLookupUriBuilder(BaseAddress, DeviceSettings.CurrentCompanyCode, employee);

                TIMEOUT_MS = 50000;
                var response = await GetResponseAsync(builder, CompressionRequestMode.None);
                if (ResponseStatus.Completed == response.ResponseStatus && response.Content != null)
                {
                    var deserializer = new RestSharp.Serialization.Json.JsonDeserializer();
                    // The ?? keeps the default lookup when the body deserializes to null.
                    lookup = deserializer.Deserialize<Lookup<BatchNumber>>(response) ?? lookup;

                    if (lookup.RecordList.Count > 0)
                    {
                        recordList = lookup.RecordList;
                        lookup.RecordList = recordList;
                    }
                }

                // Elapsed milliseconds and the record count are logged together, for example "Time
                // to get 12 records 340".
                watch.Stop();

                LogWriterClass.WriteLog("LaborEntryBindingService.GetBatchNumberLookup",
                    string.Format("Time to get {0} records {1}",lookup.RecordList.Count, watch.ElapsedMilliseconds), "None");
            }
            catch (Exception ex)
            {
                lookup.ErrorDescription = ex.Message;
            }

            return lookup;
        }
    }
}
