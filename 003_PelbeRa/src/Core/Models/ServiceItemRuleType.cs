using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelbeRa.Core.Models
{
    /// <summary>
    /// Mirrors JobRuleType's wire strings. An unset value defaults to Specified, and any string
    /// outside these three fails deserialization.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ServiceItemRuleType
    {
        /// <summary>
        /// A specified list of services.
        /// </summary>
        [EnumMember(Value = "specified")]
        Specified,

        /// <summary>
        /// Services are optional.
        /// </summary>
        [EnumMember(Value = "optional")]
        Optional,

        /// <summary>
        /// Services are required.
        /// </summary>
        [EnumMember(Value = "required")]
        Required
    }
}
