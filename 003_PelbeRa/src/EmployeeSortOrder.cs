/*
 * Gives the sort orders for employees, serialized as the strings idAsc, first and last.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelbeRa
{

    [JsonConverter(typeof(StringEnumConverter))]
    public enum EmployeeSortOrder
    {
		[EnumMember(Value = "idAsc")]
	    IdAsc,
	    [EnumMember(Value = "first")]
	    First,
	    [EnumMember(Value = "last")]
	    Last
    }
}
