/*
 * Fetches the printer configuration for a device and user, from the server in live mode and from
 * the local ICurrentService store otherwise. A successful server reply is written back to that
 * store through SavePrintConfig, so the offline path returns the last configuration fetched.
 * PrintSetupUrlBuilder turns the device and user ids into the request's query string. Failures
 * come back as a Lookup with ErrorDescription set rather than as exceptions.
 */
using RestSharp;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Utilities;
using System.Collections.Specialized;
using System.Threading.Tasks;
using System;
using Evtetro.Common;
using Evtetro.WMS.Native;
using XLabs.Ioc;
using RestSharp.Serialization.Json;

namespace Evtetro.WMS.Desktop.Services
{
    public class PrintSetupService : RestSharpServiceBase
    {

        string _deviceID = string.Empty;
        string _userID = string.Empty;

        public PrintSetupService(string deviceID, string userID)
        {
            _deviceID = deviceID;
            _userID = userID;
        }

        /// <summary>
        /// timeout is in milliseconds and defaults to 90000.
        /// </summary>
        public async Task<Lookup<PrintConfig>> GetPrintConfigAsync(int timeout= 90000)
        {
            Lookup<PrintConfig> setup = new Lookup<PrintConfig>();


            if (!DesktopClient.AppHeaderModel.IsLiveMode)
            {
                return Resolver.Resolve<ICurrentService>().LoadPrintConfig();
            }

            try
            {
                var builder = new PrintSetupUrlBuilder(BaseAddress, _deviceID, _userID);
                TIMEOUT_MS = timeout;

                var returnValue = await GetResponseAsync(builder, CompressionRequestMode.Always);

                // A reply counts only if it is not HTTP 500, has completed, and has content other
                // than empty text or the literal "null"; otherwise the empty Lookup created above
                // is returned with no ErrorDescription.
                if (returnValue.StatusCode != System.Net.HttpStatusCode.InternalServerError && returnValue.ResponseStatus == ResponseStatus.Completed
                    && returnValue.Content != null && returnValue.Content.Length > 0 && returnValue.Content != "null")
                {
                    var jsonDeserializer = new JsonDeserializer();
                    var result = jsonDeserializer.Deserialize<Lookup<PrintConfig>>(returnValue);
                    if (result != null)
                    {
                        setup = result;
                        Resolver.Resolve<ICurrentService>().SavePrintConfig(result);
                    }
                    else
                    {
                        // A body that deserializes to null is passed back as the error text.
                        setup.ErrorDescription = returnValue.Content.NullToEmptyString();
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions thrown while building the URL, sending or deserializing end here and
                // become the error text.
                return new Lookup<PrintConfig>() { ErrorDescription = e.Message };
            }
            
            
            return setup;
        }

       
    }

    public class PrintSetupUrlBuilder : UriBuilderBase
    {
        private const string PATH = "api/Print/GetPrintConfig";

        private readonly string _deviceId;
        private readonly string _userId;
        

        public PrintSetupUrlBuilder(string webAddres, string deviceID, string userId)
            : base(webAddres)
        {
            Assert.True(!string.IsNullOrWhiteSpace(deviceID), "");
            Assert.True(!string.IsNullOrWhiteSpace(userId), "");
            _deviceId = deviceID;
            _userId = userId;
            _path = PATH;
        }

        /// <summary>
        /// Adds both ids as the deviceID and userID query parameters.
        /// </summary>
        protected override System.Collections.Specialized.NameValueCollection GetParameters()
        {
            var queryString = new NameValueCollection();
            queryString.Add("deviceID", _deviceId);
            queryString.Add("userID", _userId);
           
            return queryString;
        }
    }
}
