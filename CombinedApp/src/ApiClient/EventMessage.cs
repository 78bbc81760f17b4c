namespace CombinedApp.ApiClient
{
    using Newtonsoft.Json;
    using Humanizer;
    using System = global::System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;


    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    public class EventMessage
    {
        [JsonProperty("Id", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }
        
        [JsonProperty("Created", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTimeOffset Created { get; set; }
        
        [JsonProperty("ShortCode", NullValueHandling = NullValueHandling.Ignore)]
        [StringLength(40)]
        public string ShortCode { get; set; }
        
        [JsonProperty("MessageType", NullValueHandling = NullValueHandling.Ignore)]
        [StringLength(2)]
        public string MessageType { get; set; }
        
        [JsonProperty("MessageAction", NullValueHandling = NullValueHandling.Ignore)]
        [StringLength(2)]
        public string MessageAction { get; set; }
        
        [JsonProperty("Summary", NullValueHandling = NullValueHandling.Ignore)]
        [StringLength(140)]
        public string Summary { get; set; }
        
        [JsonProperty("Content", NullValueHandling = NullValueHandling.Ignore)]
        public string Content { get; set; }
        
        [NotMapped]
        public string CreatedHumanised { get { return Created.Humanize();} }
    }
}
