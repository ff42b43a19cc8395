// Stand-in for Azure Mobile Apps' MobileServiceClient: talks JSON over HTTP to the backend at the
// given URL (tables under "tables/{name}", custom APIs under "api/{name}") and owns the offline
// sync context.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    public class MobileServiceClient : IDisposable
    {
        private readonly HttpClient _http;
        private readonly MobileServiceSyncContext _syncContext;

        /// <summary>
        /// The handlers form a chain: each DelegatingHandler passes on to the next, and the last
        /// one, when it is not a DelegatingHandler, does the sending.
        /// </summary>
        public MobileServiceClient(string mobileAppUri, params HttpMessageHandler[] handlers)
        {
            if (string.IsNullOrEmpty(mobileAppUri))
            {
                throw new ArgumentNullException(nameof(mobileAppUri));
            }

            MobileAppUri = new Uri(mobileAppUri.EndsWith("/") ? mobileAppUri : mobileAppUri + "/");
            _http = new HttpClient(BuildHandlerChain(handlers));
            _syncContext = new MobileServiceSyncContext(this);
        }

        internal Uri MobileAppUri { get; }

        public MobileServiceUser CurrentUser { get; set; }

        public IMobileServiceSyncContext SyncContext => _syncContext;

        public IMobileServiceSyncTable<T> GetSyncTable<T>()
        {
            return new MobileServiceSyncTable<T>(_syncContext);
        }

        /// <summary>The online table of T on the server, bypassing the local store.</summary>
        public IMobileServiceTable<T> GetTable<T>()
        {
            return new MobileServiceTable<T>(this);
        }

        public Task<T> InvokeApiAsync<T>(string apiName, HttpMethod method, IDictionary<string, string> parameters)
        {
            return InvokeApiAsync<object, T>(apiName, null, method, parameters);
        }

        public async Task<U> InvokeApiAsync<T, U>(string apiName, T body, HttpMethod method, IDictionary<string, string> parameters)
        {
            if (string.IsNullOrEmpty(apiName))
            {
                throw new ArgumentNullException(nameof(apiName));
            }

            JToken content = body == null ? null : JToken.FromObject(body);
            var result = await SendAsync(method ?? HttpMethod.Post, "api/" + apiName, parameters, content, null);
            return result == null ? default(U) : result.ToObject<U>();
        }

        /// <summary>
        /// Closes the local store file; the next InitializeAsync opens a store again. HTTP stays
        /// usable.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the store is closed here, and the HTTP client stays open; the library's
                // Dispose also disposes its HTTP client.
                _syncContext.Close();
            }
        }

        /// <summary>
        /// Sends one request and returns the parsed JSON reply (null for an empty body). A reply
        /// whose status is not a success throws MobileServiceInvalidOperationException carrying
        /// the response and its parsed body.
        /// </summary>
        internal async Task<JToken> SendAsync(HttpMethod method, string relativePath, IDictionary<string, string> parameters,
            JToken body, string ifMatch)
        {
            var url = new StringBuilder(new Uri(MobileAppUri, relativePath).ToString());
            if (parameters != null && parameters.Count > 0)
            {
                url.Append(url.ToString().Contains("?") ? "&" : "?");
                url.Append(string.Join("&", parameters.Select(p =>
                    Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? ""))));
            }

            using (var request = new HttpRequestMessage(method, url.ToString()))
            {
                request.Headers.Add("ZUMO-API-VERSION", "2.0.0");
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                var token = CurrentUser?.MobileServiceAuthenticationToken;
                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers.Add("X-ZUMO-AUTH", token);
                }

                if (!string.IsNullOrEmpty(ifMatch))
                {
                    request.Headers.TryAddWithoutValidation("If-Match", "\"" + ifMatch + "\"");
                }

                if (body != null)
                {
                    request.Content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");
                }

                using (var response = await _http.SendAsync(request))
                {
                    var text = response.Content == null ? "" : await response.Content.ReadAsStringAsync();
                    var value = ParseOrNull(text);
                    if (!response.IsSuccessStatusCode)
                    {
                        var message = (value as JObject)?["error"]?.ToString();
                        if (string.IsNullOrEmpty(message))
                        {
                            message = string.IsNullOrWhiteSpace(text) ? response.ReasonPhrase : text;
                        }

                        throw new MobileServiceInvalidOperationException(
                            $"{method} {request.RequestUri.AbsolutePath}: {(int)response.StatusCode} {message}",
                            request, response, value);
                    }

                    return value;
                }
            }
        }

        private static JToken ParseOrNull(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            try
            {
                return JsonConvert.DeserializeObject<JToken>(text,
                    new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            }
            catch (JsonReaderException)
            {
                return new JValue(text);
            }
        }

        private static HttpMessageHandler BuildHandlerChain(HttpMessageHandler[] handlers)
        {
            var list = (handlers ?? new HttpMessageHandler[0]).Where(h => h != null).ToList();
            HttpMessageHandler inner;
            if (list.Count > 0 && !(list[list.Count - 1] is DelegatingHandler))
            {
                inner = list[list.Count - 1];
                list.RemoveAt(list.Count - 1);
            }
            else
            {
                inner = new HttpClientHandler();
            }

            for (var i = list.Count - 1; i >= 0; i--)
            {
                var delegating = list[i] as DelegatingHandler;
                if (delegating == null)
                {
                    throw new ArgumentException("Only the last handler may be a non-delegating handler.", nameof(handlers));
                }

                delegating.InnerHandler = inner;
                inner = delegating;
            }

            return inner;
        }
    }
}
