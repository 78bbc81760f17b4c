namespace CombinedApp.ApiClient
{
    using Newtonsoft.Json;
    using System = global::System;


    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.3.1.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ActiveMasterSiteModel
    {
        [JsonProperty("SiteId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int SiteId { get; set; }
        
        [JsonProperty("SiteName", NullValueHandling = NullValueHandling.Ignore)]
        public string SiteName { get; set; }
        
        [JsonProperty("OrgName", NullValueHandling = NullValueHandling.Ignore)]
        public string OrgName { get; set; }
        
        [JsonProperty("OrgMasterKey", NullValueHandling = NullValueHandling.Ignore)]
        public string OrgMasterKey { get; set; }
        
        [JsonProperty("MasterKey", NullValueHandling = NullValueHandling.Ignore)]
        public string MasterKey { get; set; }
        
        [JsonProperty("CentreId", NullValueHandling = NullValueHandling.Ignore)]
        public int? CentreId { get; set; }
        
        [JsonProperty("ShortCode", NullValueHandling = NullValueHandling.Ignore)]
        public string ShortCode { get; set; }
        
        [JsonProperty("RegionId", NullValueHandling = NullValueHandling.Ignore)]
        public int? RegionId { get; set; }
        
        [JsonProperty("LevelOfCareId", NullValueHandling = NullValueHandling.Ignore)]
        public int? LevelOfCareId { get; set; } 
    }
}
