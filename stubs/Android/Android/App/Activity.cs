// Stand-in for Android.App.Activity (Mono.Android): an activity whose lifecycle is driven by the host program
// through the public Perform* drivers, in Android's order.
using System;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public class Activity : Context
    {
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnRestart() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        // The device answers each permission (the screen's `permission grant|deny NAME`); the result comes
        // back later on the main thread, as on Android.
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = new Android.Content.PM.Permission[permissions.Length];
            for (int i = 0; i < permissions.Length; i++)
                results[i] = Android.Content.PM.DevicePermissions.Request(permissions[i]);
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }

        public void Finish()
        {
            IsFinishing = true;
        }

        public void PerformCreate(Bundle savedInstanceState) { OnCreate(savedInstanceState); }
        public void PerformStart() { OnStart(); }
        public void PerformResume() { OnResume(); }
        public void PerformPause() { OnPause(); }
        public void PerformStop() { OnStop(); }
        public void PerformRestart() { OnRestart(); }
        public void PerformDestroy() { OnDestroy(); }
    }

    // Stand-in for Android.App.Result: an activity's result code.
    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }
}
