namespace CombinedApp.ApiClient
{
    using CombinedApp.Helpers;
    using Newtonsoft.Json;


    /// <summary>
    /// A category offered to profiles of the given ProfileType.
    /// </summary>
    public class Category : LookupOption
    {
        [JsonProperty("ProfileTypeId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int ProfileTypeId { get; set; }
    }
}
