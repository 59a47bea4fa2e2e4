/*
 * Lists the employee types, with Unknown as member 0; each travels in JSON as its EnumMember
 * string.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelbeRa
{

    [JsonConverter(typeof(StringEnumConverter))]
    public enum EmployeeType
    {
	    [EnumMember(Value = "unknown")]
	    Unknown,
	    [EnumMember(Value = "admin")]
	    Admin,
	    [EnumMember(Value = "normal")]
	    Normal,
	    [EnumMember(Value = "merchantEmployee")]
	    MerchantEmployee
    }
}
