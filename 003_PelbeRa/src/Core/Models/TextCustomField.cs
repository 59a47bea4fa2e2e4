/*
 * Adds no members of its own; only the subtype differs from BaseCustomField.
 */
using Newtonsoft.Json;

namespace PelbeRa.Core.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class TextCustomField : BaseCustomField
    {
    }
}
