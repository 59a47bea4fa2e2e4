/*
 * Opt-in JSON shape that AppTelemetryManager persists for the last-seen high-precision mode.
 */
using Newtonsoft.Json;

namespace NorriNo.Business
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public sealed class HighPrecisionState
    {
        [JsonProperty("state")]
        public OnOff state { get; set; }
    }
}
