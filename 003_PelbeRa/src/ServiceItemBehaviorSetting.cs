/*
 * Lists the service item behaviors; their JSON strings use underscores, such as employee_choose
 * and use_rules.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelbeRa
{

    [JsonConverter(typeof(StringEnumConverter))]
    public enum ServiceItemBehaviorSetting
    {
	    [EnumMember(Value = "default")]
	    Default,
	    [EnumMember(Value = "employee_choose")]
	    EmployeeChoose,
	    [EnumMember(Value = "use_rules")]
	    UseRules
    }
}
