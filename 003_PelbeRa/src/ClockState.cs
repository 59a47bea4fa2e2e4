/*
 * Gives an employee's two clock states, serialized as the strings clockedOut and clockedIn.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelbeRa
{

    [JsonConverter(typeof(StringEnumConverter))]
    public enum ClockState
    {
	    [EnumMember(Value = "clockedOut")]
	    ClockedOut,
	    [EnumMember(Value = "clockedIn")]
	    ClockedIn
    }
}
