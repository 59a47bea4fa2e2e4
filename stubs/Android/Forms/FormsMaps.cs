// Stand-in for Xamarin.FormsMaps (Xamarin.Forms.Maps.Android): Init turns the map view on; until then
// the screen shows a Map as not initialised, as the Android map renderer needs this call first.
using Android.App;
using Android.OS;

namespace Xamarin
{
    public static class FormsMaps
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            IsInitialized = true;
        }
    }
}
