namespace CombinedApp.ApiClient
{
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;


    /// <summary>
    /// The metrics API: {BaseUrl}api/Metrics/RecordMetrics.
    /// </summary>
    public class MetricsClient : ApiClientBase
    {
        public MetricsClient(ApiClientConfig configuration, HttpClient httpClient) : base(configuration, httpClient)
        {
        }

        /// <summary>
        /// Sends the metrics of the organisation with this short code; the answer body is not read.
        /// </summary>
        public Task<FileResponse> RecordMetricsAsync(string shortcode, IEnumerable<MetricModel> metrics)
            => SendForFileAsync(HttpMethod.Post, "api/Metrics/RecordMetrics?shortcode=" + Query(shortcode), metrics, CancellationToken.None);
    }
}
