namespace CombinedApp.ApiClient
{
    using Newtonsoft.Json;
    using System = global::System;


    /// <summary>
    /// An institution a profile belongs to; MasterKey selects its medical units.
    /// </summary>
    public class Organisation
    {
        [JsonProperty("Id", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }
        
        [JsonProperty("Name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        
        [JsonProperty("MasterKey", NullValueHandling = NullValueHandling.Ignore)]
        public string MasterKey { get; set; }
    }
}
