/*
 * Lists the job settings, disabled, required, optional and custom, each serialized as its
 * EnumMember string.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelbeRa
{

    [JsonConverter(typeof(StringEnumConverter))]
    public enum JobSetting
    {
	    [EnumMember(Value = "disabled")]
	    Disabled,
	    [EnumMember(Value = "required")]
	    Required,
	    [EnumMember(Value = "optional")]
	    Optional,
        [EnumMember(Value = "custom")]
        Custom
    }
}
