namespace CombinedApp.ApiClient
{
    using Newtonsoft.Json;
    using System = global::System;
    using System.Collections.Generic;


    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    public class CmsMigration
    {
        [JsonProperty("TrustShortCode", NullValueHandling = NullValueHandling.Ignore)]
        public string TrustShortCode { get; set; }
        
        [JsonProperty("MasterKey", NullValueHandling = NullValueHandling.Ignore)]
        public string MasterKey { get; set; }
        
        [JsonProperty("ResponseDownloadUrl", NullValueHandling = NullValueHandling.Ignore)]
        public string ResponseDownloadUrl { get; set; }
        
        [JsonProperty("ActiveGuideIds", NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<int> ActiveGuideIds { get; set; } 
    }
}
