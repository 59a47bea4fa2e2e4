using Newtonsoft.Json;

namespace PelbeRa.Core.Models
{
    /// <summary>
    /// Values used to configure different aspects of the common mobile UI 
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class AppSettings
    {
        /// <summary>
        /// Desired accuracy for location services in general, in meters.
        /// This should be used for each location service by default
        /// to reduce battery drainage. Some features (i.e. tracking) may make use of
        /// the less precise locations to limit accuracy loss.
        /// <para>Location accuracy > DefaultDesiredAccuracy = reject</para>
        /// <para></para>
        /// <para>Active Clocking First Fix Accuracy</para>
        /// <para>- Within first 10 seconds of Acquire, if Accuracy <= 75 or math.Min(delta Acceleration or Distance) <= 75 then accept</para>
        /// <para>- After 10 seconds, if location is most accurate location then accecpt</para>
        /// <para></para>
        /// <para>Offline cache refresh:</para>
        /// <para>- Foreground: Accuracy <= 75</para>
        /// <para>- Background: Accuracy <= 200</para>
        /// </summary>
        [JsonProperty("defaultDesiredAccuracy")]
        public double DefaultDesiredAccuracy { get; set; } = 75.0;

        /// <summary>
        /// Desired accuracy for continuous tracking.
        /// This value should be relatively higher to achieve the desired
        /// response time without affecting battery usage significantly.
        /// <para>Location accuracy > ContinuousTrackingDesiredAccuracy = reject</para>
        /// </summary>
        [JsonProperty("continuousTrackingDesiredAccuracy")]
        public double ContinuousTrackingDesiredAccuracy { get; set; } = 500.0;

        /// <summary>
        /// Minimum time in seconds to request new locations
        /// <para>Continuous tracking offline cache refresh locations</para>
        /// <para>- Accept if locations differ by >= 60 seconds</para>
        /// </summary>
        [JsonProperty("defaultMinimumTime")]
        public int DefaultMinimumTime { get; set; } = 60;

        /// <summary>
        /// Minimum distance in meters to request new locations
        /// <para>Continuous tracking offline cache refresh locations</para>
        /// <para>- Accept if locations differ by >= 15 metres</para>
        /// </summary>
        [JsonProperty("defaultMinimumDistance")]
        public double DefaultMinimumDistance { get; set; } = 15.0;

        /// <summary>
        /// Time in milliseconds to wait before continuing with the regular flow of operations
        /// after a clock event has been made
        /// </summary>
        [JsonProperty("highPowerTimeout")]
        public int HighPowerTimeout { get; set; } = 60 * 1000;

        /// <summary>
        /// Minimum time between high power location (used as part of the set of values to
        /// later optimize location provider usage). @see DefaultMinimumTime
        /// </summary>
        [JsonProperty("highPowerMinimumTime")]
        public int HighPowerMinimumTime { get; set; } = 2;

        /// <summary>
        /// Minimum distance between high power location (used as part of the set of values to
        /// later optimize location provider usage). @see DefaultMinimumDistance
        /// </summary>
        [JsonProperty("highPowerMinDistance")]
        public double HighPowerMinDistance { get; set; }

        /// <summary>
        /// Worst case allowed accuracy for High-accuracy submissions in meters
        /// This should only be as low as the maximum accuracy acceptable for a clock
        /// event since this value is the last indicator of accuracy before giving up.
        /// <para>Active clock first try accuracy (Acquire) = 1000m</para>
        /// <para></para>
        /// <para>Client side radius 1000m (metres) (worst case first location):</para>
        /// <para>  Active clock second try accuracy = 1000m</para>
        /// <para>  Offline first try accuracy = 1000m</para>
        /// <para>  First location after app startup accuracy = 1000m</para>
        /// </summary>
        [JsonProperty("worstCaseAllowedAccuracy")]
        public double WorstCaseAllowedAccuracy { get; set; } = 1000.0;

        /// <summary>
        /// Maximum age of the location in seconds to be considered an acceptable location
        /// when not checking for accuracy.
        /// In other words, if a location is with this time frame
        /// of requesting, it is considered fine.
        /// <para>120 seconds (2 minutes):</para>
        /// <para>- Active clock for up to 120 seconds</para>
        /// <para>- Offline cache refresh foreground for up to 120 seconds</para>
        /// </summary>
        [JsonProperty("maxAgeOfLocationToBeAcceptableInSeconds")]
        public double MaxAgeOfLocationToBeAcceptableInSeconds { get; set; } = 2 * 60.0;

        /// <summary>
        /// Maximum age of the location in seconds to be considered a stale
        /// "successful" location. "Stale" means that a location resolution was successfully
        /// acquired but is too old to be considered up to date. In such case, a more
        /// recent location will be requested with more generous accuracy (given the
        /// circumstances around the activity in place).
        /// <para>15 minutes (ideal location):</para>
        /// <para>- Offline cache refresh background for up to 15 minutes</para>
        /// <para>- App start for up to 15 minutes</para>
        /// <para>- Continuous tracking</para>
        ///
        /// Mitigation:
        /// Massive idle timeout has been implemented to recover user activity
        /// faster while refreshing the location resolution in between.
        /// </summary>
        [JsonProperty("maxAgeOfLocationToBeStaleInSeconds")]
        public double MaxAgeOfLocationToBeStaleInSeconds { get; set; } = 15.0 * 60.0;

        /// <summary>
        /// Required accuracy for a continuous tracking event
        /// Note that this is the least exact value as per the related spec
        /// <para>Continuous tracking:</para>
        /// <para>- First test for fine geofence (3 metres)</para>
        /// <para>- If that fails, not in fine geofence, test coarse geofence level (15 metres)</para>
        /// <para>Continuous Tracking Location req Accuracy > GeoFence + 12m = reject</para>
        /// </summary>
        [JsonProperty("minimunRequiredAccuracyForContinuousTracking")]
        public double MinimunRequiredAccuracyForContinuousTracking { get; set; } = 250.0;

        /// <summary>
        /// Required minimum time between continuous tracking locations
        /// </summary>
        [JsonProperty("minTimeBetweenContinuousTrackingLocations")]
        public double MinTimeBetweenContinuousTrackingLocations { get; set; } = 2.0;

        /// <summary>
        /// Required minimum distance between continuous tracking locations
        /// </summary>
        [JsonProperty("minDistanceBetweenContinuousTrackingLocations")]
        public double MinDistanceBetweenContinuousTrackingLocations { get; set; } = 2.0;

        /// <summary>
        /// Required minimum accuracy (in meters) of individual locations gathered for a fix
        /// <para>Options: 50 or 100</para>
        /// </summary>
        [JsonProperty("fixMinAcceptableAccuracy")]
        public double FixMinAcceptableAccuracy { get; set; } = 50.0;

        /// <summary>
        /// Maximum distance allowed between each point used for the fix
        /// <para>Options: 50 (recommended) or 100</para>
        /// </summary>
        [JsonProperty("fixMaxAcceptableDistance")]
        public double FixMaxAcceptableDistance { get; set; } = 50.0;

        /// <summary>
        /// Maximum age of oldest locations used in a fix in seconds
        /// </summary>
        [JsonProperty("fixMaxAcceptableAge")]
        public double FixMaxAcceptableAge { get; set; } = 5 * 60.0;

        /// <summary>
        /// Minimum number of acceptable locations required for a fix
        /// <para>Options: 3 (basic), 4 (normal) or 5 (strict)</para>
        /// </summary>
        [JsonProperty("fixMinAcceptableLocations")]
        public int FixMinAcceptableLocations { get; set; } = 3;

        /// <summary>
        /// Whether the Fused Location API should be used
        /// <para>Fused Location API performs better in the active clock GPS critical path</para>
        /// </summary>
        [JsonProperty("useFusedLocationApi")]
        public bool UseFusedLocationApi { get; set; } = true;

        /// <summary>
        /// Whether to use GPS permission warnings
        /// </summary>
        [JsonProperty("useGPSPermissionWarnings")]
        public bool UseGPSPermissionWarnings { get; set; }

        /// <summary>
        /// Whether the app should pop permission notifications and exit the app when location permissions are denied
        /// </summary>
        [JsonProperty("forceGPSPermissions")]
        public bool ForceGPSPermissions { get; set; }

        /// <summary>
        /// Minimum accepted count of jobs for recent jobs list to be automatically activated
        /// when opening the job selection screen
        /// </summary>
        [JsonProperty("minJobCountForRecentListToActivate")]
        public int MinJobCountForRecentListToActivate { get; set; } = 20;

        /// <summary>
        /// Maximum number of recent jobs to be returned to a client
        /// </summary>
        [JsonProperty("maxRecentJobCount")]
        public int MaxRecentJobCount { get; set; } = 5;

        /// <summary>
        /// Whether clocking at work from an unauthorized device 
        /// is allowed
        /// <para>- false = allowed (defaults to false)</para>
        /// <para>- true = not allowed</para>
        /// </summary>
        [JsonProperty("preventAppClock")]
        public bool PreventAppClock { get; set; }

        /// <summary>
        /// Whether to require a clock-in photo
        /// <para>- false = allowed (defaults to false)</para>
        /// <para>- true = required</para>
        /// </summary>
        [JsonProperty("requireClockInPhoto")]
        public bool RequireClockInPhoto { get; set; }

        /// <summary>
        /// Whether to require a clock-out photo
        /// <para>- false = allowed (defaults to false)</para>
        /// <para>- true = required</para>
        /// </summary>
        [JsonProperty("requireClockOutPhoto")]
        public bool RequireClockOutPhoto { get; set; }

        /// <summary>
        /// Value controlling which approach the touchpoint will use to calculate duration.
        /// </summary>
        [JsonProperty("createEventDurationMode")]
        public CreateEventDurationModeEnum CreateEventDurationMode { get; set; }

        /// <summary>
        /// Returns a string representing the app settings
        /// </summary>
        public override string ToString()
        {
            // Braces are doubled so the result can be passed as a format string without the JSON
            // braces being read as placeholders; for example {"a":1} becomes
            // AppSettings={{"a":1}}.
            return $"{nameof(AppSettings)}={JsonConvert.SerializeObject(this).Replace("{", "{{").Replace("}", "}}")}";
        }

        /// <summary>
        /// MemberwiseClone is a shallow copy; every member here is a value type, so the copy shares
        /// no mutable state with the original.
        /// </summary>
        public AppSettings Clone()
        {
            return (AppSettings) this.MemberwiseClone();
        }
    }
}
