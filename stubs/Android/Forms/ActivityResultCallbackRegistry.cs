// Stand-in for Xamarin.Forms.Platform.Android.ActivityResultCallbackRegistry: hands an activity result to
// the callback registered under its request code.
using System;
using System.Collections.Concurrent;
using Android.App;
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    public static class ActivityResultCallbackRegistry
    {
        static readonly ConcurrentDictionary<int, Action<Result, Intent>> callbacks = new ConcurrentDictionary<int, Action<Result, Intent>>();

        public static void InvokeCallback(int requestCode, Result resultCode, Intent data)
        {
            if (callbacks.TryGetValue(requestCode, out var callback))
                callback(resultCode, data);
        }
    }
}
