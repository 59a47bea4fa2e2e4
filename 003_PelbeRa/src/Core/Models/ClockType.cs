using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelbeRa.Core.Models
{
    /// <summary>
    /// Travels as "in" or "out". Member order does not affect the JSON, but the default value is
    /// In.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ClockType
    {
        /// <summary>
        /// Clock in
        /// </summary>
        [EnumMember(Value = "in")]
		In,

        /// <summary>
        /// Clock out
        /// </summary>
        [EnumMember(Value = "out")]
		Out
    }
}
