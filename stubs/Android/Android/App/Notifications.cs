// Stand-in for Android's notification system (Android.App.Notification, NotificationChannel, NotificationManager):
// the device keeps the posted notifications and shows each one on the console; a notification on a channel
// that was not created is dropped, as on Android 8+.
using System;
using System.Collections.Generic;

namespace Android.App
{
    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public bool Ongoing { get; internal set; }
        public bool AutoCancel { get; internal set; }
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();

        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        readonly Dictionary<int, Notification> posted = new Dictionary<int, Notification>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (channels)
            {
                // Recreating an existing channel does not reset it.
                if (!channels.ContainsKey(channel.Id))
                    channels[channel.Id] = channel;
            }
        }

        public bool AreNotificationsEnabled()
        {
            return Android.Content.PM.DevicePermissions.Answer(Android.Manifest.Permission.PostNotifications) == Android.Content.PM.Permission.Granted;
        }

        public void Notify(int id, Notification notification)
        {
            lock (channels)
            {
                if (notification.ChannelId == null || !channels.ContainsKey(notification.ChannelId))
                {
                    AndroidStandIn.Screen.Notice("notification dropped: no channel " + notification.ChannelId);
                    return;
                }
                if (!notification.Ongoing && !AreNotificationsEnabled())
                    return;
                posted[id] = notification;
            }
            AndroidStandIn.Screen.Notice("notification: " + notification.Title + ": " + notification.Text);
        }

        public void Cancel(int id)
        {
            lock (channels)
                posted.Remove(id);
        }
    }
}
