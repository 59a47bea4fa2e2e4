// Stand-in for Plugin.Settings (Xam.Plugins.Settings): the app's string settings kept in a file under
// the device's files folder (Xamarin.Essentials.DeviceStandIn.FilesDir), so they survive restarts as Android's shared
// preferences do.
using Plugin.Settings.Abstractions;
using StandIn;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool AddOrUpdateValue(string key, string value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new SettingsImplementation();
    }

    internal class SettingsImplementation : ISettings
    {
        readonly KeyValueFile store = new KeyValueFile("settings.json");

        public string GetValueOrDefault(string key, string defaultValue)
        {
            return store.Get(key, defaultValue);
        }

        public bool AddOrUpdateValue(string key, string value)
        {
            store.Set(key, value);
            return true;
        }
    }
}
