/*
 * Drives the clock-out screen for the current account. Initialize sets up the form from the
 * organization settings and current state, or sends the user to the clock page when the employee
 * is already clocked out. ClockOutCommand validates the report and custom fields, gets a location,
 * checks geofences, and may require and save a photo. It then calls the service and announces the
 * time worked. A one-second timer counts Duration up from the time since clock-in, and resume and
 * status-refresh notifications either recompute it or leave the page. Each command's canExecute
 * returns false while IsLoading is set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Plugin.Media.Abstractions;
using NorriNo.Business;
using NorriNo.Exceptions;
using NorriNo.Models;
using NorriNo.Resx;
using NorriNo.Toolkit;
using PelbeRa;
using PelbeRa.Core.Exceptions;
using PelbeRa.Core.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorriNo.ViewModels
{
    public class ClockOutViewModel : BaseClockInOutViewModel
    {
        /// <summary>
        /// Elapsed seconds since clock-in. It is set from UpdateDuration and then incremented once
        /// per timer tick.
        /// </summary>
        private long _duration;
        /// <summary>
        /// Read by the timer callback on each tick. Setting it false makes the callback return
        /// false, so Device.StartTimer stops repeating.
        /// </summary>
        private bool _runTimer;
        private bool _showLoading;
        private bool _showSettingsButton;
        private bool _showActivityReportButton;

        public bool ShowLoading
        {
            get => _showLoading;
            set => SetProperty(ref _showLoading, value);
        }

        public bool ShowSettingsButton
        {
            get => _showSettingsButton;
            set => SetProperty(ref _showSettingsButton, value);
        }

        public ICommand SettingsCommand { private set; get; }

        public bool ShowActivityReportButton
        {
            get => _showActivityReportButton;
            set => SetProperty(ref _showActivityReportButton, value);
        }

        public long Duration
        {
            get => _duration;
            set => SetProperty(ref _duration, value);
        }

        /// <summary>
        /// Besides storing the flag, this asks ClockOutCommand to re-query its canExecute, so the
        /// button's enabled state follows loading as it starts and ends.
        /// </summary>
        public override bool IsLoading
        {
            get => base.IsLoading;
            set
            {
                base.IsLoading = value;
                ((Command) ClockOutCommand).ChangeCanExecute();
            }
        }

        public ICommand ClockOutCommand { private set; get; }
        public ICommand ActivityReportCommand { private set; get; }

        private void UpdateActivityReportButtonAvailability()
        {
            // Reset to hidden first, so a missing account or a disabled activity-notes setting
            // leaves the button hidden.
            ShowActivityReportButton = false;

            if (AccountManager.Instance.CurrentAccount == null)
            {
                return;
            }

            if (AccountManager.Instance.CurrentAccount.OrgCon.Settings.ActivityNotes != ActivityNotesSetting.Disabled)
            {
                ShowActivityReportButton = true;
            }
        }

        public ClockOutViewModel()
        {
            // Each early return and each catch hides the loading text shown at the start, so it
            // does not stay on screen after an aborted or failed attempt.
            ClockOutCommand = new Command(async () =>
            {
                try
                {
                    ShowLoadingText("Please wait.");

                    // Validation of the report text and custom fields happens before the account
                    // check and before any location, geofence or photo step.
                    CustomFieldPairList customFieldData = ClockFormViewModel.GetCustomFieldPairs();
                    NorriNoService.Instance.ValidateClockOutParams(ClockFormViewModel.ClockReportViewModel.EditorValue,
                        customFieldData);

                    Account currentAccount = AccountManager.Instance.CurrentAccount;
                    if (currentAccount == null)
                    {
                        HideLoadingText();
                        return;
                    }

                    // The location is fetched before the geofence check and is passed to the
                    // service clock-out call.
                    var location = await GetLocationAsync();

                    // A false result aborts the clock out, and this method shows no message of its
                    // own.
                    var success = await CheckGeofences(false, currentAccount);
                    if (!success)
                    {
                        HideLoadingText();
                        return;
                    }

                    MediaFile photo = null;
                    // When the organization requires a clock-out photo, a null result (no photo
                    // taken) shows an alert and aborts.
                    if (currentAccount.OrgCon.AppSettings.RequireClockOutPhoto)
                    {
                        photo = await FetchPhoto(false, currentAccount);
                        if (photo == null)
                        {
                            await NorriNo.App.Current.MainPage.DisplayAlert("Photo Required",
                                "You must take a photo before proceeding with clock out.", "Ok");
                            HideLoadingText();
                            return;
                        }
                    }

                    // The photo is saved against the main user's local clock event root. With no
                    // root guid the photo is taken but not saved here.
                    Guid? mainUserEventRootGuid = currentAccount.GetLocalClockEventRootGuidForMainUser();
                    if (photo != null && mainUserEventRootGuid != null)
                    {
                        SaveClockPhoto(false, mainUserEventRootGuid.Value, currentAccount, photo);
                    }

                    ChangeLoadingText("Please wait. Clocking out...");

                    // The account flag is set before the service call begins.
                    currentAccount.ClockingOut = true;

                    var result = await NorriNoService.Instance.ClockOut(
                        ClockFormViewModel.ClockReportViewModel.EditorValue, customFieldData, location
                    );

                    // result.Duration is divided by 1000 to get whole seconds, then split into
                    // hours and leftover minutes, dropping seconds. For example, 5,430,000 gives
                    // 5430 seconds, which is 1 hour and 30 minutes, shown as "1 hour, 30 minutes".
                    // Anything under a minute shows as "0 minutes".
                    long totalSeconds = result.Duration / 1000;

                    long hours = totalSeconds / 3600;
                    long minutes = (totalSeconds % 3600) / 60;

                    string totalMinutes = $"{minutes} minute{(minutes == 1 ? "" : "s")}";
                    if (hours > 0)
                    {
                        totalMinutes = $"{hours} hour{(hours == 1 ? "" : "s")}, {totalMinutes}";
                    }

                    HideLoadingText();

                    // Navigation back to the clock page happens only once the success alert
                    // completes.
                    NotificationCenter.Send("Alert", new AlertNotification()
                    {
                        Title = "Success",
                        Message = "You worked for " + totalMinutes,
                        OnCompleted = () => { Navigation.NavigateToClockPage(); }
                    });
                }
                catch (PermissionRequiredException)
                {
                    // A missing permission ends the attempt quietly, with no error notification
                    // sent from here.
                    HideLoadingText();
                }
                catch (APIException e)
                {
                    HideLoadingText();

                    NotificationCenter.Send("Error", new ExceptionNotification(e)
                    {
                        OnCompleted = () =>
                        {
                            // Once the API error is acknowledged, Initialize re-reads the
                            // account's settings and clock state. It navigates to the clock page
                            // if the employee is now clocked out.
                            Initialize();
                        }
                    });
                }
                catch (ValidationException e)
                {
                    HideLoadingText();

                    NotificationCenter.Send<Exception>("Error", e);
                }
                catch (Exception e)
                {
                    HideLoadingText();
                    // Only unexpected exceptions are logged. The typed ones above are reported
                    // without logging.
                    Logger.LogException(e);

                    NotificationCenter.Send("Error", e);
                }
            }, () => !IsLoading);

            ActivityReportCommand = new Command(async () =>
            {
                // An internet connection is needed because the report opens as a web extension.
                if (!OfflineEventsManager.Instance.InternetAvailable)
                {
                    NotificationCenter.Send<Exception>("Error",
                        new InternetRequiredException("Internet is required to use this function."));
                    return;
                }

                // Guards against running when the last availability update left the button hidden
                // (disabled activity notes or no account).
                if (!ShowActivityReportButton)
                {
                    return;
                }

                var menuName = new Dictionary<string, string>();
                menuName.Add("en", "Activity Reports");

                Account account = AccountManager.Instance.CurrentAccount;
                // The host is the organization's domain as a subdomain of the service base host.
                // The browser goes through the members apilogin path, with the embedded notes page
                // passed as the escaped url query value.
                string baseUrl = account.OrgCon.Domain + "." + NorriNoService.Instance.GetBaseHost();
                string urlForBrowser = "https://" + baseUrl + "/members/apilogin?url=" +
                                       Uri.EscapeUriString("/members/activity/embeddedNotes");
                
                var webExtension = new WebExtension
                {
                    Auth = true,
                    Title = "Activity Notes",
                    Url = urlForBrowser,
                    MenuName = menuName,
                    menuIcon = "&#xF249;",
                    menuIconSize = 25,
                    location = TabPosition.Right,
                    cameraPermission = true
                };
                await Navigation.NavigateToWebExtension("Activity Notes", webExtension);
            }, () => !IsLoading);

            SettingsCommand = new Command(() =>
            {
                DependencyService.Get<IPlatformInfo>().OpenPermissionSettings(true);
            }, () => !IsLoading);

            Initialize();
        }

        protected override void Initialize(Guid? jobGuid = null, Guid? serviceItemGuid = null)
        {
            base.Initialize();

            Account account = AccountManager.Instance.CurrentAccount;

            // When the organization prevents clocking from the app, the jobs, service items,
            // button and report are hidden and the custom fields are emptied. This check comes
            // before the clocked-out check, so no navigation happens in that case.
            if (account.OrgCon.AppSettings.PreventAppClock)
            {
                ClockBlocker = true;

                JobsVisible = false;
                ServiceItemsVisible = false;
                ButtonVisible = false;

                SetCustomFields(new List<BaseCustomField>());
                ClockFormViewModel.ClockReportViewModel.IsVisible = false;

                return;
            }

            ClockBlocker = false;

            ButtonVisible = true;

            // For an employee already clocked out, the local clock event root is cleared before
            // going to the clock page, and the rest of the setup is skipped.
            if (account.OrgCon.Employee.ClockState == ClockState.ClockedOut)
            {
                AccountManager.Instance.CurrentAccount.ClearLocalClockEventRootGuidForMainUser();

                Logger.LogInfo($"Already Clocked out, going to clock in page");
                Navigation.NavigateToClockPage();
                return;
            }

            UpdateActivityReportButtonAvailability();

            InitializeCustomFields();

            State state = account.OrgCon.CurrentState;

            // The selected job and service item come from the organization's current state, which
            // holds the same guids used to look up custom fields.
            UpdateSelectedJobByGuid(state.CurrentJobGuid);
            UpdateSelectedServiceItemByGuid(state.CurrentServiceItemGuid);
            ClockFormViewModel.ClockReportViewModel.IsVisible =
                account.OrgCon.GetClockOutReportSetting() != PelbeRa.ClockReportSetting.Disabled;

            // Duration is assigned on the main thread.
            Device.BeginInvokeOnMainThread(() => { Duration = UpdateDuration(); });
        }

        protected override void InitializeCustomFields()
        {
            Account account = AccountManager.Instance.CurrentAccount;
            State state = account.OrgCon.CurrentState;

            List<BaseCustomField> fields = account.OrgCon.GetCustomFields(false,
                account.OrgCon.Employee.Guid,
                state.CurrentJobGuid,
                state.CurrentServiceItemGuid,
                account.OrgCon.MemberOfGroups);

            SetCustomFields(fields);
        }

        /// <summary>
        /// Returns whole seconds since clock-in, or 0 when no clock-in time is set. The locally
        /// recorded clock-in time is preferred over the one in the organization's current state. A
        /// clock-in time later than now gives a negative difference, which is clamped to 0.
        /// </summary>
        private long UpdateDuration()
        {
            Account account = AccountManager.Instance.CurrentAccount;

            long duration = 0;
            if (account.LocalClockInTime != null)
            {
                duration = (long) (DateTimeOffset.UtcNow - account.LocalClockInTime.Value).TotalSeconds;
            }
            else if (account.OrgCon.CurrentState.ClockInTime != null)
            {
                duration = (long) (DateTimeOffset.UtcNow - account.OrgCon.CurrentState.ClockInTime.Value)
                    .TotalSeconds;
            }
            else
            {
                duration = 0;
            }
            
            if (duration < 0)
            {
                duration = 0;
            }
            
            return duration;
        }

        /// <summary>
        /// Re-derives Duration, then adds one each second instead of recomputing it. After
        /// StopTimer, the next tick returns false and ends the timer.
        /// </summary>
        public void StartTimer()
        {
            Duration = UpdateDuration();

            _runTimer = true;
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                Duration++;
                return _runTimer;
            });
        }

        public void StopTimer()
        {
            _runTimer = false;
        }

        public override void OnResumeNotified(object sender)
        {
            // Without a current account there is no clock-in time to measure from.
            if (AccountManager.Instance.CurrentAccount == null)
            {
                return;
            }

            // Recomputes the value from the clock-in time on resume, replacing the count built up
            // by the per-second timer.
            Duration = UpdateDuration();
        }

        /// <summary>
        /// Mirrors the clocked-out branch of Initialize: it clears the local clock event root and
        /// navigates to the clock page.
        /// </summary>
        public override void OnClockStatusRefreshComplete(object sender)
        {
            // It is possible the User clocked out on web. Resume can cause this as well.
            if (AccountManager.Instance.CurrentAccount.OrgCon.Employee.ClockState == ClockState.ClockedOut) {
                Logger.LogInfo($"OnClockStatusRefreshComplete() clocked out, auto nav to clock in page");
                AccountManager.Instance.CurrentAccount.ClearLocalClockEventRootGuidForMainUser();
                Navigation.NavigateToClockPage();
            }
        }
    }
}
