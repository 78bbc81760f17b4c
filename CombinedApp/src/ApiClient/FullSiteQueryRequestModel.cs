namespace CombinedApp.ApiClient
{
    using Newtonsoft.Json;
    using System = global::System;
    using System.Collections.Generic;


    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    public class FullSiteQueryRequestModel : DistanceQueryRequestModel
    {
        [JsonProperty("QueryText", NullValueHandling = NullValueHandling.Ignore)]
        public string QueryText { get; set; }
        
        [JsonProperty("Facets", NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<FacetModel> Facets { get; set; } 
    }
}
