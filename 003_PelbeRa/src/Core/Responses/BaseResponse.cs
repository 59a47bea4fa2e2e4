/*
 * Fields inherited by every response type: an optional upgrade URL, the server's nullable org
 * config version, NorriNoInfo and an idempotentReplayed flag.
 */
using Newtonsoft.Json;
using PelbeRa.Core.Models;

namespace PelbeRa.Core.Responses
{
    [JsonObject(MemberSerialization.OptIn)]
    public class BaseResponse
    {
        public string OptionalUpgradeURL { get; set; }
        public long? ServerOrgConVersion { get; set; }
        public NorriNoInfo NorriNoInfo { get; set; }
        public bool idempotentReplayed { get; set; }
    }
}
