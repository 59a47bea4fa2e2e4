/*
 * Hosts the app's lifecycle and turns broadcast notifications into user dialogs. OnStart loads
 * settings, starts the location and NorriNo services, subscribes to notifications, runs the
 * foreground path through OnResume, and then applies database updates. Alerts and errors arrive
 * through NotificationCenter and are shown with MainPage dialogs, or are saved to the device store
 * while the app is in the background. The IsBackground flag is set by OnSleep and cleared by
 * OnResume. It decides whether alerts are deferred and which location tracking power mode is used.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Plugin.Geolocator;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using NorriNo.Pages;
using NorriNo.Models;
using NorriNo.Notifications;
using NorriNo.Exceptions;
using PelbeRa.Core.Models;
using PelbeRa.Core.Exceptions;
using NorriNo.Business;
using NorriNo.Toolkit;
using NorriNo.Database;
using System.Threading.Tasks;

namespace NorriNo
{
    public partial class App : Application
    {
        /// <summary>
        /// OnResume broadcasts OnResumeNotification and OnSleep broadcasts OnSuspendNotification
        /// under these names.
        /// </summary>
        public const string OnResumeNotification = "OnResumeNotification";
        public const string OnSuspendNotification = "OnSuspendNotification";
        public const string OnAppStartNotification = "OnAppStartNotification";
        public const string OnAppStopNotification  = "OnAppStopNotification";

        RootPage  _rootPage;
        /// <summary>
        /// Set on the first OptionalUpdateAvailable notification, so the update prompt is offered
        /// at most once per App instance.
        /// </summary>
        bool      _optionalUpdateShown = false;

        // Used only in code directly invoked from OnResume() and OnSleep() to know if
        // we arrived there because the app is moving to the foreground or background
        public bool  IsBackground { get; set; }

        public App()
        {
            InitializeComponent();
            if (CrossGeolocator.Current == null)
                Logger.LogError("CrossGeolocator.Current returned null in App()");
            else
                Logger.LogInfo("CrossGeolocator.Current looks good");

            // The root page is kept in a field so the IsPresentedChanged handler can read its
            // current IsPresented value.
            _rootPage            = new RootPage();
            _rootPage.IsPresentedChanged += RootPage_IsPresentedChanged;
            MainPage             = _rootPage;
        }

        /// <summary>
        /// Rebroadcasts the menu's open or closed state as "NavigationMenuPresented", so listeners
        /// need no reference to the root page.
        /// </summary>
        private void RootPage_IsPresentedChanged (object sender, 
                                                  EventArgs e)
        {
            NotificationCenter.Send ("NavigationMenuPresented", new NavigationMenuVisibilityChangedNotification () {
                IsPresented = _rootPage.IsPresented
            });
        }

        /// <summary>
        /// Called last in OnStart, after settings are loaded and the services and subscriptions are
        /// running.
        /// </summary>
        void PerformUpdates ()
        {
            Logger.LogInfo ("Performing app updates");

            OfflineEventDatabase.UpdateToVersion2 ();
        }

        protected override void OnStart ()
        {
            Logger.LogInfo("<<<< App.xaml.cs::OnStart() - APP IS STARTING >>>>");
            Logger.LogInfo("Phone time: " + string.Format("{0:yyyy'-'MM'-'dd HH':'mm':'ss zzz}", DateTime.Now));

            AppCenter.Start("ios={Your iOS App secret here};android={Your Android App secret here}", typeof(Analytics), typeof(Crashes));

            // Settings are stored in AppGlobals before the services start and before OnResume
            // runs, so code running from there on finds them already set.
            var settings = AppGlobals.Instance.vCDependencyService.GetDeviceDataStore ().LoadAppSettings ();
            AppGlobals.Instance.AppSettings = settings;

            LocationService.Instance.Start ();

            NorriNoService.Instance.Start ();
            // Subscriptions are registered before OnResume and PerformUpdates, so alerts or errors
            // sent from those steps onward reach the handlers below.
            SubscribeNotifications ();
            // Called directly so a cold start takes the same foreground path as a resume: it
            // clears IsBackground, sends the resume notification, logs telemetry and shows any
            // saved alert.
            OnResume ();
            PerformUpdates ();
        }

        /// <summary>
        /// Returns the dialog result, which is true when the accept button is tapped.
        /// </summary>
        public async Task<bool> DisplayAlertXF (string title, 
                                                string message, 
                                                string  accept, 
                                                string  cancel)
        {
           return await MainPage.DisplayAlert (title, message, accept, cancel);
        }

        public async Task DisplayAlertXF (string title, 
                                          string message, 
                                          string cancel)
        {
            await MainPage.DisplayAlert (title, message, cancel);
        }


        /// <summary>
        /// With useRestore true, DisplayAlertIfAble may save the alert instead of showing it.
        /// OnCompleted runs after either outcome.
        /// </summary>
        async Task DisplayAlert (AlertNotification notif, 
                                 bool              useRestore)
        { 
            Logger.LogInfo ($"Displaying alert, Title={notif.Title} Message={notif.Message}");
            await DisplayAlertIfAble (notif.Title, notif.Message, useRestore);
            if (notif.OnCompleted != null)
                notif.OnCompleted ();
        }

        void SubscribeNotifications ()
        {
            // "Alert" is always shown at once, while "AlertWithRestore" is saved for later when
            // the app is backgrounded.
            NotificationCenter.Subscribe<AlertNotification> (this, "Alert", async (NotificationCenter sender, AlertNotification notif) => {
               await DisplayAlert (notif, false);
            });

            NotificationCenter.Subscribe<AlertNotification> (this, "AlertWithRestore", async (NotificationCenter sender, AlertNotification notif) => {
                await DisplayAlert (notif, true);
            });

            // Two "Error" subscriptions are told apart by payload type. Both marshal to the main
            // thread, so HandleException's dialogs run on the UI thread whichever thread sent the
            // error.
            NotificationCenter.Subscribe<ExceptionNotification> (this, "Error", (NotificationCenter sender, ExceptionNotification notif) => {
                Device.BeginInvokeOnMainThread (async () => {
                    await HandleException (notif.Exception);
                    if (notif.OnCompleted != null)
                        notif.OnCompleted ();
                });
            });

            NotificationCenter.Subscribe<Exception> (this, "Error", (NotificationCenter sender,  Exception ex) => {
                Device.BeginInvokeOnMainThread (async () => {
                    await HandleException (ex);
                });
            });

            // The flag is set before the 2000 ms delay, so a second notification that arrives
            // during the wait returns early.
            NotificationCenter.Subscribe<string> (this, "OptionalUpdateAvailable", async (NotificationCenter sender, string url) => {
                if (_optionalUpdateShown)
                    return;

                _optionalUpdateShown = true;
                await Task.Delay (2000);
                Device.BeginInvokeOnMainThread (async () => {

                    if (await MainPage.DisplayAlert("Update", $"An update for your NorriNo client is available.  Download now?", "Update", "Later")) {

                        try {
                            // If the launcher fails, the error is re-sent through "Error" as an
                            // OpenUriException, so the user gets a dialog from HandleException.
                            await Launcher.OpenAsync (url);
                        } catch (Exception ex) {
                            Logger.LogError ("Exception while attempting to Xamarin.Essentials.Launcher.OpenAsync");
                            Logger.LogException (ex);
                            NotificationCenter.Send ("Error", new ExceptionNotification (new OpenUriException ("Unable to find an appropriate application to load update link.")) { 
                                                    OnCompleted = () => {
                                                    }
                                                });
                        }
                    }
                });

            });

            // When an account that needs tracking is present, tracking power follows IsBackground:
            // balanced power in the background, high power in the foreground. Otherwise foreground
            // tracking is stopped.
            NotificationCenter.Subscribe (this, "CurrentAccountChangedNotification", async (NotificationCenter sender) => {
                if (AccountManager.Instance.CurrentAccount != null && AccountManager.Instance.IsLocationTrackingNeeded ()) {
                    Logger.LogInfo ("Current account changed, starting location tracking");
                    if (IsBackground)
                        await LocationService.Instance.StartLocationTrackingBalancedPowerAsync ();
                    else
                        await LocationService.Instance.StartLocationTrackingHighPowerAsync ();
                } else {
                    Logger.LogInfo ("Current account changed, no account available, stopping location tracking");
                    await LocationService.Instance.StopForegroundLocationTrackingAsync ();
                }
            });
        }

        /// <summary>
        /// While backgrounded with useRestore, the alert is written to the device store and
        /// OnResume shows it later. For example, an error raised after OnSleep is saved, then shown
        /// with an "Ok" button on the next resume.
        /// </summary>
        async Task DisplayAlertIfAble(string title, string message, bool useRestore = true)
        { 
            if (IsBackground && useRestore)
                AppGlobals.Instance.vCDependencyService.GetDeviceDataStore().SaveDisplayAlert (new DisplayAlert (title, message));
            else
                await MainPage.DisplayAlert (title, message, "Ok");
        }

        /// <summary>
        /// Checks run in this order: APIException first, then AggregateException, then per-type
        /// titles for everything else. Every path logs the exception first.
        /// </summary>
        async Task HandleException (Exception ex)
        {
            // handle APIExceptions with a user friendly message something other than the Message property  
            Logger.LogException (ex);

            var apiEx = ex as APIException;
            if (apiEx != null) {
                // An obsolete client shows no dialog. Navigation is re-enabled, then the obsolete
                // client page opens with Detail.UpgradeURL, or an empty string when Detail or the
                // URL is missing.
                if (apiEx.Code == APIException.ExceptionCode.ObsoleteClientVersion) {
                    Navigation.DisableNavigation = false;
                    var url = "";
                    if (apiEx.Detail != null && !String.IsNullOrEmpty (apiEx.Detail.UpgradeURL))
                       url = apiEx.Detail.UpgradeURL;
                    Navigation.NavigateToObsoleteClientPage (url);
                    return;
                } else if (apiEx.Code == APIException.ExceptionCode.EmployeeNotActive) {
                    await DisplayAlertIfAble ("Error", ErrorMessages.GetUserFriendlyMessage (apiEx), true);
                    // The alert is awaited before the account is marked disabled and navigation
                    // moves on. A sign-in with no account yet has no current account to mark.
                    if (AccountManager.Instance.CurrentAccount != null)
                        AccountManager.Instance.CurrentAccount.Disabled = true;
                    // Navigation must be re-enabled before the forced move to account management,
                    // just as in the obsolete client branch.
                    Navigation.DisableNavigation = false;
                    Navigation.NavigateToManageAccountsPage ();

                    return;
                }
                // Any other API code gets a friendly message, which is deferred while
                // backgrounded.
                await DisplayAlertIfAble ("Error", ErrorMessages.GetUserFriendlyMessage (apiEx), true);
                return;
            }

            // handle aggregate exceptions
            var aggregateEx = ex as AggregateException;
            if (aggregateEx != null) {
                // Inner messages are appended in order; inner exceptions with messages "A" and "B"
                // produce "AggregateException: [A][B]".
                var aggregateMessage = "AggregateException: ";
                foreach (Exception exp in aggregateEx.InnerExceptions) {
                    aggregateMessage +=  $"[{exp.Message}]";
                }

                await DisplayAlertIfAble ("Error", aggregateMessage, true);
                return;
            }

            // The defaults are the title "Error" and the exception's own message. TimeoutException
            // and InternetUnavailableException also replace the message, and the other cases
            // change only the title.
            var title = "Error";
            var msg   = ex.Message;

            // choose special title or message for specific corner cases
            if (ex is ValidationException) {
                title = "Error";
            } else if (ex is TimeoutException) {
                title = "Error";
                msg   = "Operation timed out. Please try again in a few minutes";
            } else if (ex is InternetRequiredException) {
                title = "No internet access";
            } else if (ex is PermissionRequiredException) {
                title = "Permission Required";
            } else if (ex is InternetUnavailableException) {
                title = "Internet Unavailable";
                msg = "There was a problem connecting to the server.  Please check your network settings and try again.  If this problem persists contact support at support@helpdesk.example.";
            }

           // This final dialog calls MainPage directly rather than DisplayAlertIfAble, so these
           // errors are never saved for resume.
           await MainPage.DisplayAlert (title, 
                                        msg, 
                                        "Ok");
        }
 
        protected override void OnSleep ()
        {
            Logger.LogFunction ();

            // The flag is set before the suspend broadcast, so handlers and later alerts already
            // see the app as backgrounded.
            IsBackground = true;            
            NotificationCenter.Send (OnSuspendNotification);
        }

        protected override void OnResume ()
        {
            Logger.LogFunction ();

            // The flag is cleared before the resume broadcast, so account-change handling chooses
            // high power tracking and alerts show immediately.
            IsBackground = false;
            NotificationCenter.Send (OnResumeNotification);

            DependencyService.Get<IPlatformInfo> ().LogDeviceTelemetry ();

            // display alert that was sent while in background
            var ds   = AppGlobals.Instance.vCDependencyService.GetDeviceDataStore ();
            // Reads an alert that DisplayAlertIfAble saved while the app was in the background,
            // and shows it on the main thread when one exists.
            var alert = ds.GetDisplayAlert ();
            if (alert != null) {
                Device.BeginInvokeOnMainThread (async () => {
                    await MainPage.DisplayAlert (alert.Title, alert.Message, "Ok");
                });
            }
        }
    }
}
