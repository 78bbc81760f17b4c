namespace CombinedApp.ApiClient
{
    using Newtonsoft.Json;
    using System = global::System;
    using System.Collections.Generic;


    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    public class UpdateRequestModel
    {
        [JsonProperty("GuideId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int GuideId { get; set; }
        
        [JsonProperty("PackageId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int PackageId { get; set; }
        
        [JsonProperty("MaxEvents", NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.IDictionary<string, int> MaxEvents { get; set; }
        
        [JsonProperty("UniqueId", NullValueHandling = NullValueHandling.Ignore)]
        public System.Guid? UniqueId { get; set; }
        
        [JsonProperty("SyncId", NullValueHandling = NullValueHandling.Ignore)]
        public System.Guid? SyncId { get; set; }
        
        [JsonProperty("SiteMasterKey", NullValueHandling = NullValueHandling.Ignore)]
        public string SiteMasterKey { get; set; } 
    }
}
