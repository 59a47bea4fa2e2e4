using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelbeRa.Core.Models
{
    /// <summary>
    /// How a service item's JobAssignment limits the jobs it can be used with. None (the default)
    /// places no limit.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum JobAcccessControlType
    {
        [EnumMember(Value = "none")]
        None,

        [EnumMember(Value = "blockUnassigned")]
        BlockUnassigned,

        [EnumMember(Value = "blockAssigned")]
        BlockAssigned
    }
}
