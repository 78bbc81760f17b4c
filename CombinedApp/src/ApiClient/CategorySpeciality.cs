/*
 * A speciality option of LookupOption, tied to its category through CategoryId.
 */
namespace CombinedApp.ApiClient
{
    using CombinedApp.Helpers;
    using Newtonsoft.Json;


    public class CategorySpeciality : LookupOption
    {
        [JsonProperty("CategoryId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int CategoryId { get; set; }
    }
}
