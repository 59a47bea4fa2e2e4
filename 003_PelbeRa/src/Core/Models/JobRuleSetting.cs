/*
 * Job rule settings, which Newtonsoft.Json reads and writes as the EnumMember strings rather than
 * as numbers.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelbeRa.Core.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum JobRuleSetting
    {
        /// <summary>
        /// The JSON string for this value is "disable", not the member name.
        /// </summary>
        [EnumMember(Value = "disable")]
        Disabled,

        [EnumMember(Value = "optional")]
        Optional,

        [EnumMember(Value = "required")]
        Required,

        [EnumMember(Value = "custom")]
        Custom
    }
}
