namespace CombinedApp.ApiClient
{
    using Newtonsoft.Json;
    using System = global::System;


    /// <summary>
    /// A single file named by a CF or MF event's Content: Filename is a '/'-separated path, Url
    /// where to fetch it from.
    /// </summary>
    public class AppFile
    {
        [JsonProperty("Filename", NullValueHandling = NullValueHandling.Ignore)]
        public string Filename { get; set; }
        
        [JsonProperty("Url", NullValueHandling = NullValueHandling.Ignore)]
        public string Url { get; set; }
    }
}
