using System.Net;
using System.Net.Http;
using System.Net.Security;

namespace Evtetro.WMS.Desktop
{
    /// <summary>
    /// An HttpClient handler that decides on the server's certificate with the check the app
    /// registered on ServicePointManager; with none registered, only a certificate without
    /// errors passes.
    /// </summary>
    public class SslHttpClientHandler : HttpClientHandler
    {
        public SslHttpClientHandler()
        {
            ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) =>
            {
                var check = ServicePointManager.ServerCertificateValidationCallback;
                return check != null ? check(request, certificate, chain, errors) : errors == SslPolicyErrors.None;
            };
        }
    }
}
