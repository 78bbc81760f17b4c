namespace CombinedApp.ApiClient
{
    using Newtonsoft.Json;
    using System = global::System;
    using System.ComponentModel.DataAnnotations;


    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    public class BlockModel
    {
        [JsonProperty("UniqueId", NullValueHandling = NullValueHandling.Ignore)]
        public string UniqueId { get; set; }
        
        [JsonProperty("Title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }
        
        [JsonProperty("ContentHtml", NullValueHandling = NullValueHandling.Ignore)]
        public string ContentHtml { get; set; }
        
        [JsonProperty("IconPath", NullValueHandling = NullValueHandling.Ignore)]
        public string IconPath { get; set; }
        
        [JsonProperty("IsOpen", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsOpen { get; set; }
        
        [JsonProperty("Order", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Order { get; set; }
        
        [JsonProperty("Level", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Level { get; set; } 
    }
}
