/*
 * Describes one guide package both as the server sends it and as this device stores it. Newtonsoft
 * maps the server fields by their JsonProperty names, and Entity Framework keys the stored row on
 * PackageId. The five Is* flags carry no JsonProperty attribute and record this device's progress
 * with the package, from download through disclaimer and unlock. LastPublishHumanised is worked
 * out from LastPublished on each read and is kept out of the table.
 */
namespace CombinedApp.ApiClient
{
    using CombinedApp.Helpers;
    using Newtonsoft.Json;
    using Humanizer;
    using System = global::System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;


    /// <summary>
    /// One published package of a guide. The server fields come with the guide lists; the Is*
    /// flags below them are this device's state and are kept in Packages.
    /// </summary>
    public class PackageModel
    {
        /// <summary>
        /// [Key] makes PackageId the table's primary key, so two packages with the same id cannot
        /// both be stored.
        /// </summary>
        [Key]
        [JsonProperty("PackageId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int PackageId { get; set; }
        
        /// <summary>
        /// Required.DisallowNull here and on the other attributed value fields means a JSON null
        /// fails deserialisation, while a missing property leaves the type's default, such as 0 or
        /// false.
        /// </summary>
        [JsonProperty("GuideId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int GuideId { get; set; }
        
        [JsonProperty("SectorName", NullValueHandling = NullValueHandling.Ignore)]
        public string SectorName { get; set; }
        
        [JsonProperty("OrganisationShortCode", NullValueHandling = NullValueHandling.Ignore)]
        public string OrganisationShortCode { get; set; }
        
        [JsonProperty("GuideCode", NullValueHandling = NullValueHandling.Ignore)]
        public string GuideCode { get; set; }
        
        [JsonProperty("Version", NullValueHandling = NullValueHandling.Ignore)]
        public string Version { get; set; }
        
        [JsonProperty("LastPublished", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTime LastPublished { get; set; }
        
        [JsonProperty("IsSecureGuide", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsSecureGuide { get; set; }
        
        [JsonProperty("AppNameEnum", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public AppName AppNameEnum { get; set; }
        
        /// <summary>
        /// Keys of the calculators this package offers (Calculator.Key).
        /// </summary>
        [JsonProperty("Calculators", NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> Calculators { get; set; }
        
        [JsonProperty("HasDrugList", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool HasDrugList { get; set; }
        
        [JsonProperty("HasCalculators", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool HasCalculators { get; set; }
        
        /// <summary>
        /// HTML the user accepts before the guide first opens; none when the guide has no disclaimer.
        /// </summary>
        [JsonProperty("Disclaimer", NullValueHandling = NullValueHandling.Ignore)]
        public string Disclaimer { get; set; }
        
        /// <summary>
        /// AppSite is a nested object and stays null when the JSON has none.
        /// </summary>
        [JsonProperty("AppSite", NullValueHandling = NullValueHandling.Ignore)]
        public AppSiteModel AppSite { get; set; }
        
        public bool IsActive { get; set; }
        
        public bool IsDownloaded { get; set; }
        
        public bool IsCurrentGuide { get; set; }
        
        public bool IsDisclaimerAccepted { get; set; }
        
        public bool IsUnlocked { get; set; }
        
        /// <summary>
        /// NotMapped keeps this out of the table; the text is rebuilt from LastPublished on every
        /// read, so a package published two days earlier shows as "2 days ago".
        /// </summary>
        [NotMapped]
        public string LastPublishHumanised { get { return LastPublished.Humanize(); } }
    }
}
