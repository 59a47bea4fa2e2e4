// Stand-in for Android starting the app: the [Application] class, then MainActivity's lifecycle in Android's
// order; the screen then reads commands until `quit`.
using System;
using Android.Runtime;
using NorriNo.Droid;

namespace AndroidHost
{
    static class Program
    {
        static int Main(string[] args)
        {
            return AndroidStandIn.Screen.Run(() =>
            {
                var app = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                app.OnCreate();
                var act = new MainActivity();
                act.PerformCreate(null);
                act.PerformStart();
                act.PerformResume();
            });
        }
    }
}
