namespace CombinedApp.ApiClient
{
    using System = global::System;


    /// <summary>
    /// A server answer the client could not use: a status outside 2xx, or a body that does not parse.
    /// Response holds the body text when it was read.
    /// </summary>
    public class ApiException : System.Exception
    {
        public int StatusCode { get; private set; }

        public string Response { get; private set; }

        public ApiException(string message, int statusCode, string response, System.Exception innerException)
            : base(message + "\n\nStatus: " + statusCode + "\nResponse: \n" + (response ?? "(null)"), innerException)
        {
            StatusCode = statusCode;
            Response = response;
        }
    }
}
