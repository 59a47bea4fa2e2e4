// Stand-in for the phone's sensors and permission dialogs as the screen's `gps` and `permission`
// commands reach them: the answers go to the device hooks the Xamarin.Essentials and plugin stand-ins read.
using System.Globalization;
using Xamarin.Essentials;

namespace AndroidStandIn
{
    internal static class DeviceHooks
    {
        // gps LAT LON [ACCURACY]: the device is now there (accuracy in metres, 10 when not given).
        public static string Gps(string rest)
        {
            var words = rest.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            double latitude = 0, longitude = 0, accuracy = 10;
            if (words.Length < 2 || words.Length > 3
                || !double.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out latitude)
                || !double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out longitude)
                || (words.Length == 3 && !double.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out accuracy)))
                return "gps: use gps LAT LON [ACCURACY]";
            if (latitude < -90 || latitude > 90 || longitude < -180 || longitude > 180 || accuracy < 0)
                return "gps: no such place";
            StandIn.Device.SetPosition(latitude, longitude, accuracy);
            return null;
        }

        // permission grant|deny NAME: how the device answers NAME from now on.
        public static string Permission(string rest)
        {
            var words = rest.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            if (words.Length != 2 || (words[0] != "grant" && words[0] != "deny"))
                return "permission: use permission grant|deny NAME";
            DeviceStandIn.SetPermission(words[1], words[0] == "grant");
            return null;
        }
    }
}
