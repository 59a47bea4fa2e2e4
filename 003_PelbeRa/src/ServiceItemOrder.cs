/*
 * Gives the sort orders for service items, serialized as idAsc and name.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelbeRa
{

    [JsonConverter(typeof(StringEnumConverter))]
    public enum ServiceItemOrder
    {
		[EnumMember(Value = "idAsc")]
	    IdAsc,
	    [EnumMember(Value = "name")]
	    Name,
    }
}
