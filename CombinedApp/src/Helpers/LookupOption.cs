using Newtonsoft.Json;

namespace CombinedApp.Helpers
{
    /// <summary>
    /// A picker option: Title is shown, Id is the value written back (profile lookup lists such as
    /// Grade, Profession and PracticeArea).
    /// </summary>
    public class LookupOption
    {
        [JsonProperty("Id", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }

        [JsonProperty("Title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }
    }
}
