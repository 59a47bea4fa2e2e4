using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using NorriNo.Toolkit;

namespace NorriNo.Droid.Services
{
    /// <summary>
    /// Started by MainActivity.OnStop when continuous tracking is needed, stopped by OnStart:
    /// keeps location tracking going in the background, with an ongoing notification while it runs.
    /// </summary>
    [Service(Name = "norrino.droid.services.LocationService", Exported = false)]
    public class LocationService : Service
    {
        public override IBinder OnBind(Intent intent)
        {
            // Started, not bound.
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            Logger.LogInfo(">>>>>> LocationService (Android)::OnStartCommand");

            var notification = new NotificationCompat.Builder(this, MainActivity.CHANNEL_ID)
                .SetContentTitle("NorriNo")
                .SetContentText("Your location is being tracked")
                .SetOngoing(true)
                .Build();
            StartForeground(MainActivity.NOTIFICATION_ID, notification);

            // Background tracking runs at balanced power, without asking for permission.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => await NorriNo.Business.LocationService.Instance.StartLocationTrackingBalancedPowerAsync(false));

            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            Logger.LogInfo(">>>>>> LocationService (Android)::OnDestroy");
            StopForeground(true);
            base.OnDestroy();
        }
    }
}
