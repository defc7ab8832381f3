/*
 * Base class for REST services. It resolves the server address and device settings, builds GET
 * requests from a URI builder or a Uri, adds the standard headers and runs the requests through
 * RestSharp. ExecuteAsync reports through onSuccess or onError callbacks, while the
 * GetResponseAsync overloads return tasks. When the app is not in live mode, the builder-based
 * GetResponseAsync overloads are answered by the offline mapper resolved through XLabs instead of
 * the server. Each request rebuilds _restClient in TryInitRestClient, so the base address and
 * timeout are read from the settings again every time.
 */
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Serialization.Json;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Utilities;
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Evtetro.WMS.Desktop.Services
{
    public class RestSharpServiceBase
    {
        /// <summary>
        /// Null until the first request, then replaced on every request by TryInitRestClient.
        /// </summary>
        protected RestClient _restClient = null;

        public RestSharpServiceBase()
            : this(50000)
        {

        }

        /// <summary>
        /// Passed to RestClient.Timeout, which RestSharp treats as milliseconds.
        /// </summary>
        protected int TIMEOUT_MS = 50000;

        public RestSharpServiceBase(Int32 timeout)
        {
            TIMEOUT_MS = timeout;
        }

        protected string CompanyCode
        {
            get
            {
                return DeviceSettings.DefaultSetup.CompanyCode;
            }
        }

        protected string DeviceId
        {
            get
            {
                return DeviceSettings.DeviceId;
            }
        }

        protected string ERPCode
        {
            get
            {
                return DeviceSettings.CurrentUser.UserCode;
            }
        }

        protected string Warehouse
        {
            get
            {
                return DeviceSettings.DefaultSetup.Warehouse;
            }
        }

        protected string BaseAddress
        {
            get
            {
                string address = String.Format("{0}:{1}", DeviceSettings.DefaultSetup.WebAddress ?? "localhost", DeviceSettings.DefaultSetup.Port ?? "443");
                // The check is case-insensitive and looks only at the prefix, so an address
                // already starting with http or https keeps its own scheme.
                if (!address.ToLower().StartsWith("http"))
                    address = String.Format("https://{0}", address);
                return address;
            }
        }

        /// <summary>
        /// Callback form: the builder's URI is sent as a GET, and the outcome is delivered through
        /// ResponseHandler from RestSharp's callback.
        /// </summary>
        protected void ExecuteAsynFor<T>(UriBuilderBase builder,
            Action<T> onSuccess, Action<Exception> onError)
            where T : new()
        {
            var uri = builder.GetUri();
            IRestRequest request = CreateGetRequestFor(uri);
            ExecuteAsync<T>(request, onSuccess, onError);
        }


        protected void ExecuteAsync<T>(IRestRequest request,
            Action<T> onSuccess, Action<Exception> onError) where T : new()
        {
            TryInitRestClient();

            // Headers are added after the client is rebuilt, using the default compression mode,
            // which requests gzip.
            AddStandartHeadersTo(ref request);

            _restClient.ExecuteAsync<T>(request, restResponse =>
            {
                ResponseHandler(restResponse, onSuccess, onError);
            });
        }

        private void ResponseHandler<T>(IRestResponse<T> response,
            Action<T> onSuccess, Action<Exception> onError)
        {
            // A null or aborted response is reported as "Server unreachable" with no inner
            // exception. Only a completed response with HTTP 200 counts as success.
            if (response == null || response.ResponseStatus == ResponseStatus.Aborted)
            {
                var timeoutErr = new Exception("Server unreachable");
                onError(timeoutErr);
            }
            else if (response.ResponseStatus == ResponseStatus.Completed && response.StatusCode == HttpStatusCode.OK)
                onSuccess(response.Data);
            else
            {
                // Any other outcome, e.g. a 404 or 500, gives a message made of ErrorMessage
                // followed directly by the body with no separator, and keeps RestSharp's exception
                // as the inner exception.
                var errorBuilder = new StringBuilder(response.ErrorMessage);
                errorBuilder.Append(response.Content);

                var error = new Exception(errorBuilder.ToString(), response.ErrorException);
                onError(error);
            }
        }

        /// <summary>
        /// Builds a new client on every call. The certificate callback is removed before it is
        /// added, so repeated calls do not stack copies on the process-wide ServicePointManager.
        /// </summary>
        protected virtual void TryInitRestClient()
        {
            _restClient = new RestClient
            {
                BaseUrl = new Uri(BaseAddress),
                Timeout = TIMEOUT_MS,
                CookieContainer = null
            };

            System.Net.ServicePointManager.ServerCertificateValidationCallback -= ValidateRemoteCertificate;
            System.Net.ServicePointManager.ServerCertificateValidationCallback += ValidateRemoteCertificate;
        }

        protected async Task<T> GetResponseAsync<T>(UriBuilderBase builder,
            CompressionRequestMode compress = CompressionRequestMode.IncommingPackages)
        {
            // Offline, the built URI is answered by the offline mapper and no HTTP call is made.
            if (!DesktopClient.AppHeaderModel.IsLiveMode)
            {
                var uri = builder.GetUri();

                var resultSet = await XLabs.Ioc.Resolver.Resolve<Evtetro.WMS.Sync.Services.IOffline100Mapper>().MapRequestAsync<T>(uri, null);

                return resultSet;
            }
            else
            {
                var response = await this.GetResponseAsync(builder, compress);
                // Deserializes only a completed, non-500 response whose body is neither empty nor
                // the literal text null; otherwise it returns default(T), e.g. null for a class
                // type.
                if ((int)response.StatusCode != 500 && response.ResponseStatus == ResponseStatus.Completed && response.Content != null && response.Content.Length > 0 && response.Content != "null")
                {
                    var deserializer = new JsonDeserializer();

                    return deserializer.Deserialize<T>(response);
                }
                else
                    return default(T);
            }
        }

        protected async Task<IRestResponse> GetResponseAsync(UriBuilderBase builder,
            CompressionRequestMode compress = CompressionRequestMode.IncommingPackages)
        {
            // Starts as an empty RestResponse, so the catch path still returns an object.
            IRestResponse response = new RestResponse();
            try
            {
                var uri = builder.GetUri();
                IRestRequest request = CreateGetRequestFor(uri);
                // When offline, requests whose path does not contain Ping are served by the mapper
                // as a ResponseSet. The result is serialized to JSON and wrapped as a completed
                // 200 response, so callers can read it like a server reply.
                if (!DesktopClient.AppHeaderModel.IsLiveMode && uri.LocalPath.Contains("Ping") == false)
                {
                    var inq = XLabs.Ioc.Resolver.Resolve<Evtetro.WMS.Sync.Services.IOffline100Mapper>();
                    var resultSet = await inq.MapRequestAsync<ResponseSet>(uri, null);
                    return new RestResponse { Content = Newtonsoft.Json.JsonConvert.SerializeObject(resultSet), StatusCode = System.Net.HttpStatusCode.OK, ResponseStatus = ResponseStatus.Completed};
                }
                TryInitRestClient();

                AddStandartHeadersTo(ref request, compress);

                response = await _restClient.GetResponseAsync(request);
                // A timeout keeps the response but replaces its error message with text meant for
                // the user.
                if (response.ResponseStatus == ResponseStatus.TimedOut) response.ErrorMessage = "The connection to your database has been interrupted, please try your entry again or change to offline mode to continue";

                return response;
            }
            catch (Exception e)
            {
                // The exception is written to the console and not rethrown, so the caller gets
                // whatever response was assigned before the throw.
                Console.WriteLine("Errors: {0}", e.Message);
            }
            return response;
        }

        /// <summary>
        /// Same as the builder overload, but with no offline branch and no exception handling.
        /// </summary>
        protected async Task<IRestResponse> GetResponseAsync(Uri uri,
            CompressionRequestMode compress = CompressionRequestMode.IncommingPackages)
        {
            IRestRequest request = CreateGetRequestFor(uri);
            TryInitRestClient();

            AddStandartHeadersTo(ref request, compress);

            var response = await _restClient.GetResponseAsync(request);
            if (response.ResponseStatus == ResponseStatus.TimedOut)
                response.ErrorMessage = "The connection to your database has been interrupted, please try your entry again or change to offline mode to continue";

            return response;
        }


        /// <summary>
        /// Only the path and query are used; the scheme, host and port come from RestClient's
        /// BaseUrl, which is built from BaseAddress.
        /// </summary>
        protected virtual IRestRequest CreateGetRequestFor(Uri uri)
        {
            return new RestRequest
            {
                Resource = uri.PathAndQuery,
                Method = Method.GET
            };
        }

        private void AddStandartHeadersTo(ref IRestRequest request,
            CompressionRequestMode compress = CompressionRequestMode.IncommingPackages)
        {
            // A new generator is created for each request, and its token is sent as Basic
            // authorization.
            var gen = new TokenGenerator();
            string token = gen.GetToken();
            var tokenValue = String.Format("Basic {0}", token);
            request.AddHeader("Authorization", tokenValue);
            request.AddHeader("Product", "MF");
            request.AddHeader("session-id", DesktopClient.GetStringSetting("SessionId"));
            request.AddHeader("X-OSVersion", ExtensionMethod.NullToEmptyString(DeviceHelper.PLATFORM));
            // Both BothWays and IncommingPackages add the gzipout header; any other mode leaves it
            // out.
            if (compress == CompressionRequestMode.BothWays || compress == CompressionRequestMode.IncommingPackages)
            {
                request.AddHeader("gzipout", "gzipout");
            }
        }
        /// <summary>
        /// Accepts a server certificate only when the platform reported no policy errors.
        /// </summary>
        public static bool ValidateRemoteCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors policyErrors)
        {
            return policyErrors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
