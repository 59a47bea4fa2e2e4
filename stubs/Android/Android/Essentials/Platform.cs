// Stand-in for Xamarin.Essentials.Platform's Android part (Init, OnRequestPermissionsResult): kept in the Android
// stand-in because the Essentials stand-in (netstandard) has no Android types. Its permission requests are
// answered at once by the same device stand-in, so no request of it waits for a forwarded result.
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}
