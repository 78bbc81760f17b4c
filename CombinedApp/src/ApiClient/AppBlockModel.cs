/*
 * Extends BlockModel with the tree position and flags of a content row, each mapped to the JSON
 * property of the same name.
 */
namespace CombinedApp.ApiClient
{
    using Newtonsoft.Json;
    using System = global::System;


    /// <summary>
    /// A guide content row as sent in UpdateResponse.PackageRows; ParentId null is a root row.
    /// </summary>
    public class AppBlockModel : BlockModel
    {
        /// <summary>
        /// A JSON null here fails the parse, and a missing property leaves 0.
        /// </summary>
        [JsonProperty("Id", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }
        
        /// <summary>
        /// A missing or null ParentId stays null, which marks a root row.
        /// </summary>
        [JsonProperty("ParentId", NullValueHandling = NullValueHandling.Ignore)]
        public int? ParentId { get; set; }
        
        /// <summary>
        /// Like Id, the flags reject a JSON null and default to false when missing.
        /// </summary>
        [JsonProperty("HasChildren", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool HasChildren { get; set; }
        
        [JsonProperty("IsDrug", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsDrug { get; set; }
        
        [JsonProperty("IsMedicalDevice", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsMedicalDevice { get; set; }
        
        /// <summary>
        /// A null value is ignored, so the property keeps its previous value.
        /// </summary>
        [JsonProperty("TitleCss", NullValueHandling = NullValueHandling.Ignore)]
        public string TitleCss { get; set; }
    }
}
