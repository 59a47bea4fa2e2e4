using System;
using System.IO;

using Android.App;
using Android.Runtime;
using NorriNo.Business;
using NorriNo.Database;
using NorriNo.Droid.Business;
using NorriNo.Toolkit;
using PelbeRa.Core.Models;
using Plugin.CurrentActivity;
using Plugin.Geofence;

namespace NorriNo.Droid
{
    /// <summary>
    /// Runs before MainActivity: opens the log and app databases and sets the platform services
    /// App and the shared services read.
    /// </summary>
    [Application(Label = "NorriNo", Icon = "@drawable/icon")]
    public class MainApplication : Android.App.Application
    {
        public MainApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            // Same folder AccountDataStore keeps its file in: "databases" beside the files folder.
            string docPath = FilesDir.Path;
            string dbPath = Path.Combine(Path.GetDirectoryName(docPath), "databases");
            Directory.CreateDirectory(dbPath);

            // Must run before any logging.
            Logger.LaunchLogger(dbPath);
            Logger.LogInfo(">>>>>> MainApplication::OnCreate");

            NorriNoDatabase.InitDatabase(dbPath);

            AppGlobals.Instance.DeviceOS = DeviceOS.Android;
            AppGlobals.Instance.vCDependencyService = new DroidVCDependencyService();
            SdkGlobals.Instance.fileUploadDependency = new DroidFileUploadDependency();

            CrossCurrentActivity.Current.Init(this);

            // Geofence events go to the shared listener.
            CrossGeofence.Initialize<GeofenceListener>();
        }
    }
}
