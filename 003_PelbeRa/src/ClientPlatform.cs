/*
 * Lists client platforms; StringEnumConverter writes and reads each one as the lowercase string in
 * its EnumMember value rather than its number.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelbeRa
{

    [JsonConverter(typeof(StringEnumConverter))]
    public enum ClientPlatform
    {
	    [EnumMember(Value = "ios")]
	    iOS,
	    [EnumMember(Value = "android")]
	    Android,
	    [EnumMember(Value = "blackberry")]
	    BlackBerry,
	    [EnumMember(Value = "windows")]
	    Windows
    }
}
