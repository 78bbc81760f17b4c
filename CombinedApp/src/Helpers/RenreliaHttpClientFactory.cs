/*
 * Builds the HTTP clients the app uses, all sharing one HttpClientHandler that decompresses gzip
 * and accepts a server certificate when it validates normally or when its thumbprint is in a fixed
 * list. Each Create method first calls SetClientHandler, which replaces the handler once it is
 * older than HandlerTimeoutInMinutes or after ForceHandlerReset has cleared it. It then wraps the
 * handler in a new HttpClient with the current culture's language, a gzip accept-encoding and no
 * timeout.
 */
using CombinedApp.ApiClient;
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace CombinedApp.Helpers
{
    public class RenreliaHttpClientFactory
    {
        private HttpClientHandler _handler;
        private DateTime _handlerStartTime = DateTime.MinValue;
        /// <summary>
        /// This is compared with the handler's age using strict greater-than. At the default 15, a
        /// handler made at minute 0 is still reused at exactly minute 15 and is replaced by the
        /// first request after that.
        /// </summary>
        public int HandlerTimeoutInMinutes { get; set; } = 15;

        #region ctor

        public RenreliaHttpClientFactory()
        {
            SetClientHandler();
        }
        #endregion

        /// <summary>
        /// Disposes the shared handler and nulls it, so the next Create call builds a fresh one and
        /// restarts the age clock.
        /// </summary>
        public void ForceHandlerReset()
        {
            _handler?.Dispose();
            _handler = null;
        }


        private void SetClientHandler()
        {
            var validThumbprints = new[]
            {
                "B9F707C4751526AD0D2B69166611C4AD6BC9AD8E",
                "90E0AFDCFAF70BAC50BBFA43E1ECE23DCE919047"
            };

            // _handlerStartTime starts at MinValue, so the first call always passes this check.
            // The old handler is only let go, not disposed, as clients made earlier may still use it.
            if ((DateTime.UtcNow - _handlerStartTime) > TimeSpan.FromMinutes(HandlerTimeoutInMinutes))
            {
                _handler = null;
            }
            if (_handler is null)
            {
                _handlerStartTime = DateTime.UtcNow;
                _handler = new HttpClientHandler
                {
                    AutomaticDecompression = DecompressionMethods.GZip
                };
                // Returning true accepts the connection. With no policy errors any certificate
                // passes. With errors, it passes only if it is non-null and its thumbprint equals
                // one of the listed values, and Contains on a string array matches
                // case-sensitively.
                _handler.ServerCertificateCustomValidationCallback = (httpRequestMessage, cert, cetChain, policyErrors) =>
                {
                    if (policyErrors == System.Net.Security.SslPolicyErrors.None)
                        return true;

                    if (cert != null)
                    {
                        if (validThumbprints.Contains(cert.Thumbprint))
                        {
                            return true;
                        }
                    }
                    return false;
                };
            }
        }

        public HttpClient CreateRenreliaClient()
        {
            SetClientHandler();
            // false keeps the shared handler alive when this client is disposed. Only
            // ForceHandlerReset disposes it; the timeout lets it go for a new one.
            var client = new HttpClient(_handler, false);
            client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue(CultureInfo.CurrentCulture.TwoLetterISOLanguageName));
            client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
            client.Timeout = TimeSpan.FromMilliseconds(-1);//We use polly for timeouts
            return client;
        }


        public AppClient CreateRenreliaAppClient(bool readResponseAsString = false)
        {
            SetClientHandler();
            var client = new HttpClient(_handler, false);
            client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue(CultureInfo.CurrentCulture.TwoLetterISOLanguageName));
            client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
            client.Timeout = TimeSpan.FromMilliseconds(-1);//We use polly for timeouts
            // ReadResponseAsString is passed through to the AppClient, and each client gets its
            // own new ApiClientConfig.
            return new AppClient(new ApiClientConfig(), client) { ReadResponseAsString = readResponseAsString };
        }

        public MetricsClient CreateRenreliaMetricsClient()
        {
            SetClientHandler();
            var client = new HttpClient(_handler, false);
            client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue(CultureInfo.CurrentCulture.TwoLetterISOLanguageName));
            client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
            client.Timeout = TimeSpan.FromMilliseconds(-1);//We use polly for timeouts
            return new MetricsClient(new ApiClientConfig(), client);
        }
    }
}
