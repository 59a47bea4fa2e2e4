/*
 * Gives the job statuses active, inactive and deleted, written and read as those strings.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelbeRa
{

    [JsonConverter(typeof(StringEnumConverter))]
    public enum JobStatus
    {
	    [EnumMember(Value = "active")]
	    Active,
	    [EnumMember(Value = "inactive")]
	    Inactive,
	    [EnumMember(Value = "deleted")]
	    Deleted
    }
}
