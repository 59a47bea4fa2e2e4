/*
 * Supplies do-nothing defaults for the device-specific services behind IVCDependencyService, and
 * every member is virtual so that overrides can replace them. Geofence and data-store getters
 * return null, permission checks report true, and the Android SDK query returns 0.
 */
using Plugin.Geofence.Abstractions;
using System.Threading.Tasks;
using NorriNo.Models;
using NorriNo.Toolkit;

namespace NorriNo.Business
{
    public class VCDependencyService : IVCDependencyService
    {
        public virtual void InitializeGeolocator()
        {
        }

        public virtual IGeofence GetGeofence()
        {
            return null;
        }

        public virtual void SendLocationNofication(string title, string message)
        {
        }

        public virtual IDeviceDataStore GetDeviceDataStore()
        {
            return null;
        }

        public virtual Task<bool> IsPushNotificationAllowed()
        {
            //Make all notifications on a device allowed.
            TaskCompletionSource<bool> isAllowed = new TaskCompletionSource<bool>();
            // The task is already complete with true, so awaiting callers continue at once.
            isAllowed.SetResult(true);
            return isAllowed.Task;

        }

        public virtual void AskForNotificationPermissions()
        {
            // The banner makes a call that reaches this base method, rather than an override,
            // stand out in the log.
            Logger.LogInfo("XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX");
            Logger.LogInfo("XXXXXXXX - Is this being run incorrectly?");
            Logger.LogInfo("XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX");
        }

        public virtual void GetNotificationToken()
        {
        }

        public virtual async Task<bool> ConfirmReadMediaPermissionsForCamera()
        {
            return true;
        }

        public virtual int GetAndroidSdkInt()
        {
			return 0;
        }
    }
}
