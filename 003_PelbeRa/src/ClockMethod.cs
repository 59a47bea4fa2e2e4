/*
 * Lists the ways a clock event can be made. Each member travels in JSON as its EnumMember string
 * through StringEnumConverter, so the wire carries strings such as "phone" or "manualEntry" and
 * not numbers.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelbeRa
{

    [JsonConverter(typeof(StringEnumConverter))]
    public enum ClockMethod
    {
	    [EnumMember(Value = "phone")]
	    Phone,
	    [EnumMember(Value = "web")]
	    Web,
	    [EnumMember(Value = "mobileweb")]
	    MobileWeb,
		[EnumMember(Value = "gps")]
		Obsolete1,
        [EnumMember(Value = "api")]
	    App,
        [EnumMember(Value = "edit")]
        Edit,
        [EnumMember(Value = "sms")]
        Sms,
        [EnumMember(Value = "manualEntry")]
        ManualEntry,
        [EnumMember(Value = "machine")]
        Machine,
        [EnumMember(Value = "break")]
        Break
    }
}
