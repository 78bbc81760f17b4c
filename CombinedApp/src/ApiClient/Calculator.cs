namespace CombinedApp.ApiClient
{
    using Newtonsoft.Json;
    using System = global::System;


    /// <summary>
    /// A calculator page; Key names its file calc/{Key}.html and is what PackageModel.Calculators
    /// lists.
    /// </summary>
    public class Calculator
    {
        [JsonProperty("Id", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }
        
        [JsonProperty("Key", NullValueHandling = NullValueHandling.Ignore)]
        public string Key { get; set; }
        
        [JsonProperty("Title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }
    }
}
