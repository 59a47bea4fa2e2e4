/*
 * Opt-in JSON type with no members; it serializes as an empty object.
 */
using Newtonsoft.Json;

namespace PelbeRa.Core.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class GpsConfig
    {
    }
}
