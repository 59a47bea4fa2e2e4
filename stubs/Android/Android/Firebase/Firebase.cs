// Stand-in for Firebase (Xamarin.Firebase.Common / Xamarin.Firebase.Messaging): the default app and the
// messaging token. The token is made once per install on the stand-in device and kept in the app's files,
// as FCM keeps an installation's token until the app data is cleared.
using System;
using System.IO;
using Android.Content;

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        static FirebaseApp defaultApp;

        internal Context Context { get; private set; }

        public static FirebaseApp InitializeApp(Context context)
        {
            if (defaultApp == null)
                defaultApp = new FirebaseApp { Context = context };
            return defaultApp;
        }

        internal static FirebaseApp Default
        {
            get
            {
                if (defaultApp == null)
                    throw new Java.Lang.IllegalStateException("Default FirebaseApp is not initialized in this process. Make sure to call FirebaseApp.initializeApp(Context) first.");
                return defaultApp;
            }
        }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessaging : Java.Lang.Object
    {
        readonly FirebaseApp app;

        FirebaseMessaging(FirebaseApp app) { this.app = app; }

        public static FirebaseMessaging Instance { get { return new FirebaseMessaging(FirebaseApp.Default); } }

        public Android.Gms.Tasks.Task GetToken()
        {
            return Android.Gms.Tasks.Task.Run(() =>
            {
                var file = Path.Combine(app.Context.FilesDir.Path, "fcm_token");
                lock (typeof(FirebaseMessaging))
                {
                    if (!File.Exists(file))
                    {
                        var bytes = new byte[96];
                        System.Security.Cryptography.RandomNumberGenerator.Fill(bytes);
                        File.WriteAllText(file, Convert.ToBase64String(bytes).Replace('+', '-').Replace('/', '_').TrimEnd('='));
                    }
                    return new Java.Lang.String(File.ReadAllText(file));
                }
            });
        }
    }
}
