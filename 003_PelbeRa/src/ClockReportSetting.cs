/*
 * Lists the modes of the clock report setting; each member is written to and read from JSON as its
 * EnumMember string.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelbeRa
{

    [JsonConverter(typeof(StringEnumConverter))]
    public enum ClockReportSetting
    {
	    [EnumMember(Value = "disabled")]
	    Disabled,
	    [EnumMember(Value = "required")]
	    Required,
	    [EnumMember(Value = "optional")]
	    Optional,
	    [EnumMember(Value = "employee")]
	    Employee
    }
}
