/*
 * Both send helpers go through SendCheckedAsync, which builds the URL, sets the Accept header,
 * serialises any body as JSON and returns only 2xx responses. SendAsync then parses the body and
 * disposes the response. SendForFileAsync instead passes the live response to a FileResponse,
 * which the caller must dispose.
 */
namespace CombinedApp.ApiClient
{
    using Newtonsoft.Json;
    using System = global::System;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading;
    using System.Threading.Tasks;


    /// <summary>
    /// What AppClient and MetricsClient share: the base address, the HttpClient and the send helper.
    /// Bodies go out as JSON; a 2xx answer is parsed into the result type (or handed over as a
    /// FileResponse), any other status throws ApiException.
    /// </summary>
    public abstract class ApiClientBase
    {
        private readonly HttpClient _httpClient;
        /// <summary>
        /// The same default settings are used for sending bodies and parsing answers.
        /// </summary>
        private readonly JsonSerializerSettings _settings = new JsonSerializerSettings();

        protected ApiClientBase(ApiClientConfig configuration, HttpClient httpClient)
        {
            BaseUrl = configuration.BaseUrl;
            _httpClient = httpClient;
        }

        public string BaseUrl { get; set; }

        /// <summary>
        /// When true the body is read into a string before parsing, so a parse failure carries it.
        /// </summary>
        public bool ReadResponseAsString { get; set; }

        /// <summary>
        /// Formats with the invariant culture so numbers look the same on every device, then
        /// escapes the result; null becomes an empty string, and "a b" becomes "a%20b".
        /// </summary>
        protected static string Query(object value)
        {
            return System.Uri.EscapeDataString(System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? "");
        }

        protected async Task<T> SendAsync<T>(HttpMethod method, string route, object body, CancellationToken cancellationToken)
        {
            using (var response = await SendCheckedAsync(method, route, body, "application/json", cancellationToken).ConfigureAwait(false))
            {
                // Kept so a parse failure can report the status.
                var status = (int)response.StatusCode;
                if (ReadResponseAsString)
                {
                    var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    try
                    {
                        return JsonConvert.DeserializeObject<T>(text, _settings);
                    }
                    catch (JsonException e)
                    {
                        throw new ApiException("Could not deserialize the response body string as " + typeof(T).FullName + ".", status, text, e);
                    }
                }

                // On this streaming path the body is not kept, so a parse failure carries an empty
                // body text.
                using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                using (var reader = new System.IO.StreamReader(stream))
                using (var jsonReader = new JsonTextReader(reader))
                {
                    try
                    {
                        return JsonSerializer.Create(_settings).Deserialize<T>(jsonReader);
                    }
                    catch (JsonException e)
                    {
                        throw new ApiException("Could not deserialize the response body stream as " + typeof(T).FullName + ".", status, string.Empty, e);
                    }
                }
            }
        }

        protected async Task<FileResponse> SendForFileAsync(HttpMethod method, string route, object body, CancellationToken cancellationToken)
        {
            var response = await SendCheckedAsync(method, route, body, "application/octet-stream", cancellationToken).ConfigureAwait(false);
            // Headers from the response and its content are merged into one dictionary.
            var headers = response.Headers.Concat(response.Content.Headers).ToDictionary(h => h.Key, h => h.Value);
            var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            // The response is not disposed here; the FileResponse takes ownership of it and of the
            // stream.
            return new FileResponse((int)response.StatusCode, headers, stream, response);
        }

        private async Task<HttpResponseMessage> SendCheckedAsync(HttpMethod method, string route, object body, string accept, CancellationToken cancellationToken)
        {
            // Trailing slashes are trimmed from BaseUrl and exactly one is added, so BaseUrl
            // "base/" with route "api/Sites" gives "base/api/Sites"; a null BaseUrl gives
            // "/api/Sites".
            using (var request = new HttpRequestMessage(method, (BaseUrl ?? "").TrimEnd('/') + "/" + route))
            {
                request.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse(accept));
                if (body != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body, _settings));
                    request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
                }

                // Returns once the headers arrive, so the body can be streamed rather than
                // buffered.
                var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                var status = (int)response.StatusCode;
                // A 2xx response is returned undisposed, and the caller owns it.
                if (status >= 200 && status < 300)
                    return response;

                // A non-2xx response is disposed once its body text is copied into the exception.
                using (response)
                {
                    var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    throw new ApiException("The HTTP status code of the response was not expected (" + status + ").", status, text, null);
                }
            }
        }
    }
}
