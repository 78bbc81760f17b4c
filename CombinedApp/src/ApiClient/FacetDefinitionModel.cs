namespace CombinedApp.ApiClient
{
    using Newtonsoft.Json;
    using System = global::System;


    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    public class FacetDefinitionModel
    {
        [JsonProperty("Key", NullValueHandling = NullValueHandling.Ignore)]
        public string Key { get; set; }
        
        [JsonProperty("Type", NullValueHandling = NullValueHandling.Ignore)]
        public string Type { get; set; }
        
        [JsonProperty("Order", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Order { get; set; } 
    }
}
