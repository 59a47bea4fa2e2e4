// Stand-in for Android.OS.Build (Mono.Android): the stand-in device's model and Android version
// (API 34, Android 14); model and maker come from this machine.
namespace Android.OS
{
    public static class Build
    {
        public static string Manufacturer { get { return "StandIn"; } }

        public static string Model { get { return System.Environment.MachineName; } }

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get { return BuildVersionCodes.UpsideDownCake; } }

            public static string Release { get { return "14"; } }
        }
    }

    public enum BuildVersionCodes
    {
        UpsideDownCake = 34
    }

    // Stand-in for Android.OS.IBinder: what a bound service hands its clients.
    public interface IBinder
    {
    }

    // Stand-in for Android.OS.BatteryManager: the extras of the battery-changed broadcast.
    public static class BatteryManager
    {
        public const string ExtraLevel = "level";
        public const string ExtraScale = "scale";
    }
}
