// Stand-in hooks of the device for Xamarin.Essentials and the plugins (no package): where the app's
// files go and how the device answers permission requests. The console screen sets the answers; Preferences,
// Permissions and the plugins in stubs/Plugins read them.
using System;
using System.Collections.Generic;
using System.IO;

namespace Xamarin.Essentials
{
    public static class DeviceStandIn
    {
        static readonly object gate = new object();
        static readonly Dictionary<string, bool> answers = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        static readonly HashSet<string> requested = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static string filesDir;

        /// <summary>
        /// The app's files folder: settings, preferences and photos go under it. Defaults to
        /// &lt;NORRINO_HOME&gt;/files, or &lt;temp&gt;/norrino/files when NORRINO_HOME is not set.
        /// </summary>
        public static string FilesDir
        {
            get
            {
                lock (gate)
                {
                    if (filesDir == null)
                    {
                        string home = Environment.GetEnvironmentVariable("NORRINO_HOME");
                        if (string.IsNullOrEmpty(home))
                            home = Path.Combine(Path.GetTempPath(), "norrino");
                        filesDir = Path.Combine(home, "files");
                        Directory.CreateDirectory(filesDir);
                    }
                    return filesDir;
                }
            }
        }

        /// <summary>
        /// Sets how the device answers the permission NAME from now on (a granted permission can be
        /// revoked). Names: Camera, LocationWhenInUse, LocationAlways, PreciseLocation, or any other;
        /// case is ignored. A name never set is granted.
        /// </summary>
        public static void SetPermission(string name, bool granted)
        {
            lock (gate)
                answers[name] = granted;
        }

        /// <summary>The device's current answer for the permission NAME.</summary>
        public static bool IsGranted(string name)
        {
            lock (gate)
                return !answers.TryGetValue(name, out bool granted) || granted;
        }

        /// <summary>The app asks for the permission NAME: recorded as asked, answered as set.</summary>
        public static bool Request(string name)
        {
            lock (gate)
                requested.Add(name);
            return IsGranted(name);
        }

        /// <summary>Whether the app has asked for the permission NAME since start.</summary>
        public static bool WasRequested(string name)
        {
            lock (gate)
                return requested.Contains(name);
        }
    }
}
