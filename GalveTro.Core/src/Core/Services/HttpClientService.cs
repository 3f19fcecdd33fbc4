/*
 * Sends GET and JSON POST requests and wraps each answer in Response<T>. Both public methods hand
 * off to SendAsync. It builds the URL from the base, the action and the query, adds the headers,
 * and sends through one shared HttpClient. It then either deserializes the body into Data or puts
 * the status and body into Message.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using GalveTro.Core.Models;
using Newtonsoft.Json;

namespace GalveTro.Core.Services
{
    /// <summary>
    /// Calls baseUrl/action with the query URL-encoded and the headers as given. A non-success
    /// status gives IsSuccess false with the status and body in Message; transport errors throw.
    /// </summary>
    public class HttpClientService
    {
        /// <summary>
        /// Because it is static, every instance shares one client and its connections, so per-call
        /// headers go on each request and not on the client.
        /// </summary>
        static readonly HttpClient Client = new HttpClient();

        public Task<Response<T>> GetAsync<T>(Dictionary<string, string> query, string baseUrl, string action, Dictionary<string, string> headers)
        {
            return SendAsync<T>(HttpMethod.Get, query, baseUrl, action, headers, null);
        }

        public Task<Response<TResponse>> PostRequestAsync<TRequest, TResponse>(TRequest body, Dictionary<string, string> query, string baseUrl, string action, Dictionary<string, string> headers)
        {
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, Constants.jsonMediaType);
            return SendAsync<TResponse>(HttpMethod.Post, query, baseUrl, action, headers, content);
        }

        async Task<Response<T>> SendAsync<T>(HttpMethod method, Dictionary<string, string> query, string baseUrl, string action, Dictionary<string, string> headers, HttpContent content)
        {
            // Trimming the base's trailing slash avoids a doubled one: base "api/" and action
            // "orders" give "api/orders".
            var url = $"{baseUrl.TrimEnd('/')}/{action}";
            if (query != null && query.Count > 0)
            {
                // Each key and value is escaped, and a null value is sent as empty: {po: "A B", x:
                // null} gives "?po=A%20B&x=".
                url += "?" + string.Join("&", query.Select(q => $"{System.Uri.EscapeDataString(q.Key)}={System.Uri.EscapeDataString(q.Value ?? string.Empty)}"));
            }

            using (var request = new HttpRequestMessage(method, url) { Content = content })
            {
                if (headers != null)
                {
                    foreach (var header in headers)
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }

                using (var response = await Client.SendAsync(request))
                {
                    // The body is read before the status check so that a failure's Message can
                    // include it.
                    var text = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        return new Response<T> { IsSuccess = false, Message = $"{(int)response.StatusCode} {response.ReasonPhrase}: {text}" };
                    }

                    // Malformed JSON throws here rather than giving IsSuccess false.
                    return new Response<T> { IsSuccess = true, Data = JsonConvert.DeserializeObject<T>(text) };
                }
            }
        }
    }
}
