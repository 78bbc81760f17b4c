namespace CombinedApp.ApiClient
{
    using Newtonsoft.Json;
    using System = global::System;
    using System.Collections.Generic;


    /// <summary>
    /// A site and its guides, as answered by GetGuidesBySiteMasterKey.
    /// </summary>
    public class AppGuidesModel
    {
        [JsonProperty("SelectedSite", NullValueHandling = NullValueHandling.Ignore)]
        public AppSiteModel SelectedSite { get; set; }
        
        [JsonProperty("Guides", NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<PackageModel> Guides { get; set; }
    }
}
