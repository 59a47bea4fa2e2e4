/*
 * Holds the unread notification count from key n; a JSON null is ignored, leaving 0.
 */
using Newtonsoft.Json;
using PelbeRa.Helpers;

namespace PelbeRa.Core.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class NorriNoInfo
    {
	    [JsonProperty("n", NullValueHandling = NullValueHandling.Ignore)]
        public int UnreadNotifications { get; set; }

    }
}
