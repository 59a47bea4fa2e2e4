/*
 * A clock event note: a text or audio type and its string value.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelbeRa.Core.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class ClockEventReport
    {
        [JsonProperty("type")]
        public ReportType Type { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        /// <summary>
        /// StringEnumConverter writes the EnumMember values, so the type appears in JSON as "text"
        /// or "audio" rather than 0 or 1.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum ReportType
        {
            [EnumMember(Value = "text")]
            Text,
            [EnumMember(Value = "audio")]
            Audio
        }
    }
}
