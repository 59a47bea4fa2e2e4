// Stand-in for Android.Content.Context (Mono.Android): the app's context on this machine.
// FilesDir is the device stand-in's files folder (<NORRINO_HOME>/files, default <temp>/norrino/files); the app
// keeps its databases in the sibling "databases" folder. Package name, version and declared permissions and
// services come from the app's AndroidManifest.xml (copied beside the program). Services run in this process;
// receivers get the sticky battery broadcast.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        static readonly object servicesLock = new object();
        static readonly Dictionary<Type, Service> runningServices = new Dictionary<Type, Service>();
        readonly List<BroadcastReceiver> receivers = new List<BroadcastReceiver>();

        public Java.IO.File FilesDir
        {
            get { return new Java.IO.File(Xamarin.Essentials.DeviceStandIn.FilesDir); }
        }

        public string PackageName { get { return AndroidManifest.Current.Package; } }

        public PackageManager PackageManager { get { return new PackageManager(); } }

        public Java.Lang.Object GetSystemService(string name)
        {
            if (name == NotificationService)
                return NotificationManager.Instance;
            return null;
        }

        public virtual void StartActivity(Intent intent)
        {
            // No other app runs on the stand-in device: a settings page is only announced.
            AndroidStandIn.Screen.Notice("opens " + (intent.Action ?? intent.ComponentType?.Name) + (intent.Data != null ? " " + intent.Data : ""));
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
                receivers.Add(receiver);
            if (filter.HasAction(Intent.ActionBatteryChanged))
            {
                // The battery broadcast is sticky: the receiver gets the current state at once.
                var sticky = Battery.CurrentIntent();
                receiver.OnReceive(this, sticky);
                return sticky;
            }
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
            {
                if (!receivers.Remove(receiver))
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
            }
        }

        public ComponentName StartService(Intent service)
        {
            var type = service.ComponentType;
            if (type == null || !AndroidManifest.Current.DeclaresService(type))
            {
                // Android answers null for a service the manifest does not declare.
                AndroidStandIn.Screen.Notice("unable to start service " + type + ": not found in the manifest");
                return null;
            }
            Service running;
            bool created = false;
            lock (servicesLock)
            {
                if (!runningServices.TryGetValue(type, out running))
                {
                    running = (Service)Activator.CreateInstance(type);
                    runningServices[type] = running;
                    created = true;
                }
            }
            if (created)
                running.OnCreate();
            running.OnStartCommand(service, 0, running.NextStartId());
            return new ComponentName(PackageName, type.FullName);
        }

        public bool StopService(Intent name)
        {
            Service running;
            lock (servicesLock)
            {
                if (name.ComponentType == null || !runningServices.TryGetValue(name.ComponentType, out running))
                    return false;
                runningServices.Remove(name.ComponentType);
            }
            running.OnDestroy();
            return true;
        }
    }

    // Stand-in for Android.Content.ComponentName: names a started component.
    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public string PackageName { get; }
        public string ClassName { get; }
    }
}
