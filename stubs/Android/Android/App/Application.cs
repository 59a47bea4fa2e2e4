// Stand-in for Android.App.Application (Mono.Android): the process-wide application object; the host program
// constructs the app's [Application] subclass and calls OnCreate before the first activity.
using System;
using Android.Content;
using Android.Runtime;

namespace Android.App
{
    public class Application : Context
    {
        public static Context Context { get; private set; }

        public Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
            Context = this;
        }

        public virtual void OnCreate() { }
    }
}
