/*
 * Fetches the activity codes for the current company from the web API and validates a single
 * activity code. Both methods build their URL with an activity-code URL builder, send it through
 * the inherited GetResponseAsync and deserialize the JSON body with RestSharp. The filter and work
 * center given to the constructor stay fixed for the instance and go with every lookup, while
 * validation takes its work center on each call. Any exception is caught, and its message is
 * stored in ErrorDescription on the returned object instead of being thrown.
 */
using System;
using System.Collections.Generic;
using Evtetro.WMS.Desktop.DataAccess;
using System.Threading.Tasks;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Utilities;
using Evtetro.Common;

namespace Evtetro.WMS.Desktop.Services
{

    public sealed class ActivityCodeBindingService : RestSharpServiceBase
    {
        private string _filter = string.Empty;
        private string _workCenter = string.Empty;

        public ActivityCodeBindingService(string filter = null, string workCenter = "")
        {
            // The constructor overwrites the field initializers, so _filter is null when no filter
            // is passed.
            _filter = filter;
            _workCenter = workCenter;
        }

        public async Task<Lookup<ActivityCodeLookup>> GetActivityCodeLookupItems()
        {
            var result = new Lookup<ActivityCodeLookup>();

            try
            {
                LogWriterClass.WriteLog("ActivityCodeBindingService.GetActivityCodeLookupItems", "Gets activity codes", "None");

                var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                var list = new List<ActivityCodeLookup>();

                UriBuilderBase builder = new ActivityCodeLookupUrlBuilder(BaseAddress,
                    DeviceSettings.CurrentCompanyCode, _filter, _workCenter);
                // This is set on the instance before every request, so it replaces any timeout
                // that another caller set on the same object.
                TIMEOUT_MS = 50000;
                var response =
                    await GetResponseAsync(builder,
                        CompressionRequestMode.BothComressionDecompression);

                // Only a completed call with a body is deserialized. Otherwise the empty Lookup
                // created above is returned unchanged, with no ErrorDescription.
                if (response.ResponseStatus == RestSharp.ResponseStatus.Completed &&
                    response.Content != null)
                {
                    var deserializer = new RestSharp.Serialization.Json.JsonSerializer();
                    result = deserializer.Deserialize<Lookup<ActivityCodeLookup>>(response);

                    if (result.RecordList.Count > 0)
                    {
                        list = result.RecordList;

                        result.RecordList = list;
                    }
                }

                stopWatch.Stop();

                // Logs the record count and the elapsed milliseconds, for example "Time to get 12
                // records 340".
                LogWriterClass.WriteLog("ActivityCodeBindingService.GetActivityCodeLookupItems", string.Format("Time to get {0} records {1}", result.RecordList.Count, stopWatch.ElapsedMilliseconds), "None");
            }
            catch (Exception ex)
            {
                // The message goes on whatever result holds at this point: the empty Lookup if the
                // request or the deserialization threw, or the deserialized one if only the
                // logging threw.
                result.ErrorDescription = ex.Message;
            }

            return result;
        }

        public async Task<ResponseSet> ValidateActivityCode(string activityCode, string workCenter = "")
        {
            var result = new ResponseSet();

            try
            {
                // api/LaborEntry/{company}/ValidateActivityCode?activityCode = 1
                UriBuilderBase builder = new ActivityCodeValidationUrlBuilder(BaseAddress,
                    DeviceSettings.CurrentCompanyCode, activityCode,workCenter);
                TIMEOUT_MS = 50000;
                var response =
                    await GetResponseAsync(builder,
                        CompressionRequestMode.BothComressionDecompression);

                if (response.ResponseStatus == RestSharp.ResponseStatus.Completed &&
                    response.Content != null)
                {
                    var deserializer = new RestSharp.Serialization.Json.JsonSerializer();
                    // The server's ResponseSet replaces the local one completely.
                    result = deserializer.Deserialize<ResponseSet>(response);
                }
            }
            catch (Exception ex)
            {
                result.ErrorDescription = ex.Message;
            }

            return result;
        }
    }
}
