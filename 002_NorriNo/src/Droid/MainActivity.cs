using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Firebase;
using Firebase.Messaging;
using AndroidX.Core.Content.PM;
using AndroidX.Core.Content;
using NorriNo.Droid.Business;
using NorriNo.Business;
using NorriNo.Toolkit;
using NorriNo.Droid.Models;
using NorriNo.Droid.Notifications;
using NorriNo.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Plugin.CurrentActivity;
using Device = Xamarin.Forms.Device;

namespace NorriNo.Droid
{
    /// <summary>
    /// Rotation and resize do not recreate the activity, so OnCreate runs once per instance.
    /// SingleTop reuses the top instance, and the empty OnNewIntent ignores the new intent.
    /// </summary>
    [Activity(Label = "NorriNo", Icon = "@drawable/icon", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, LaunchMode = LaunchMode.SingleTop)]
    public class MainActivity : FormsAppCompatActivity
    {
        public static int REQUEST_NOTIFICATION_PERMISSIONS = 669966;
        VCBroadcastReceiver broadcastReceiver;

        public static int REQUEST_MEDIA_READ = 9912345;
        /// <summary>
        /// True only between OnResume and OnPause.
        /// </summary>
        public bool IsAppRunning = false;


        #region access static mainactivity

        /// <summary>
        /// Set in OnCreate; points at the most recently created activity.
        /// </summary>
        public static MainActivity Instance { get; private set; }

        #endregion

        #region Camera Magic
        public static int REQUEST_MEDIA_FOR_CAMERA = 114234; // permissions request for read media

        // hold the context of the permissions for image/video
        private TaskCompletionSource<bool> _tcsCameraPermission;

        /// <summary>
        /// Checks only ReadMediaImages but requests images and video. It returns true only if both
        /// are granted. Below API 33 it returns true without asking.
        /// </summary>
        public async Task<bool> ConfirmCameraMediaPermission()
        {
            // This isn't required for Android < 13
            if ((int)Build.VERSION.SdkInt < 33)
            {
                return true; // all requested permissions granted
            }

            // verify we have the required permissions 
            var hasPerm = ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadMediaImages);
            if (hasPerm == Permission.Granted) // permissions already granted
            {
                return true; // all requested permissions granted
            }

            // Must exist before RequestPermissions, because OnRequestPermissionsResult completes
            // it.
            _tcsCameraPermission = new TaskCompletionSource<bool>();

            // Get the required permissions
            var requiredPermission = new string[] { Android.Manifest.Permission.ReadMediaImages, Android.Manifest.Permission.ReadMediaVideo };

            // this will trigger the callback for the app
            RequestPermissions(requiredPermission, REQUEST_MEDIA_FOR_CAMERA);

            // Completes in OnRequestPermissionsResult under REQUEST_MEDIA_FOR_CAMERA.
            return await _tcsCameraPermission.Task;
        }
        #endregion

        #region notifications

