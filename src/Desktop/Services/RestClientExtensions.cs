/*
 * Wraps RestClient's callback-based ExecuteAsync in a Task. SelectAsync completes a
 * TaskCompletionSource from inside the callback with a value chosen from the response, and the two
 * public methods choose either the body text or the whole response.
 */
using RestSharp;
using System;
using System.Threading.Tasks;

namespace Evtetro.WMS.Desktop.Services
{
    public static class RestClientExtensions
    {
        #region RestClient Async methods...
        private static Task<T> SelectAsync<T>(this RestClient client, IRestRequest request, Func<IRestResponse, T> selector)
        {
            var tcs = new TaskCompletionSource<T>();

            client.ExecuteAsync(request, (r) =>
            {
                // A transport error does not fault the task: both branches set the selected value
                // as the result, so callers must inspect the response themselves.
                if (r.ErrorException == null)
                {
                    tcs.SetResult(selector(r));
                    tcs.TrySetCanceled();
                }
                else
                    tcs.SetResult(selector(r));
            });

            return tcs.Task;
        }

        public static Task<string> GetContentAsync(this RestClient client, IRestRequest request)
        {
            return SelectAsync(client, request, (r) => r.Content);
        }

        public static Task<IRestResponse> GetResponseAsync(this RestClient client, IRestRequest request)
        {
            return SelectAsync(client, request, (r) => r);
        }
        #endregion
    }
}
