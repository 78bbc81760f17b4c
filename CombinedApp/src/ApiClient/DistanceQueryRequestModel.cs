namespace CombinedApp.ApiClient
{
    using Newtonsoft.Json;
    using System = global::System;


    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    public class DistanceQueryRequestModel : BaseQueryRequestModel
    {
        [JsonProperty("Lat", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public double Lat { get; set; }
        
        [JsonProperty("Lng", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public double Lng { get; set; }
        
        [JsonProperty("DistanceInMiles", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int DistanceInMiles { get; set; } 
    }
}
