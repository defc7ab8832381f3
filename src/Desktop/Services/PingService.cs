/*
 * Checks whether the server answers by calling the Ping endpoint with this device's id, either
 * through a callback-based request or an awaited one. ServerCheckUrlBuilder supplies the path and
 * the deviceId query parameter, and both PingService methods build a new one per call. The awaited
 * form returns a ResponseSet in every case, and when the server replies it also carries two
 * response header values.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Utilities;
using Plugin.DeviceInfo;
using XLabs.Ioc;
using XLabs.Platform.Services;
using System.Linq;
using RestSharp.Serialization.Json;

namespace Evtetro.WMS.Desktop.Services
{
	public class PingService : RestSharpServiceBase
	{
        /// <summary>
        /// Hands success and error straight to ExecuteAsynFor; unlike GetPingAsync, no timeout is
        /// assigned here.
        /// </summary>
        public void StartServerCheckAsync(Action<ResponseSet> success, Action<Exception> error)
        {
            UriBuilderBase request = new ServerCheckUrlBuilder(BaseAddress, DeviceSettings.DeviceId);
            ExecuteAsynFor(request, success, error);
        }

        public async Task<ResponseSet> GetPingAsync(Action<Exception> error)
        {
            UriBuilderBase request = new ServerCheckUrlBuilder(BaseAddress, DeviceSettings.DeviceId);

            TIMEOUT_MS = 5000; // 5 second timeout for testing server.
            try
            {
                
                var returnValue = await GetResponseAsync(request, CompressionRequestMode.Never);
                if (returnValue.ResponseStatus == ResponseStatus.Completed && returnValue.Content != null)
                {
                    var jsonDeserializer = new JsonDeserializer();
                    var result = jsonDeserializer.Deserialize<ResponseSet>(returnValue);

                    if (result != null)
                    {
                        // Header names are compared with exact case, so a header sent as
                        // "ConnectIT" is not picked up.
                        var header = returnValue.Headers.FirstOrDefault(h => h.Name == "connectit");
                        if (header != null)
                        {
                            result.StringValue = header.Value.NullToEmptyString();
                        }

                        header = returnValue.Headers.FirstOrDefault(h => h.Name == "enablelogging");
                        if (header != null)
                        {
                            // Any header value whose lower-case text contains "true" gives 1, so
                            // "True" maps to 1 while "false" or "yes" map to 0.
                            result.Int32Value = header.Value.ToString().ToLower().Contains("true")?1:0;
                        }
                        return result;
                    }
                }
            }
            catch (Exception e)
            {
                if (error != null)
                {
                    error(e);
                }
            }

            // Reached on a non-Completed status, null content, a null deserialization or an
            // exception; the error callback runs only in the exception case, and callers get an
            // empty ResponseSet either way.
            return new ResponseSet();
        }
	}

	public class ServerCheckUrlBuilder : UriBuilderBase
    {
        public const string PATH ="api/Ping/GetPingSimple";
        private readonly string _deviceId;

        public ServerCheckUrlBuilder(string webAddres, string deviceId)
            : base(webAddres)
        {
            // The device id must not be blank; the check goes through Assert.True with an empty
            // message.
            Assert.True(!string.IsNullOrWhiteSpace(deviceId), "");
            _deviceId = deviceId;
            _path = PATH;
        }

        protected override System.Collections.Specialized.NameValueCollection GetParameters()
        {
            var queryString = new System.Collections.Specialized.NameValueCollection();
            queryString.Add("deviceId", _deviceId);
            return queryString;
        }
	}
}
