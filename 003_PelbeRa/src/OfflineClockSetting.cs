/*
 * Gives the offline clock setting as disabled, enabled or chosen per employee, serialized as
 * strings.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelbeRa
{

    [JsonConverter(typeof(StringEnumConverter))]
    public enum OfflineClockSetting
    {
	    [EnumMember(Value = "disabled")]
	    Disabled,
	    [EnumMember(Value = "enabled")]
	    Enabled,
	    [EnumMember(Value = "employee")]
	    Employee
    }
}
