/*
 * Maps one package's update entry from JSON. GuideId and PackageId tie the entry to a guide and a
 * package, NewEvents and PackageRows carry the changes, and UserImagesZipFile names the image
 * archive. The remaining fields repeat PackageModel's server fields, with ShortCode in place of
 * OrganisationShortCode and GuideCode, and without the device's Is* flags.
 */
namespace CombinedApp.ApiClient
{
    using CombinedApp.Helpers;
    using Newtonsoft.Json;
    using System = global::System;
    using System.Collections.Generic;


    /// <summary>
    /// One package's update, as listed in the JSON that AppUpdateResponse.ResponseDownloadUrl points
    /// at: its rows, new events and image zip, with the package's own details.
    /// </summary>
    public class UpdateResponse
    {
        /// <summary>
        /// A JSON null for these Required.DisallowNull value fields fails deserialisation; an
        /// absent one stays 0, false or the default date.
        /// </summary>
        [JsonProperty("GuideId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int GuideId { get; set; }
        
        [JsonProperty("PackageId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int PackageId { get; set; }
        
        /// <summary>
        /// A single short code, where PackageModel splits it into organisation and guide codes.
        /// </summary>
        [JsonProperty("ShortCode", NullValueHandling = NullValueHandling.Ignore)]
        public string ShortCode { get; set; }
        
        /// <summary>
        /// Left null when the entry has no image archive.
        /// </summary>
        [JsonProperty("UserImagesZipFile", NullValueHandling = NullValueHandling.Ignore)]
        public string UserImagesZipFile { get; set; }
        
        /// <summary>
        /// Both collections stay null, not empty, when the JSON omits them or sends null, so
        /// readers must check before enumerating.
        /// </summary>
        [JsonProperty("NewEvents", NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<EventMessage> NewEvents { get; set; }
        
        [JsonProperty("PackageRows", NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<AppBlockModel> PackageRows { get; set; }
        
        [JsonProperty("SectorName", NullValueHandling = NullValueHandling.Ignore)]
        public string SectorName { get; set; }
        
        [JsonProperty("Version", NullValueHandling = NullValueHandling.Ignore)]
        public string Version { get; set; }
        
        [JsonProperty("LastPublished", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTime LastPublished { get; set; }
        
        [JsonProperty("IsSecureGuide", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsSecureGuide { get; set; }
        
        [JsonProperty("AppNameEnum", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public AppName AppNameEnum { get; set; }
        
        [JsonProperty("Calculators", NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> Calculators { get; set; }
        
        [JsonProperty("HasDrugList", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool HasDrugList { get; set; }
        
        [JsonProperty("HasCalculators", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool HasCalculators { get; set; }
        
        [JsonProperty("Disclaimer", NullValueHandling = NullValueHandling.Ignore)]
        public string Disclaimer { get; set; }
        
        /// <summary>
        /// AppSite is a nested object, null when absent.
        /// </summary>
        [JsonProperty("AppSite", NullValueHandling = NullValueHandling.Ignore)]
        public AppSiteModel AppSite { get; set; }
    }
}
