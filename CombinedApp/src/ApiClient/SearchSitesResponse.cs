namespace CombinedApp.ApiClient
{
    using Newtonsoft.Json;
    using System = global::System;
    using System.Collections.Generic;


    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SearchSitesResponse
    {
        [JsonProperty("Query", NullValueHandling = NullValueHandling.Ignore)]
        public string Query { get; set; }
        
        [JsonProperty("Sites", NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<AppSiteModel> Sites { get; set; } 
    }
}
