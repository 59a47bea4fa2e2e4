// Stand-in for Android.Content.PM (Mono.Android): permission results, package info read from the app's
// AndroidManifest.xml, and the activity attribute's enums.
using System;

namespace Android.Content.PM
{
    public enum Permission
    {
        Granted = 0,
        Denied = -1
    }

    [Flags]
    public enum PackageInfoFlags
    {
        None = 0
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum LaunchMode
    {
        SingleTop = 1
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
        public long LongVersionCode { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var manifest = AndroidManifest.Current;
            if (packageName != manifest.Package)
                throw new Java.Lang.Exception("NameNotFoundException: " + packageName);
            return new PackageInfo { VersionName = manifest.VersionName, LongVersionCode = manifest.VersionCode };
        }
    }
}
