// Stand-in hooks of the device for the plugins (no package): the console screen's `gps` command moves
// the device here; the GPS (Plugin.Geolocator) reports the fix and geofencing (Plugin.Geofence)
// computes enter/exit from it.
using Plugin.Geofence;
using Plugin.Geolocator;

namespace StandIn
{
    public static class Device
    {
        /// <summary>
        /// The device now is at LATITUDE, LONGITUDE with ACCURACY metres. A GPS fix stamped now answers
        /// waiting position requests, goes to the geofence computation (enter/exit callbacks carry the
        /// fix), then to the Geolocator's listeners (PositionChanged). Listeners are called on the
        /// calling thread.
        /// </summary>
        public static void SetPosition(double latitude, double longitude, double accuracy)
        {
            var fix = CrossGeolocator.Implementation.SetPosition(latitude, longitude, accuracy);
            CrossGeofence.Implementation.OnDevicePosition(fix);
            CrossGeolocator.Implementation.Report(fix);
        }
    }
}
