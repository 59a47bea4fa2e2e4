// Stand-in for Android's permission manager: a permission the manifest does not declare is always denied;
// a declared one is answered by the device stand-in that Xamarin.Essentials' Permissions also ask
// (Xamarin.Essentials.DeviceStandIn, set with the screen's `permission grant|deny NAME`). Location and camera
// go by the Essentials names (LocationWhenInUse, LocationAlways, Camera), the others by their Manifest names
// (PostNotifications, ReadMediaImages, ReadMediaVideo).
using System.Globalization;
using Xamarin.Essentials;

namespace Android.Content.PM
{
    public static class DevicePermissions
    {
        public static Permission Answer(string permission)
        {
            if (!AndroidManifest.Current.DeclaresPermission(permission))
                return Permission.Denied;
            return DeviceStandIn.IsGranted(DeviceName(permission)) ? Permission.Granted : Permission.Denied;
        }

        public static Permission Request(string permission)
        {
            if (!AndroidManifest.Current.DeclaresPermission(permission))
                return Permission.Denied;
            return DeviceStandIn.Request(DeviceName(permission)) ? Permission.Granted : Permission.Denied;
        }

        static string DeviceName(string permission)
        {
            switch (permission)
            {
                case Android.Manifest.Permission.AccessCoarseLocation:
                case Android.Manifest.Permission.AccessFineLocation:
                    return "LocationWhenInUse";
                case Android.Manifest.Permission.AccessBackgroundLocation:
                    return "LocationAlways";
                case "android.permission.CAMERA":
                    return "Camera";
            }
            // android.permission.POST_NOTIFICATIONS -> PostNotifications
            var name = permission.Substring(permission.LastIndexOf('.') + 1).ToLowerInvariant().Replace('_', ' ');
            return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(name).Replace(" ", "");
        }
    }
}
