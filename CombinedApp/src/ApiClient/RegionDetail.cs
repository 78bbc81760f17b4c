/*
 * Maps one region entry from JSON by property name; Id may not be null in the JSON, and the other
 * two fields stay null when absent.
 */
namespace CombinedApp.ApiClient
{
    using Newtonsoft.Json;
    using System = global::System;
    using System.Collections.Generic;


    /// <summary>
    /// A region (delegation) and the levels of care offered in it.
    /// </summary>
    public class RegionDetail
    {
        [JsonProperty("Id", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }
        
        [JsonProperty("Name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        
        /// <summary>
        /// Plain ids, one for each level of care valid in this region.
        /// </summary>
        [JsonProperty("ValidLevelOfCareIds", NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<int> ValidLevelOfCareIds { get; set; }
    }
}
