/*
 * JSON model of one geofence: an identifier, a center point, a radius and the GeofenceAction to
 * apply on clock in, while clocked in and on clock out. Latitude and longitude are nullable, so a
 * missing or null coordinate stays null instead of becoming 0.
 */
using Newtonsoft.Json;
using PelbeRa.Helpers;

namespace PelbeRa.Core.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class ClockInGeofence
    {

        [JsonProperty("identifier")]
        public string Identifier { get; set; }

        [JsonProperty("latitude")]
        public double? Latitude { get; set; }

        [JsonProperty("longitude")]
        public double? Longitude { get; set; }

        [JsonProperty("radius")]
        public int Radius { get; set; }

        [JsonProperty("onClockIn")]
        public GeofenceAction OnClockIn{ get; set; }
        
        [JsonProperty("whileClockedIn")]
        public GeofenceAction WhileClockedIn { get; set; }

        [JsonProperty("onClockOut")]
        public GeofenceAction OnClockOut { get; set; }

    }
}
