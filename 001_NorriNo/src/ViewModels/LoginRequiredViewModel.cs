using System;
using System.Collections.Generic;
using System.Windows.Input;
using NorriNo.Business;
using NorriNo.Models;
using NorriNo.Pages;
using NorriNo.Toolkit;
using PelbeRa.Core.Exceptions;
using Xamarin.Forms;

namespace NorriNo.ViewModels
{
    /// <summary>
    /// Startup screen view model. Loads saved accounts, syncs each one, then routes to the login,
    /// accounts or clock page exactly once per launch path.
    /// </summary>
    public class LoginRequiredViewModel : BaseContentViewModel
    {
        #region Private Variables

        private bool _showNoAccountsText;
        private bool accountHasProblem;
        private bool initialized;
        private bool permissionAsked;
        /// <summary>
        /// Set before the first automatic login prompt so a later call to SubscribeNotifications
        /// does not push a second login page.
        /// </summary>
        private bool nagivatedAway;

        #endregion Private Variables

        #region Public Properties

        public bool ShowNoAccountsText { get { return _showNoAccountsText; } set { SetProperty(ref _showNoAccountsText, value); } }
        public ICommand GoLogin { get; private set; }

        #endregion Public Properties

        #region Constructor/Deconstructor

        public LoginRequiredViewModel()
        {
            // Resume events only matter after startup has finished; OnResumeNotified ignores them
            // until initialized is set.
            NotificationCenter.Subscribe(this, "OnResumeNotification", new Action<NotificationCenter>(OnResumeNotified));

            GoLogin = new Command(async () =>
            {
                // SetBusy returning false means another navigation is already running, so the tap
                // is dropped rather than queued.
                if (!SetBusy())
                {
                    return;
                }

                await Navigation.DisplayLoginPage(null, null, () =>
                {
                    Navigation.NavigateToClockPage();
                });
                ClearBusy();
            }, () => true);

            Initialize();
        }

        /// <summary>
        /// Unsubscribing in the finalizer means the subscription lives as long as the object does;
        /// it is not removed when the page goes away.
        /// </summary>
        ~LoginRequiredViewModel()
        {
            NotificationCenter.Unsubscribe(this, "OnResumeNotification");
        }

        #endregion Constructor/Deconstructor

        #region Methods

        /// <summary>
        /// Resuming from the background can re-run the location prompt and navigation, but only
        /// once startup has loaded the accounts.
        /// </summary>
        public void OnResumeNotified(object sender)
        {
            if (initialized)
            {
                AskLocation();
            }
        }

        #region Overrides

        public override void SubscribeNotifications()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await AccountManager.Instance.Load();

                //Lets check to see if anyone is signed up with NorriNo already. If there are none we'll move along to showing screens
                Logger.LogInfo("Refreshing current state");
                List<Models.Account> accounts = AccountManager.Instance.GetAccountsList();

                //lets refresh each account with new employment data in case they have stuff like job tracking location turned on
                Logger.LogInfo(accounts.Count + " active account(s) in use.");
                // Each account is synced, refreshed and registered in that order; a failure in an
                // earlier step skips the later steps for that account.
                foreach (Models.Account account in accounts)
                {
                    try
                    {
                        Logger.LogInfo("Syncing employee " + account.EmployeeGuid);
                        await OfflineEventsManager.Instance.SyncEventsAsync(account);

                        //API calls are last so they don't interrupt before we get going. Also, be sure that we don't invoke the events if we just going to the account page
                        await NorriNoService.Instance.RefreshOrgConAsync(account, false);

                        //Register for notifications for the account 
                        await NotificationHandler.Instance.RegisterForNotifications(account);
                    }
                    catch (InternetUnavailableException ex)
                    {
                        // When there is no connection, the other accounts would fail the same way,
                        // so the loop stops and the app runs in offline mode.
                        Logger.LogError("Internet unavailable on initializing existing account with API");
                        Logger.LogException(ex);

                        OfflineEventsManager.Instance.InternetAvailable = false;
                        break;
                    }
                    catch (TimeoutException ex)
                    {
                        Logger.LogError("Timed out on initializing existing account with API");
                        Logger.LogException(ex);

                        OfflineEventsManager.Instance.InternetAvailable = false;
                        break;
                    }
                    catch (Exception ex)
                    {
                        var apiEx = ex as APIException;
                        // An unauthorized response ends startup here. initialized stays false, the
                        // loading text stays up and no navigation happens; the error handler owns
                        // what comes next.
                        if (apiEx != null && apiEx.Code == APIException.ExceptionCode.AuthorizationRequired)
                        {
                            NotificationCenter.SendOnMainThread("Error", ex);
                            return;
                        }

                        Logger.LogError("Encountered error on initializing existing account with API");
                        Logger.LogException(ex);

                        // Any other failure disables only this account and continues with the
                        // rest; accountHasProblem later sends the user to the accounts page.
                        AccountManager.Instance.DisableAccount(account.EmployeeGuid);
                        accountHasProblem = true;
                    }
                }

                // Set before navigating so that resume notifications arriving from here on can
                // trigger AskLocation.
                initialized = true;
                HideLoadingText();

                if (AccountManager.Instance.CurrentAccount == null)
                {
                    //Nobody is logged in yet. Ask the user to login,
                    Logger.LogInfo("Load complete, no account set, showing login page");
                    ShowNoAccountsText = true;

                    if (!SetBusy())
                    {
                        return;
                    }

                    // A disabled account leaves no current account, but the accounts page is shown
                    // instead of a fresh login so the user can fix it.
                    if (accountHasProblem)
                    {
                        Navigation.NavigateToManageAccountsPage();
                    }
                    else if (!nagivatedAway)
                    {
                        nagivatedAway = true;
                        await Navigation.DisplayLoginPage(null, null, () =>
                        {
                            Navigation.NavigateToClockPage();
                        });
                    }

                    ClearBusy();
                }
                else
                {
                    // AskLocation both prompts for permission and navigates, so the clock or
                    // accounts page is reached through it.
                    AskLocation();
                }
            });
        }

        #endregion Overrides

        private void Initialize()
        {
            ShowLoadingText("Initializing. Please wait...");
        }

        private void AskLocation()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // This guard makes both the prompt and the navigation happen once. It is set before
                // the prompt is awaited, so resume events that arrive afterwards do nothing.
                if (permissionAsked)
                {
                    return;
                }
                permissionAsked = true;

                //If any of the accounts have GPS Clocking on, lets ask for location permission. Only need to do once, it tracks on all accounts
                if (AccountManager.Instance.IsLocationTrackingNeeded())
                {
                    var platfromInfo = DependencyService.Get<IPlatformInfo>();
                    Logger.LogInfo("LoginRequiredViewModel.AskLocation - Showing permission prompt");
                    // The result is only logged. Tracking is started whether or not permission was
                    // granted.
                    bool permissionGranted = await platfromInfo.CheckLocationPermission();
                    Logger.LogInfo("LoginRequiredViewModel.AskLocation - Permission prompt returned - {0}",
                                     permissionGranted);

                    //Start tracking location for job clocks / location based stuff
                    await LocationService.Instance.StartLocationTrackingHighPowerAsync(true);
                }

                if (accountHasProblem)
                {
                    Logger.LogInfo("Load complete, an account has a problem, going to accounts page");
                    Navigation.NavigateToManageAccountsPage();
                }
                else
                {
                    Logger.LogInfo("Load complete, going to clock page");
                    Navigation.NavigateToClockPage();
                }
            });
        }

        #endregion Methods
    }
}
