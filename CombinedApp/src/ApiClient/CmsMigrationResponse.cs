namespace CombinedApp.ApiClient
{
    using Newtonsoft.Json;
    using System = global::System;
    using System.Collections.Generic;


    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    public class CmsMigrationResponse
    {
        [JsonProperty("MigrationResponses", NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<CmsMigration> MigrationResponses { get; set; } 
    }
}
