using System.Threading;
using System.Threading.Tasks;

using Android.OS;
using AndroidX.Core.App;
using NorriNo.Business;
using NorriNo.Toolkit;
using Plugin.Geofence;
using Plugin.Geofence.Abstractions;
using Xamarin.Forms;

namespace NorriNo.Droid.Business
{
    /// <summary>
    /// Android platform services for shared code (AppGlobals.Instance.vCDependencyService).
    /// </summary>
    public class DroidVCDependencyService : VCDependencyService
    {
        // Location notifications come after the tracking service's NOTIFICATION_ID, so none
        // replaces another.
        static int lastNotificationId = MainActivity.NOTIFICATION_ID;

        public override IGeofence GetGeofence()
        {
            return CrossGeofence.Current;
        }

        public override void SendLocationNofication(string title, string message)
        {
            Logger.LogInfo("SendLocationNofication: " + title);
            var context = Android.App.Application.Context;
            var notification = new NotificationCompat.Builder(context, MainActivity.CHANNEL_ID)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetAutoCancel(true)
                .Build();
            NotificationManagerCompat.From(context).Notify(Interlocked.Increment(ref lastNotificationId), notification);
        }

        public override IDeviceDataStore GetDeviceDataStore()
        {
            return DependencyService.Get<IDeviceDataStore>();
        }

        public override Task<bool> IsPushNotificationAllowed()
        {
            return Task.FromResult(NotificationManagerCompat.From(Android.App.Application.Context).AreNotificationsEnabled());
        }

        public override void AskForNotificationPermissions()
        {
            MainActivity.Instance.askNotificationPermission(true);
        }

        public override void GetNotificationToken()
        {
            MainActivity.Instance.getNotificationToken();
        }

        public override Task<bool> ConfirmReadMediaPermissionsForCamera()
        {
            return MainActivity.Instance.ConfirmCameraMediaPermission();
        }

        public override int GetAndroidSdkInt()
        {
            return (int)Build.VERSION.SdkInt;
        }
    }
}
