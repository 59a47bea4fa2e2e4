using System;
using System.Threading.Tasks;

using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using NorriNo.Business;
using NorriNo.Toolkit;
using PelbeRa;
using Xamarin.Essentials;

namespace NorriNo.Droid.Business
{
    /// <summary>
    /// Device and app facts for shared code, the location permission prompt and the settings
    /// pages.
    /// </summary>
    public class PlatformInfo : IPlatformInfo
    {
        public void LogDeviceTelemetry()
        {
            Context context = Android.App.Application.Context;
            Logger.LogInfo(string.Format("[Device] {0} {1}, Android {2} (API {3}), app {4}", Build.Manufacturer, Build.Model, Build.VERSION.Release, (int)Build.VERSION.SdkInt, GetAppVersion()));
            Logger.LogInfo(string.Format("[Device] Battery: {0}", Logger.lastBatteryUpdate));
            Logger.LogInfo(string.Format("[Device] AccessFineLocation: {0}, AccessCoarseLocation: {1}, AccessBackgroundLocation: {2}",
                ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.AccessFineLocation),
                ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.AccessCoarseLocation),
                ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.AccessBackgroundLocation)));
            Logger.LogInfo(string.Format("[Device] Notifications enabled: {0}", NotificationManagerCompat.From(context).AreNotificationsEnabled()));
        }

        public ClientPlatform GetClientPlatform()
        {
            return ClientPlatform.Android;
        }

        public string GetAppVersion()
        {
            Context context = Android.App.Application.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }

        public string GetDeviceModel()
        {
            return Build.Model;
        }

        public string GetDeviceName()
        {
            return Build.Manufacturer + " " + Build.Model;
        }

        public string GetDeviceOsVersion()
        {
            return Build.VERSION.Release;
        }

        /// <summary>
        /// true opens the app's settings page (permissions), false the device's location settings.
        /// </summary>
        public void OpenPermissionSettings(bool goToAppSettings)
        {
            Context context = Android.App.Application.Context;
            Intent intent;
            if (goToAppSettings)
            {
                intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
                intent.SetData(Android.Net.Uri.Parse("package:" + context.PackageName));
            }
            else
            {
                intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
            }
            context.StartActivity(intent);
        }

        /// <summary>
        /// Asks for location permission when it is not granted yet; true when granted.
        /// </summary>
        public async Task<bool> CheckLocationPermission()
        {
            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }
            Logger.LogInfo("CheckLocationPermission: " + status);
            return status == PermissionStatus.Granted;
        }
    }
}
