/*
 * Maps to JSON names email, text and alertId through Newtonsoft JsonProperty attributes.
 */
using Newtonsoft.Json;

namespace CombinedApp.Models
{
    public class PushPayload
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("alertId")]
        public int AlertId { get; set; }
    }
}
