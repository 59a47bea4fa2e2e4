/*
 * Data classes that Json.NET maps to and from geofencing JSON. Geofences groups locations and
 * settings in dictionaries keyed by Guid, plus a default Guid list and a mapping from a Guid to a
 * list of Guids. Opt-in serialization means only members marked JsonProperty are read or written.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelbeRa.Core.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class GeofenceSettings
    {
        /// <summary>
        /// This is a public field, not a property, and opt-in serialization still includes it
        /// because it carries JsonProperty.
        /// </summary>
        [JsonProperty("locationGuids")]
        public List<Guid> locationGuids;

        /// <summary>
        /// Clock-in and display a popup warning
        /// </summary>
        [JsonProperty("clockInWarnIfNotIn")]
        public bool ClockInWarnIfNotIn { get; set; }

        [JsonProperty("clockInWarnIfNotInMessage")]
        public string ClockInWarnIfNotInMessage { get; set; }

        /// <summary>
        /// Clock-in and do not display.
        /// </summary>
        [JsonProperty("clockInBlockIfNotIn")]
        public bool ClockInBlockIfNotIn { get; set; }

        [JsonProperty("warnOnExit")]
        public bool WarnOnExit { get; set; }

        [JsonProperty("warnOnExitMessage")]
        public string WarnOnExitMessage { get; set; }

        [JsonProperty("clockOutOnExit")]
        public bool ClockOutOnExit { get; set; }

        /// <summary>
        /// Clock-out and display a popup warning
        /// </summary>
        [JsonProperty("clockOutWarnIfNotIn")]
        public bool ClockOutWarnIfNotIn { get; set; }

        [JsonProperty("clockOutWarnIfNotInMessage")]
        public string ClockOutWarnIfNotInMessage { get; set; }

        /// <summary>
        /// Clock-out and do not display.
        /// </summary>
        [JsonProperty("clockOutBlockIfNotIn")]
        public bool ClockOutBlockIfNotIn { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public sealed class GeofenceLocation
    {
        [JsonProperty("identifier")]
        public string Identifier { get; set; }

        /// <summary>
        /// These are nullable, so a missing or null coordinate stays null instead of becoming 0.
        /// </summary>
        [JsonProperty("latitude")]
        public double? Latitude { get; set; }

        [JsonProperty("longitude")]
        public double? Longitude { get; set; }

        /// <summary>
        /// A non-nullable int, so a JSON document without a radius leaves it at 0.
        /// </summary>
        [JsonProperty("radius")]
        public int Radius { get; set; }
    }

    /// <summary>
    /// There is no constructor, so any collection the JSON omits stays null, and readers must check
    /// for that.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Geofences
    {
        [JsonProperty("locations")]
        public Dictionary<Guid, GeofenceLocation> Locations;

        [JsonProperty("settings")]
        public Dictionary<Guid, GeofenceSettings> Settings;

        [JsonProperty("default")]
        public List<Guid> Default;

        [JsonProperty("jobMapping")]
        public Dictionary<Guid, List<Guid>> JobMapping;
    }
}
