/*
 * Location settings with no JSON mapping; a new instance starts with the preference and continuous
 * tracking disabled and GPS accuracy and timeout at 0.
 */
namespace PelbeRa.Core.Models
{
    public sealed class LocationSettings
    {
        public LocationSettingsPreference SettingsPreference { get; set; }

        public double GpsAccuracy { get; set; }

        public double GpsTimeout { get; set; }

        public ContinuousTrackingSetting ContinuousTrackingSetting { get; set; }

        public LocationSettings()
        {
            SettingsPreference = LocationSettingsPreference.Disabled;
            GpsAccuracy = 0;
            GpsTimeout = 0;
            ContinuousTrackingSetting = ContinuousTrackingSetting.Disabled;
        }
    }
}
