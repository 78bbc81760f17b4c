/*
 * Maps each property to the JSON property of the same name. The Required fields reject a JSON
 * null, while Ignore leaves a property at its current value when the JSON holds null. The distance
 * is kept out of storage.
 */
namespace CombinedApp.ApiClient
{
    using Newtonsoft.Json;
    using System = global::System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations.Schema;


    /// <summary>
    /// A medical organisation site and its packages; stored in AppSites.
    /// </summary>
    public class AppSiteModel
    {
        /// <summary>
        /// A JSON null fails the parse; a missing Id stays 0.
        /// </summary>
        [JsonProperty("Id", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }
        
        [JsonProperty("Name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        
        [JsonProperty("OrganisationName", NullValueHandling = NullValueHandling.Ignore)]
        public string OrganisationName { get; set; }
        
        [JsonProperty("MasterKey", NullValueHandling = NullValueHandling.Ignore)]
        public string MasterKey { get; set; }
        
        [JsonProperty("OrganisationMasterKey", NullValueHandling = NullValueHandling.Ignore)]
        public string OrganisationMasterKey { get; set; }
        
        /// <summary>
        /// Rejects a JSON null like Id; a missing value leaves the site inactive.
        /// </summary>
        [JsonProperty("IsActive", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsActive { get; set; }
        
        [JsonProperty("MedicalDevicePin", NullValueHandling = NullValueHandling.Ignore)]
        public string MedicalDevicePin { get; set; }
        
        /// <summary>
        /// Nullable, so a site without coordinates keeps null instead of zero.
        /// </summary>
        [JsonProperty("Latitude", NullValueHandling = NullValueHandling.Ignore)]
        public double? Latitude { get; set; }
        
        [JsonProperty("Longitude", NullValueHandling = NullValueHandling.Ignore)]
        public double? Longitude { get; set; }
        
        /// <summary>
        /// A JSON null leaves the collection unset, which is null on a newly parsed site.
        /// </summary>
        [JsonProperty("Packages", NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<PackageModel> Packages { get; set; }
        
        /// <summary>
        /// Miles from the location the search was made from; only meaningful in a NearSites answer.
        /// </summary>
        [JsonProperty("DistanceFromCurrentLocation", NullValueHandling = NullValueHandling.Ignore)]
        [NotMapped]
        public double? DistanceFromCurrentLocation { get; set; }
    }
}
