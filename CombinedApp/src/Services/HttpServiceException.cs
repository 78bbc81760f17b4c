namespace CombinedApp.Services
{
    /// <summary>
    /// An HttpService failure other than a plain network or API error; the cause is the inner
    /// exception.
    /// </summary>
    public class HttpServiceException : Exception
    {
        public HttpServiceException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
