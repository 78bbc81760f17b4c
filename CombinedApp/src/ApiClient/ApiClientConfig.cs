namespace CombinedApp.ApiClient
{
    using CombinedApp.Helpers;


    /// <summary>
    /// Settings handed to each generated client when it is made: the API's base address.
    /// </summary>
    public class ApiClientConfig
    {
        public string BaseUrl { get; set; } = Constants.EnvironmentApiUrl;
    }
}
