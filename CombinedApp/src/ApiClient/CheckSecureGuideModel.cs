namespace CombinedApp.ApiClient
{
    using Newtonsoft.Json;
    using System = global::System;


    /// <summary>
    /// A PIN entered for a secure guide package, sent to CheckPin.
    /// </summary>
    public class CheckSecureGuideModel
    {
        [JsonProperty("PackageId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int PackageId { get; set; }
        
        [JsonProperty("SiteId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int SiteId { get; set; }
        
        [JsonProperty("PinCode", NullValueHandling = NullValueHandling.Ignore)]
        public string PinCode { get; set; }
    }
}
