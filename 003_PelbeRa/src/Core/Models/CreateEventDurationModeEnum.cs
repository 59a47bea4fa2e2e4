using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelbeRa.Core.Models
{
    /// <summary>
    /// The JSON carries the EnumMember strings, so member names can change freely. Any incoming
    /// string not listed here makes deserialization throw.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CreateEventDurationModeEnum
    {
        /// <summary>
        /// The user is able to specify either a time or a duration.
        /// </summary>
        [EnumMember(Value = "allowBoth")]
		AllowBoth,

        /// <summary>
        /// The user only specifies a duration.
        /// </summary>
        [EnumMember(Value = "onlyDuration")]
		OnlyDuration,

        /// <summary>
        /// The user only specifies a date and time.
        /// </summary>
        [EnumMember(Value = "onlyTimeStamp")]
		OnlyTimeStamp
    }
}
