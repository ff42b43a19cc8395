using System.Net.Http;
using System.Threading.Tasks;
using Flurl;
using Newtonsoft.Json;

namespace omn3Functions.Shared.Suppot.Utils
{
    /// <summary>
    /// Calls the app's cloud functions over HTTP: Url builds {BaseUrl}api/{function}?code={key},
    /// Run sends a GET and reads the JSON reply as T. The function host is not part of this
    /// machine's setup, so a call fails when nothing listens at BaseUrl.
    /// </summary>
    public static class FlurlHelper
    {
        /// <summary>
        /// Where the function host listens; the functions host's local default.
        /// </summary>
        public static string BaseUrl { get; set; } = "http://127.0.0.1:7071/";

        private static readonly HttpClient _client = new HttpClient();

        public static Url Url(string aFunctionName, string aFunctionKey)
        {
            return BaseUrl.AppendPathSegments("api", aFunctionName).SetQueryParam("code", aFunctionKey);
        }

        public static async Task<T> Run<T>(Url aUrl)
        {
            using (var response = await _client.GetAsync(aUrl.ToString()))
            {
                response.EnsureSuccessStatusCode();
                var json = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<T>(json);
            }
        }
    }
}
