namespace CombinedApp.ApiClient
{
    using Newtonsoft.Json;
    using System = global::System;


    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ProfileModel
    {
        [JsonProperty("UniqueId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.Guid UniqueId { get; set; }
        
        [JsonProperty("KeyValuePairs", NullValueHandling = NullValueHandling.Ignore)]
        public string KeyValuePairs { get; set; }
        
        [JsonProperty("SyncId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.Guid SyncId { get; set; }
        
        [JsonProperty("IsSyncRequired", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsSyncRequired { get; set; } 
    }
}
