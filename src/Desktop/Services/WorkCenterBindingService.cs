/*
 * Fetches the work centers for the current company from the web API and validates a single work
 * center. Both methods build their URL with a work-center URL builder, send it through the
 * inherited GetResponseAsync and deserialize the JSON body with RestSharp. Any exception is
 * caught, and its message is stored in ErrorDescription on the returned object.
 */
using System;
using Evtetro.WMS.Desktop.DataAccess;
using System.Threading.Tasks;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Utilities;
using Evtetro.Common;

namespace Evtetro.WMS.Desktop.Services
{
    public sealed class WorkCenterBindingService :  RestSharpServiceBase
    {
        private string _filter = string.Empty;

        public WorkCenterBindingService(string filter = null)
        {
            // The default leaves _filter null, and WorkCenterLookupUrlBuilder adds it to the
            // parameters unchanged.
            _filter = filter;
        }

        public async Task<Lookup<WorkCenterLookup>> GetWorkCenterLookup()
        {
            var result = new Lookup<WorkCenterLookup>();

            try
            {
                LogWriterClass.WriteLog("WorkCenterBindingService.GetWorkCenterLookup", "Gets Work Centers", "None");

                var stopWatch = System.Diagnostics.Stopwatch.StartNew();

                UriBuilderBase builder = new WorkCenterLookupUrlBuilder(BaseAddress,
                    DeviceSettings.CurrentCompanyCode, _filter);
                // This is set on the instance before each request, so it replaces any earlier
                // value.
                TIMEOUT_MS = 50000;
                var response =
                    await GetResponseAsync(builder,
                        CompressionRequestMode.BothComressionDecompression);

                // On a failed or empty response, the new Lookup from the start is returned without
                // an ErrorDescription.
                if (response.ResponseStatus == RestSharp.ResponseStatus.Completed &&
                    response.Content != null)
                {
                    var deserializer = new RestSharp.Serialization.Json.JsonSerializer();
                    result = deserializer.Deserialize<Lookup<WorkCenterLookup>>(response);
                }

                stopWatch.Stop();

                LogWriterClass.WriteLog("WorkCenterBindingService.GetWorkCenterLookup", string.Format("Time to get {0} records {1}", result.RecordList.Count, stopWatch.ElapsedMilliseconds), "None");
            }
            catch (Exception ex)
            {
                // Here result is still the empty Lookup if the request or the deserialization
                // threw, and it is the deserialized one if only the logging line threw.
                result.ErrorDescription = ex.Message;
            }

            return result;
        }

        public async Task<ResponseSet> ValidateWorkCenter(string workCenter)
        {
            var result = new ResponseSet();

            try
            {
                // api/LaborEntry/{company}/ValidateWorkCenter?workCenter = 1
                UriBuilderBase builder = new WorkCenterValidationUrlBuilder(BaseAddress,
                    DeviceSettings.CurrentCompanyCode, workCenter);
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
                // If the call threw before the assignment above, the message goes on the fresh
                // empty ResponseSet.
                result.ErrorDescription = ex.Message;
            }

            return result;
        }
    }
}
