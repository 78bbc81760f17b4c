namespace CombinedApp.ApiClient
{
    using System = global::System;
    using System.Collections.Generic;


    /// <summary>
    /// A 2xx answer handed over unparsed: status, headers and the open body stream. Disposing it
    /// closes the stream and the HTTP response.
    /// </summary>
    public class FileResponse : System.IDisposable
    {
        private System.IDisposable _response;

        public int StatusCode { get; private set; }

        public IReadOnlyDictionary<string, IEnumerable<string>> Headers { get; private set; }

        public System.IO.Stream Stream { get; private set; }

        public FileResponse(int statusCode, IReadOnlyDictionary<string, IEnumerable<string>> headers, System.IO.Stream stream, System.IDisposable response)
        {
            StatusCode = statusCode;
            Headers = headers;
            Stream = stream;
            _response = response;
        }

        public void Dispose()
        {
            Stream?.Dispose();
            _response?.Dispose();
        }
    }
}
