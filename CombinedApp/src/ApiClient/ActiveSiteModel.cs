namespace CombinedApp.ApiClient
{
    using Newtonsoft.Json;
    using System = global::System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations.Schema;


    /// <summary>
    /// A publishing site and its live guides, as listed by ActiveGuides; stored in ActiveSites.
    /// </summary>
    public class ActiveSiteModel
    {
        [JsonProperty("Id", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }
        
        [JsonProperty("Name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        
        [JsonProperty("OrganisationName", NullValueHandling = NullValueHandling.Ignore)]
        public string OrganisationName { get; set; }
        
        [JsonProperty("MasterKey", NullValueHandling = NullValueHandling.Ignore)]
        public string MasterKey { get; set; }
        
        [JsonProperty("OrgMasterKey", NullValueHandling = NullValueHandling.Ignore)]
        public string OrgMasterKey { get; set; }
        
        [JsonProperty("Guides", NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<PackageModel> Guides { get; set; }
        
        /// <summary>
        /// The guides' sector names, comma separated, for the site list.
        /// </summary>
        [NotMapped]
        public string FormattedGuides { get { return Guides == null ? string.Empty : string.Join(", ", Guides.Select(g => g.SectorName)); } }
    }
}
