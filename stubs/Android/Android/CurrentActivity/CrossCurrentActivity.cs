// Stand-in for Plugin.CurrentActivity: knows the app and its current activity once initialised.
using Android.App;

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

        public Application AppContext { get; private set; }

        public void Init(Application application)
        {
            AppContext = application;
        }
    }
}
