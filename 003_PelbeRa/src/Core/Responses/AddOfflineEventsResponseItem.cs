/*
 * Outcome for one uploaded offline event: its uniqueId, an error string, and a nullable clock
 * event root id.
 */
using Newtonsoft.Json;

namespace PelbeRa.Core.Responses
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class AddOfflineEventsResponseItem
    {
        [JsonProperty("uniqueId")]
        public int UniqueId { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("clockEventRootId")]
        public long? ClockEventRootId { get; set; }
    }
}
