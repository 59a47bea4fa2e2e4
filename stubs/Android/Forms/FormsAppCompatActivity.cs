// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: the activity that runs a
// Xamarin.Forms Application. LoadApplication shows the app's pages on the console screen, and the
// activity's lifecycle drives the Application's OnStart, OnSleep and OnResume as on Android.
using System;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidStandIn;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        enum LifecycleState { None, Create, Start, Resume, Pause, Stop, Restart, Destroy }

        LifecycleState currentState = LifecycleState.None;
        Xamarin.Forms.Application application;

        // Layouts the AppCompat activity inflates for its tab bar and toolbar.
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetState(LifecycleState.Create);
        }

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            if (currentState != LifecycleState.Create)
                throw new InvalidOperationException("Activity OnCreate was not called prior to loading the application. Did you forget a base.OnCreate call?");
            if (!Forms.IsInitialized)
                throw new InvalidOperationException("Call Forms.Init (Activity, Bundle) before this");
            if (application == null)
                throw new ArgumentNullException(nameof(application));

            this.application = application;
            Xamarin.Forms.Application.SetCurrentApplication(application);
            Screen.Show(this, application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            SetState(LifecycleState.Start);
        }

        protected override void OnResume()
        {
            base.OnResume();
            SetState(LifecycleState.Resume);
        }

        protected override void OnPause()
        {
            base.OnPause();
            SetState(LifecycleState.Pause);
        }

        protected override void OnStop()
        {
            base.OnStop();
            SetState(LifecycleState.Stop);
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            SetState(LifecycleState.Restart);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SetState(LifecycleState.Destroy);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            ActivityResultCallbackRegistry.InvokeCallback(requestCode, resultCode, data);
        }

        // The Application hears of the activity's first start, of a return from the background and of
        // going to the background.
        void SetState(LifecycleState state)
        {
            var previousState = currentState;
            currentState = state;
            if (application == null)
                return;
            if (previousState == LifecycleState.Create && currentState == LifecycleState.Start)
                application.SendStart();
            else if (previousState == LifecycleState.Restart && currentState == LifecycleState.Start)
                application.SendResume();
            else if (previousState == LifecycleState.Pause && currentState == LifecycleState.Stop)
                application.SendSleep();
        }
    }
}