        public readonly static string CHANNEL_ID = "apb_notification_channel";
        internal readonly static int NOTIFICATION_ID = 100;
        /// <summary>
        /// This is async void, so callers cannot await it. Below API 33 it does nothing, including
        /// no token request.
        /// </summary>
        public async void askNotificationPermission(bool getTokenIfGranted)
        {
            // This is only necessary for API level >= 33 (TIRAMISU), otherwise no permission is required
            if ((int)Build.VERSION.SdkInt >= 33)
            {
                Logger.LogInfo("askNotificationPermission(): started");
                var hasPerm = ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.PostNotifications);
                if (hasPerm == Permission.Granted)
                { // permissions already granted
                    Logger.LogInfo("askNotificationPermission(): permission granted");
                    // When permission is not yet granted, the token is requested after a grant in
                    // OnRequestPermissionsResult.
                    if(getTokenIfGranted)
                    {
                        getNotificationToken();
                    }
                    return;
                }

                Logger.LogInfo("askNotificationPermission(): asking permission");
                // Get the required permissions
                var requiredPermission = new string[] { Android.Manifest.Permission.PostNotifications };

                // this will trigger the callback for the app
                RequestPermissions(requiredPermission, REQUEST_NOTIFICATION_PERMISSIONS);
            }
        }

        public void getNotificationToken()
        {
            try
            {
                Logger.LogInfo("FirebaseInstallations.Instance.GetToken");

                var listener = new NotificationHelper();
                // The token or failure arrives later on the listener. The catch below covers only
                // exceptions thrown synchronously here.
                FirebaseMessaging.Instance.GetToken()
                                           .AddOnCompleteListener(this, listener)
                                           .AddOnFailureListener(this, listener);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);

                // no token = bad. Let it go with empty string, but register/log failure 
                 NotificationHandler.Instance.TokenReady(null);
            }
        }
        #endregion

        protected override void OnCreate(Bundle bundle)
        {
            Logger.LogFunction();

            // Must be set before base.OnCreate and LoadApplication, which inflate these layouts.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);

            Logger.LogInfo("MainActivity::OnCreate - Xamarin.Essentials.Platform.Init()");

            // Essentials must be initialised before shared code uses its APIs.
            Xamarin.Essentials.Platform.Init(this, bundle);

            Instance = this;

            Logger.LogInfo(">>>>>> MainActivity::OnCreate - Start of the app");

            PackageInfo pinfo = PackageManager.GetPackageInfo(PackageName, 0);
            long versionNumber = PackageInfoCompat.GetLongVersionCode(pinfo);

            Logger.LogInfo(">>> Version " + pinfo.VersionName + " [" + versionNumber + "] <<<");

            FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;
            FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;

            Logger.LogInfo("Calling Forms.Init");
            Xamarin.Forms.Forms.Init(this, bundle);
            Logger.LogInfo("Called Forms.Init");

            Xamarin.FormsMaps.Init(this, bundle);

            // For all versions:
            DependencyService.Register<BadgeHelper>();
            // Registered before App is constructed so DependencyService can resolve them from
            // shared code.
            DependencyService.Register<DeviceDataStore>();
            DependencyService.Register<LegacyDataStore>();
            DependencyService.Register<PlatformInfo>();
            DependencyService.Register<AccountDataStore>();

            //use fragments as pages
            LoadApplication(new App());

            try
            {
                Logger.LogInfo("FirebaseApp.InitializeApp");
                // Returns null when no Firebase options can be loaded. It throws
                // IllegalStateException when a default app already exists, which is only logged
                // here.
                var app = FirebaseApp.InitializeApp(this);
                if (app == null)
                {
                    Logger.LogWarning("FirebaseApp.InitializeApp returned null - nein bueno");
                }
            }
            catch (Java.Lang.IllegalStateException)
                {
                Logger.LogInfo("FirebaseApp.InitializeApp - threw Java.Lang.IllegalStateException");
            }
            catch (Exception generalException)
            {
                Logger.LogException(generalException);
            }

            try
            {
                // Because API 26+ requires a notification channel be established before issuing a notification
                // otherwise you get app not responding
                Logger.LogInfo("CreateNotificationChannel()");
                // Must run before any notification is posted on CHANNEL_ID. Recreating an existing
                // channel does not reset it.
                CreateNotificationChannel();
            }
            catch (Exception NcEx) { Logger.LogException(NcEx); }

            Logger.LogInfo(string.Format("[GPS]Permission AccessCoarseLocation: {0}",ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessCoarseLocation)));
            Logger.LogInfo(string.Format("[GPS]Permission AccessFineLocation: {0}", ContextCompat.CheckSelfPermission(
                this, Android.Manifest.Permission.AccessFineLocation)));

            // Let us know if permissions are revoked
            LocationService.Instance.checkAndNotifyHighPrecisionModeChanged();

            // app permissions first.. -- ACCESS_FINE_LOCATION
            LocationService.Instance.checkAndNotifyLocationAuthorizationChanges();

            NotificationCenter.Subscribe(this, "ActionLogDeviceTelemetry", OnActionLogDeviceTelemetry);

            // For Battery Level Monitoring
            broadcastReceiver = new VCBroadcastReceiver();
           
           // Ask permission to post notifications
           Device.InvokeOnMainThreadAsync(() => {
                // true requests the token immediately when permission is already granted.
                askNotificationPermission(true); // true means get token if permission granted
           });
        }

        protected override void OnStart()
        {
            // The activity is about to become visible
            base.OnStart();

            Logger.LogInfo(">>>>>> MainActivity::OnStart");
            NotificationCenter.Send("OnAppStartNotification");

            // Stop location service if it is running
            Intent foregroundIntent = new Intent(this, typeof(Services.LocationService));
            Logger.LogInfo("Main Activity - stopping service if it's running");
            // Pairs with OnStop, which may start the service. Stopping a service that is not
            // running has no effect.
            StopService(foregroundIntent);
        }


        protected override void OnStop()
        {
            base.OnStop();

            Logger.LogInfo(">>>>>> MainActivity::OnStop");

            // Runs on every stop, even when no subscription to this name exists.
            NotificationCenter.Unsubscribe(this, "CurrentAccountChangedNotification");

            NotificationCenter.Send("OnAppStopNotification");

            // Only run the location as a foreground service if it's relevant to the app (signed in and Policy requires it)
            if(AccountManager.Instance.IsContinuousTrackingNeeded())
            {
                Intent foregroundIntent = new Intent(this, typeof(Services.LocationService));
                Logger.LogInfo("Main Activity - starting our service [background]");
                try
                {
                    // From API 26, starting a service while the app is in the background throws
                    // IllegalStateException. It is caught so OnStop completes; no service runs
                    // then.
                    StartService(foregroundIntent);
                }
                // This should be OK for API > 31 - I hope
                catch ( Java.Lang.IllegalStateException ISxc )
                {
                    Logger.LogException(ISxc);
                }
            }
            else
            {
                // Without this, if user is logged out in foreground, and user closes the app,
                // it doesn't stop background location tracking
                Task.Run(async () => {
                    // Runs off the UI thread and is not awaited, so OnStop returns before tracking
                    // stops.
                    await LocationService.Instance.StopForegroundLocationTrackingAsync();
                });
            }
        }

