/*
 * Shared shape of clock requests: report text, GPS location with auth status and error, device
 * platform, flag bits, geofences and custom field values, each under its own JSON key. Validate
 * adds a required device platform to the base domain and token checks. ValidateParams is a virtual
 * hook that subclasses may override with org-config checks.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using PelbeRa.Core.Models;
using PelbeRa.Core.Validators;
using PelbeRa.Helpers.Converters;

namespace PelbeRa.Core.Requests
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class BaseClockRequest : BaseRequest
    {
        /// <summary>
        /// Read and written through CustomFieldValueListConverter; the constructor starts it as an
        /// empty list.
        /// </summary>
        [JsonProperty("customFieldData")]
        [JsonConverter(typeof(CustomFieldValueListConverter))]
        public List<BaseCustomFieldValue> CustomFieldValues;

        public const string GpsErrorTimedOut = "TimedOut";

        /// <summary>
        /// Single-bit masks for Flags, at bits 14, 15 and 16, so they can be combined with bitwise
        /// OR and tested with AND.
        /// </summary>
        public const int Flags_geofenceClockIn = 0x4000;
        public const int Flags_geofenceClockOut = 0x8000;
        public const int Flags_geofenceWarning = 0x10000;

        /// <summary>
        /// Left out of the JSON when null, as are gpsData and gpsError.
        /// </summary>
        [JsonProperty("report", NullValueHandling = NullValueHandling.Ignore)]
        public string Report { get; set; }

        [JsonProperty("gpsAuthStatus")]
        public GeoLocationAuthStatus GpsAuthStatus { get; set; }

        [JsonProperty("gpsData", NullValueHandling = NullValueHandling.Ignore)]
        public Location Location { get; set; }

        [JsonProperty("gpsError", NullValueHandling = NullValueHandling.Ignore)]
        public string GpsError { get; set; }

        [JsonProperty("devicePlatform")]
        public DevicePlatform? DevicePlatform { get; set; }

        [JsonProperty("flags")]
        public int Flags { get; set; }

        /// <summary>
        /// Starts as an empty dictionary, so it is written as {} unless set to null, in which case
        /// it is omitted.
        /// </summary>
        [JsonProperty("geofences", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<Guid, ClockInGeofence> Geofences { get; set; } = new Dictionary<Guid, ClockInGeofence>();

        public BaseClockRequest()
        {
            this.CustomFieldValues = new List<BaseCustomFieldValue>();
            this.Flags = 0;
        }

        public override void Validate()
        {
            base.Validate();

            // The nullable enum is checked only after the domain and token checks pass.
            if (this.DevicePlatform == null)
            {
                throw new ArgumentException("DevicePlatform must be set for this operation");
            }
        }

        public virtual void ValidateParams(OrgCon orgCon)
        {

        }

        protected void ValidateCustomFields(OrgCon orgCon)
        {
            
        }
    }
}
