/*
 * Holds a single flag, IsEnabled, describing a geolocation radio state change.
 */
namespace NorriNo.Notifications
{
    public sealed class GeolocationRadioStateChangedNotification
    {
        public bool IsEnabled { get; set; }
    }
}
