namespace CombinedApp.ApiClient
{
    using Newtonsoft.Json;
    using System = global::System;


    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    public class FacetModel : FacetDefinitionModel
    {
        [JsonProperty("Value", NullValueHandling = NullValueHandling.Ignore)]
        public string Value { get; set; }
        
        [JsonProperty("Boost", NullValueHandling = NullValueHandling.Ignore)]
        public int? Boost { get; set; } 
    }
}
