/*
 * Looks up and validates labor status codes for the current company. The filter given to the
 * constructor is stored and used for every lookup made by the instance. Both methods build a URL,
 * set the timeout, await GetResponseAsync without compression, and deserialize JSON only for a
 * completed response with content. They catch exceptions by copying the message into
 * ErrorDescription of the result.
 */
using System;
using System.Threading.Tasks;

using Evtetro.WMS.Desktop.Utilities;
using Evtetro.WMS.Desktop.DataAccess;
using RestSharp;
using Evtetro.Common;
using System.Diagnostics;

namespace Evtetro.WMS.Desktop.Services
{
    public sealed class StatusCodeBindingService : RestSharpServiceBase
    {
        private string _filter = string.Empty;

        /// <summary>
        /// A null filter is kept as null, replacing the empty-string initializer, and is later
        /// passed to StatusCodeLookupUrlBuilder unchanged.
        /// </summary>
        public StatusCodeBindingService(string filter = null)
        {
            _filter = filter;
        }

        public async Task<Lookup<StatusCodeLookup>> GetStatusCodeLookupItems()
        {
            var lookup = new Lookup<StatusCodeLookup>();
            // Request time and record count are logged around the call; when an exception occurs,
            // the second log entry is skipped and only ErrorDescription records the failure.
            try
            {
                LogWriterClass.WriteLog("ActivityCodeBindingService.GetStatusCodeLookupItems", "Gets status codes", "None");
                Stopwatch watch = Stopwatch.StartNew();
                var recordList = new System.Collections.Generic.List<StatusCodeLookup>();
                var builder = new StatusCodeLookupUrlBuilder(BaseAddress, DeviceSettings.CurrentCompanyCode, _filter);

                TIMEOUT_MS = 50000;
                var response = await GetResponseAsync(builder, CompressionRequestMode.None);
                if (ResponseStatus.Completed == response.ResponseStatus && response.Content != null)
                {
                    var deserializer = new RestSharp.Serialization.Json.JsonDeserializer();
                    lookup = deserializer.Deserialize<Lookup<StatusCodeLookup>>(response);

                    if (lookup.RecordList.Count > 0)
                    {
                        recordList = lookup.RecordList;
                        lookup.RecordList = recordList;
                    }
                }
                watch.Stop();

                LogWriterClass.WriteLog("ActivityCodeBindingService.GetStatusCodeLookupItems",
                    string.Format("Time to get {0} records {1}", lookup.RecordList.Count, watch.ElapsedMilliseconds), "None");
            }
            catch (Exception ex)
            {
                lookup.ErrorDescription = ex.Message;
            }

            return lookup;
        }

        /// <summary>
        /// The argument is sent as the statusCode query value via StatusCodeValidationUrlBuilder.
        /// </summary>
        public async Task<ResponseSet> ValidateStatusCode(string activityCode)
        {
            var response = new ResponseSet();
            try
            {
                var builder = new StatusCodeValidationUrlBuilder(BaseAddress, DeviceSettings.CurrentCompanyCode, activityCode);
                TIMEOUT_MS = 50000;
                var httpResponse = await GetResponseAsync(builder, CompressionRequestMode.None);
                if (ResponseStatus.Completed == httpResponse.ResponseStatus && httpResponse.Content != null)
                {
                    var deserializer = new RestSharp.Serialization.Json.JsonDeserializer();
                    response = deserializer.Deserialize<ResponseSet>(httpResponse);
                }
            }
            catch (Exception ex)
            {
                // ErrorDescription is set on the ResponseSet held at that point, which is the
                // empty default unless deserialization already replaced it.
                response.ErrorDescription = ex.Message;
            }
            return response;
        }
    }
}
