// Stand-in for Xamarin.Essentials.Preferences: string preferences kept in a file under the device's
// files folder (DeviceStandIn.FilesDir), so they survive restarts as Android's shared preferences do.
using StandIn;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly KeyValueFile store = new KeyValueFile("essentials-preferences.json");

        public static string Get(string key, string defaultValue)
        {
            return store.Get(key, defaultValue);
        }

        public static void Set(string key, string value)
        {
            store.Set(key, value);
        }
    }
}
