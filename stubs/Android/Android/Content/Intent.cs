// Stand-in for Android.Content.Intent (Mono.Android): names the component or action to start and carries extras.
using System;
using System.Collections.Generic;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        public const string ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(string action) { Action = action; }

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public Type ComponentType { get; }
        public string Action { get; set; }
        public Android.Net.Uri Data { get; private set; }

        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }

        public Intent PutExtra(string name, int value) { extras[name] = value; return this; }

        public int GetIntExtra(string name, int defaultValue)
        {
            return extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;
        }
    }

    // Stand-in for Android.Content.IntentFilter: the actions a receiver listens to.
    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();

        public IntentFilter(string action) { actions.Add(action); }

        public bool HasAction(string action) { return actions.Contains(action); }
    }

    // Stand-in for Android.Content.BroadcastReceiver: gets the broadcasts it was registered for.
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    // The stand-in device's battery: this machine's battery when it has one, otherwise a full one on mains.
    static class Battery
    {
        internal static Intent CurrentIntent()
        {
            int level = 100;
            try
            {
                foreach (var dir in System.IO.Directory.GetDirectories("/sys/class/power_supply"))
                {
                    var capacity = System.IO.Path.Combine(dir, "capacity");
                    if (System.IO.File.Exists(capacity) && int.TryParse(System.IO.File.ReadAllText(capacity).Trim(), out var l))
                    {
                        level = l;
                        break;
                    }
                }
            }
            catch (Exception) { }
            return new Intent(Intent.ActionBatteryChanged)
                .PutExtra(Android.OS.BatteryManager.ExtraLevel, level)
                .PutExtra(Android.OS.BatteryManager.ExtraScale, 100);
        }
    }
}

namespace Android.Net
{
    // Stand-in for Android.Net.Uri: a parsed URI string.
    public sealed class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text) { this.text = text; }

        public static Uri Parse(string uriString) { return new Uri(uriString); }

        public override string ToString() { return text; }
    }
}

namespace Android.Provider
{
    // Stand-in for Android.Provider.Settings: the settings pages the app opens.
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}
