// Stand-in for Android.App.Service (Mono.Android): a started service that runs in the app's process;
// Context.StartService creates it and calls OnCreate/OnStartCommand, StopService calls OnDestroy.
// StartForeground posts its ongoing notification through the NotificationManager stand-in.
using System;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public abstract class Service : Context
    {
        int startId;

        internal int NextStartId() { return ++startId; }

        public virtual void OnCreate() { }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy() { }

        public void StartForeground(int id, Notification notification)
        {
            NotificationManager.Instance.Notify(id, notification);
            foregroundId = id;
        }

        int? foregroundId;

        public void StopForeground(bool removeNotification)
        {
            if (removeNotification && foregroundId.HasValue)
                NotificationManager.Instance.Cancel(foregroundId.Value);
            foregroundId = null;
        }
    }

    public enum StartCommandResult
    {
        Sticky = 1
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }

    // Stand-in for the [Service] attribute: the name the manifest declares the service under.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Exported { get; set; }
    }

    // Stand-in for the [Activity] attribute (its manifest entry).
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
    }

    // Stand-in for the [Application] attribute (the <application> entry).
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
    }
}
