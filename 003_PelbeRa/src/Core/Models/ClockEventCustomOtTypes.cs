/*
 * JSON model pairing a display name with a number of minutes; OptIn serializes only these two
 * marked properties.
 */
using Newtonsoft.Json;
using PelbeRa.Helpers;

namespace PelbeRa.Core.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class ClockEventCustomOtTypes
    {
	    [JsonProperty("displayName")]
        public string DisplayName { get; set; }

	    [JsonProperty("minutes")]
        public int Minutes { get; set; }
    }
}
