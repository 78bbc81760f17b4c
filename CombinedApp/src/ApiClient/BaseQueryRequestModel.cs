namespace CombinedApp.ApiClient
{
    using Newtonsoft.Json;
    using System = global::System;


    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    public class BaseQueryRequestModel
    {
        [JsonProperty("PageSize", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int PageSize { get; set; }
        
        [JsonProperty("PageNumber", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int PageNumber { get; set; } 
    }
}
