namespace CombinedApp.ApiClient
{
    using Newtonsoft.Json;
    using System = global::System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;


    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    public class MetricModel
    {
        [JsonProperty("ModelType", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int ModelType { get; set; }
        
        [JsonProperty("ObjectId", NullValueHandling = NullValueHandling.Ignore)]
        public string ObjectId { get; set; }
        
        [JsonProperty("Os", NullValueHandling = NullValueHandling.Ignore)]
        public string Os { get; set; }
        
        [JsonProperty("RowId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int RowId { get; set; }
        
        [JsonProperty("Fpid", NullValueHandling = NullValueHandling.Ignore)]
        public string Fpid { get; set; }
        
        [JsonProperty("Lat", NullValueHandling = NullValueHandling.Ignore)]
        public double? Lat { get; set; }
        
        [JsonProperty("Lng", NullValueHandling = NullValueHandling.Ignore)]
        public double? Lng { get; set; }
        
        [JsonProperty("Childids", NullValueHandling = NullValueHandling.Ignore)]
        public string Childids { get; set; }
        
        [JsonProperty("DeviceId", NullValueHandling = NullValueHandling.Ignore)]
        public int? DeviceId { get; set; }
        
        [JsonProperty("MetricTypeId", NullValueHandling = NullValueHandling.Ignore)]
        public int? MetricTypeId { get; set; }
        
        [JsonProperty("Reference", NullValueHandling = NullValueHandling.Ignore)]
        public int? Reference { get; set; }
        
        [JsonProperty("Reference2", NullValueHandling = NullValueHandling.Ignore)]
        public int? Reference2 { get; set; }
        
        [JsonProperty("Reference3", NullValueHandling = NullValueHandling.Ignore)]
        public string Reference3 { get; set; }
        
        [JsonProperty("AttributeValues", NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.IDictionary<string, string> AttributeValues { get; set; } 
        
        [Key]
        public int Id { get; set; }
    }
}
