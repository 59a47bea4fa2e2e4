/*
 * Gives the continuous tracking setting as disabled or enabled, serialized as those strings.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelbeRa
{

    [JsonConverter(typeof(StringEnumConverter))]
    public enum ContinuousTrackingSetting
    {
	    [EnumMember(Value = "disabled")]
	    Disabled,
	    [EnumMember(Value = "enabled")]
	    Enabled
    }
}
