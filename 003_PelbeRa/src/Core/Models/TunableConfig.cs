/*
 * Has no members, so with opt-in serialization it writes as an empty JSON object.
 */
using Newtonsoft.Json;

namespace PelbeRa.Core.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class TunableConfig
    {

    }
}
