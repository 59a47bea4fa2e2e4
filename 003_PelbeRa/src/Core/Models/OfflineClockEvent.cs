/*
 * JSON model of a clock event recorded on the device. It holds the root guid, clock type, employee
 * and create date, and an optional job, service item, report and custom field values. It also
 * carries the GPS authorization status, location or error, the platform, flags, the notification
 * setting and the geofences. Properties marked to ignore nulls are left out of the serialized JSON
 * when null, so the body holds only those keys that have values.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PelbeRa.Core.Requests;
using PelbeRa.Helpers;
using PelbeRa.Helpers.Converters;

namespace PelbeRa.Core.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class OfflineClockEvent
    {

        [JsonProperty("rootGuid")]
        public Guid RootGuid { get; set; }

        [JsonProperty("type")]
        public ClockType Type { get; set; }

        [JsonProperty("employeeGuid")]
        public Guid EmployeeGuid { get; set; }

        [JsonProperty("createDate")]
        public DateTimeOffset CreateDate { get; set; }

        [JsonProperty("jobGuid", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? JobGuid { get; set; }

        [JsonProperty("serviceItemGuid", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? ServiceItemGuid { get; set; }

        [JsonProperty("report", NullValueHandling = NullValueHandling.Ignore)]
        public string Report { get; set; }

        /// <summary>
        /// Custom field values are read and written through ClockEventCustomFieldValueListConverter
        /// rather than default list handling.
        /// </summary>
        [JsonProperty("customFieldData")]
        [JsonConverter(typeof(ClockEventCustomFieldValueListConverter))]
        public List<BaseCustomFieldValue> CustomFieldData { get; set; }

        [JsonProperty("gpsAuthStatus")]
        public GeoLocationAuthStatus GpsAuthStatus { get; set; }

        [JsonProperty("gpsData", NullValueHandling = NullValueHandling.Ignore)]
        public Location GpsData { get; set; }

        [JsonProperty("gpsError", NullValueHandling = NullValueHandling.Ignore)]
        public string GpsError { get; set; }

        [JsonProperty("devicePlatform")]
        public DevicePlatform? DevicePlatform { get; set; }

        [JsonProperty("flags")]
        public int Flags { get; set; }

        [JsonProperty("notificationsEnabled")]
        public bool NotificationsEnabled { get; set; }

        /// <summary>
        /// Starts as an empty dictionary, so it serializes as {} unless set to null, which drops
        /// the key; a JSON null on reading is ignored and keeps the current dictionary.
        /// </summary>
        [JsonProperty("geofences", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<Guid, ClockInGeofence> Geofences { get;  set; } = new Dictionary<Guid, ClockInGeofence>();
    }
}