#region silly back button stuff

        // We don't want to trigger the back button if we're in the middle of a transaction aka busy
        public override void OnBackPressed()
        {
            
            // base.OnBackPressed is never called, so back never pops pages here. It either does
            // nothing or, when the page is not busy, asks to exit.
            Page thePage = Xamarin.Forms.Application.Current?.MainPage;
            if (thePage != null)
            {
                RootPage rPage = thePage as RootPage;
                if (rPage != null)
                {
                    VCNavigationPage nRootPage = rPage.Detail as VCNavigationPage; // root should allays be vcnav
                    if (nRootPage != null && !nRootPage.IsPageBusy)
                    {
                        // if you don't override OnBackPressed then attempting to back off the root
                        // just shows an alert window saying the app will exit
                        // here we do the same thing earlier than android tells us when they try to back

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            bool closeApp = await Xamarin.Forms.Application.Current?.MainPage?.DisplayAlert("Confirm", "Are you sure you want to exit the app?", "Yes", "No");
                            if (closeApp)
                            {
                                // Finish ends the activity and leads to OnDestroy.
                                Finish();
                            }
                        });
                    }
                }
            }
        }
#endregion

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {

            // Xamarin.Essentials needs every result forwarded so its awaited permission requests
            // complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // Bounded by both arrays because an interrupted request can return them empty.
            for (int i = 0; i < permissions.Length && i < grantResults.Length; i++)
            {
                Logger.LogInfo(string.Format("OnRequestPermissionsResult: {0} = {1}",permissions[i],grantResults[i]));
            }
            
            if(requestCode == REQUEST_NOTIFICATION_PERMISSIONS) {

                // The notification request asks for one permission, so exactly one result is
                // expected.
                if (grantResults.Length == 1 && grantResults[0] == Permission.Granted)    {
                    Logger.LogInfo("OnRequestPermissionsResult - REQUEST_NOTIFICATION_PERMISSIONS: Granted");
                    getNotificationToken();
                } else {
                    Logger.LogInfo("OnRequestPermissionsResult - REQUEST_NOTIFICATION_PERMISSIONS: NOT Granted");
                }
            }

            try      
            {
                if (requestCode == REQUEST_MEDIA_FOR_CAMERA)
                {
                    // Result order follows the request: images, then video.
                    if (grantResults.Length == 2 && grantResults[0] == Permission.Granted && grantResults[1] == Permission.Granted)
                    {
                        Logger.LogInfo("OnRequestPermissionsResult - REQUEST_MEDIA_FOR_CAMERA[2]: Granted");
                        // TrySetResult does not throw if the task is already completed.
                        _tcsCameraPermission.TrySetResult(true);
                    }
                    else
                    {
                        Logger.LogInfo("OnRequestPermissionsResult - REQUEST_MEDIA_FOR_CAMERA: NOT Granted");
                        _tcsCameraPermission.TrySetResult(false);
                    }
                }
            }
            catch (Exception Ex)
            {
                Logger.LogException(Ex);
            }
        }

        protected override void OnDestroy()
        {
            Logger.LogInfo(">>>>>> Main Activity::OnDestroy()");

            // Brutally disconnect RootPage so when we destroy MainActivity we don't get all the android teardown weirdness from destroying the tree
            Xamarin.Forms.Application.Current.MainPage = new ContentPage();

            Logger.LogInfo("After Hack");

            // Do not put a call to logger after this because the logger requires Xamarin.Forms
            base.OnDestroy();

            IsAppRunning = false;
        }

        protected override void OnNewIntent(Intent intent)
        {
        }

        protected override void OnResume()
        {
            Logger.LogInfo(">>>>>> Main Activity::OnResume()");
            base.OnResume();

            // Battery-changed is sticky, so the current level is delivered as soon as the receiver
            // is registered. It must pair with UnregisterReceiver in OnPause; unregistering a
            // receiver that is not registered throws.
            RegisterReceiver(broadcastReceiver, new IntentFilter(Intent.ActionBatteryChanged));
            IsAppRunning = true;
        }

        protected override void OnPause()
        {
            Logger.LogInfo(">>>>>> Main Activity::OnPause()");
            UnregisterReceiver(broadcastReceiver);
            base.OnPause();

            IsAppRunning = false;
        }

        /// <summary>
        /// Respond to request for device telemetry logging - test logging functionality
        /// </summary>
        /// <param name="sender"></param>
        void OnActionLogDeviceTelemetry(object sender)
        {
            new PlatformInfo().LogDeviceTelemetry();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Callbacks registered by request code get the result after base handling.
            ActivityResultCallbackRegistry.InvokeCallback(requestCode, resultCode, data);
        }

        /// <summary>
        /// Create a notification channel as required in Android 26+ (8.0)
        /// </summary>
        void CreateNotificationChannel()
        {
            // NotificationChannel exists only from API 26.
            if ((int)Build.VERSION.SdkInt < 26)
            {
                return;
            }

            var channelName = "FCM Notifications";
            var channelDescription = "Firebase Cloud Messages appear in this channel";

            // CHANNEL_ID must match the ID used when posting notifications.
            var channel = new NotificationChannel(CHANNEL_ID, channelName, NotificationImportance.Default)
            {
                Description = channelDescription
            };

            var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

    }
}
