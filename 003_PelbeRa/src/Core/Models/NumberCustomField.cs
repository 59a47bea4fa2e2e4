/*
 * A numeric custom field with optional lower and upper bounds, each written as null when unset.
 */
using Newtonsoft.Json;

namespace PelbeRa.Core.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class NumberCustomField : BaseCustomField
    {
        [JsonProperty("minValue")]
        public double? MinValue { get; set; }

        [JsonProperty("maxValue")]
        public double? MaxValue { get; set; }
    }
}
