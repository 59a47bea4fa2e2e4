// Stand-in for AndroidX.Core (Xamarin.AndroidX.Core): ContextCompat's permission check, PackageInfoCompat's
// version code, and NotificationCompat / NotificationManagerCompat over the notification stand-in.
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return DevicePermissions.Answer(permission);
        }
    }
}

namespace AndroidX.Core.Content.PM
{
    public static class PackageInfoCompat
    {
        public static long GetLongVersionCode(PackageInfo info)
        {
            return info.LongVersionCode;
        }
    }
}

namespace AndroidX.Core.App
{
    public class NotificationCompat
    {
        public class Builder
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            public Builder SetOngoing(bool ongoing) { notification.Ongoing = ongoing; return this; }

            public Notification Build() { return notification; }
        }
    }

    public class NotificationManagerCompat
    {
        public static NotificationManagerCompat From(Context context) { return new NotificationManagerCompat(); }

        public bool AreNotificationsEnabled() { return NotificationManager.Instance.AreNotificationsEnabled(); }

        public void Notify(int id, Notification notification) { NotificationManager.Instance.Notify(id, notification); }
    }
}
