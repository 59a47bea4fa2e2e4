using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelbeRa.Core.Models
{
    /// <summary>
    /// Shares its wire strings with ServiceItemRuleType. Default (zero) is Specified, so an unset
    /// field means a specified list.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum JobRuleType
    {
        /// <summary>
        /// A specified list of jobs.
        /// </summary>
        [EnumMember(Value = "specified")]
        Specified,

        /// <summary>
        /// Jobs are optional.
        /// </summary>
        [EnumMember(Value = "optional")]
        Optional,

        /// <summary>
        /// Jobs are required.
        /// </summary>
        [EnumMember(Value = "required")]
        Required
    }
}
