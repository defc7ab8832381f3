/*
 * Sends GET requests through the base class's GetResponseAsync and turns the JSON body into the
 * caller's type with RestSharp's JsonDeserializer. Either overload returns default(T) when the
 * request did not complete or the body is null. Only the string overload, which builds its URI
 * under "api/" on BaseAddress, also requires HTTP 200.
 */
using Newtonsoft.Json;
using RestSharp;
using Evtetro.Common;
using Evtetro.WMS.Desktop.DataAccess;
using System;
using System.Net;
using System.Threading.Tasks;
using Evtetro.WMS.Native;
using Xamarin.Forms;
using XLabs.Ioc;
using RestSharp.Authenticators;
using RestSharp.Serialization.Json;

namespace Evtetro.WMS.Desktop.Services
{
    public class CommonService : RestSharpServiceBase
    {
        public CommonService() : base() { }
        public CommonService(int timeout) : base(timeout) { }

        /// <summary>
        /// Any completed response with a body is deserialized, whatever its HTTP status code.
        /// </summary>
        public async Task<T> GetAsync<T>(Uri uri)
        {
            T datares = default(T);

            IRestResponse res = await this.GetResponseAsync(uri);

            if (res.ResponseStatus == ResponseStatus.Completed && res.Content != null)
            {
                JsonDeserializer deserial = new JsonDeserializer();
                datares = deserial.Deserialize<T>(res);
            }

            return datares;
        }

        public async Task<T> GetAsync<T>(String uriQuery)
        {
            T datares = default(T);

            UriBuilder builder = new UriBuilder(BaseAddress);
            // Example: "Items/Get?id=5&x=1" gives path "api/Items/Get" and query "id=5&x=1"; the
            // split count of 2 keeps any later '?' inside the query. uriQuery must contain a '?',
            // because the query line reads the second part.
            builder.Path = String.Format("api/{0}", uriQuery.Split(new char[] { '?' }, 2)[0]);
            builder.Query = uriQuery.Split(new char[] { '?' }, 2)[1];

            IRestResponse res = await this.GetResponseAsync(builder.Uri);

            if (res.ResponseStatus == ResponseStatus.Completed && res.Content != null && (res.StatusCode == HttpStatusCode.OK))
            {
                JsonDeserializer deserial = new JsonDeserializer();
                datares = deserial.Deserialize<T>(res);
            }

            return datares;
        }
    }
}
