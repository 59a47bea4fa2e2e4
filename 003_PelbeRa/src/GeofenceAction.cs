/*
 * Lists the actions a geofence can trigger; declared outside any namespace, serialized as strings.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

[JsonConverter(typeof(StringEnumConverter))]
public enum GeofenceAction
{
    [EnumMember(Value = "nothing")]
    Nothing,
    [EnumMember(Value = "warn")]
    Warn,
    [EnumMember(Value = "block")]
    Block,
    [EnumMember(Value = "autoClockOut")]
    AutoClockOut
}
