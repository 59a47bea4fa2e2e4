// Stand-in for the installed app's manifest as Android's package manager reads it: the app's
// AndroidManifest.xml beside the program (package, version, <uses-permission>, <service>).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.Content
{
    public sealed class AndroidManifest
    {
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        static AndroidManifest current;

        public string Package { get; private set; } = "app";
        public string VersionName { get; private set; } = "1.0";
        public long VersionCode { get; private set; } = 1;
        readonly HashSet<string> permissions = new HashSet<string>();
        readonly HashSet<string> services = new HashSet<string>();

        public static AndroidManifest Current
        {
            get
            {
                if (current == null)
                    current = Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));
                return current;
            }
        }

        static AndroidManifest Load(string path)
        {
            var manifest = new AndroidManifest();
            if (!File.Exists(path))
                return manifest;
            var root = XDocument.Load(path).Root;
            manifest.Package = (string)root.Attribute("package") ?? manifest.Package;
            manifest.VersionName = (string)root.Attribute(A + "versionName") ?? manifest.VersionName;
            long.TryParse((string)root.Attribute(A + "versionCode"), out var code);
            manifest.VersionCode = code;
            foreach (var p in root.Elements("uses-permission"))
                manifest.permissions.Add((string)p.Attribute(A + "name"));
            foreach (var s in root.Descendants("service"))
                manifest.services.Add((string)s.Attribute(A + "name"));
            return manifest;
        }

        public bool DeclaresPermission(string permission)
        {
            return permissions.Contains(permission);
        }

        // A service is declared under its [Service(Name = ...)] name, or its full type name.
        public bool DeclaresService(Type type)
        {
            var attribute = type.GetCustomAttributes(typeof(Android.App.ServiceAttribute), false).OfType<Android.App.ServiceAttribute>().FirstOrDefault();
            return services.Contains(attribute?.Name ?? type.FullName) || services.Contains(type.FullName);
        }
    }
}
