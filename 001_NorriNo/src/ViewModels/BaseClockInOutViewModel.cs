/*
 * Backs the clock in/out screens. It wires up the refresh and map commands, keeps the job and
 * service item pickers current through notification handlers, and supplies protected clock steps
 * for derived view models: getting a GPS fix, checking geofences, taking a photo and saving it for
 * upload. Loading state gates both commands, since every IsLoading change re-queries their
 * CanExecute. A refresh leaves the overlay up until the refresh-complete notification hides it and
 * reinitializes the lists. Recently used jobs and service items are stored on the current account
 * and reordered in place so the newest entry sits at the end.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using PelbeRa.Core.Models;
using PelbeRa.Core.Validators;
using NorriNo.Business;
using NorriNo.Database;
using NorriNo.Exceptions;
using NorriNo.Helpers;
using NorriNo.Models;
using NorriNo.Toolkit;

namespace NorriNo.ViewModels
{
    public abstract class BaseClockInOutViewModel : BaseClockEventViewModel
    {
        /// <summary>
        /// Holds the form state: the report editor and the custom field values. SetCustomFields
        /// reads and rebuilds its custom field rows.
        /// </summary>
        public ClockInOutFormViewModel ClockFormViewModel { get; } = new ClockInOutFormViewModel();

        private bool _buttonVisible = true;
        public bool ButtonVisible { get { return _buttonVisible; } set { SetProperty(ref _buttonVisible, value); } }

        private bool _clockBlocker;
        public bool ClockBlocker { get { return _clockBlocker; } set { SetProperty(ref _clockBlocker, value); } }

        /// <summary>
        /// Overridden so that both commands, whose CanExecute returns !IsLoading, are re-queried
        /// whenever loading starts or stops. The base setter also toggles
        /// Navigation.DisableNavigation.
        /// </summary>
        public override bool IsLoading
        {
            get
            {
                return base.IsLoading;
            }
            set
            {
                base.IsLoading = value;
                (RefreshCommand as Command).ChangeCanExecute();
                (ShowMapCommand as Command).ChangeCanExecute();
            }
        }
        public ICommand RefreshCommand { get; private set; }
        public ICommand ShowMapCommand { get; private set; }

        public BaseClockInOutViewModel()
        {
            ClockFormViewModel.ClockReportViewModel.EditorLabel = "Report";
            ClockFormViewModel.ClockReportViewModel.CharLimit = ReportValidator.MaxReportLength;

            var currentAccount = AccountManager.Instance.CurrentAccount;
            var orgCon = currentAccount.OrgCon;
            // Refresh is refused up front when there is no internet. On success the loading
            // overlay stays up here, and OnRefreshCompleteNotification hides it once the refresh
            // reports back. The overlay is only hidden here when RefreshOrgCon throws.
            RefreshCommand = new Command(() =>
            {
                if (OfflineEventsManager.Instance.InternetAvailable == false)
                {
                    NotificationCenter.Send<Exception>("Error", new InternetRequiredException("Refresh is only available with an internet connection."));
                    return;
                }
                ShowLoadingText("Refreshing, please wait...");
                try
                {
                    NorriNoService.Instance.RefreshOrgCon(sendNotifications: true);
                }
                catch (Exception e)
                {
                    HideLoadingText();
                    NotificationCenter.Send("Error", e);
                }
            },
                () =>
                {
                    // The predicate is re-read because the IsLoading override calls
                    // ChangeCanExecute.
                    return !IsLoading;
                });

            EnableJobSelector();
            EnableSericeItemSelector();
            // The map page opens only when the location authorization status is Authorized. Any
            // other status produces an alert and no navigation.
            ShowMapCommand = new Command(async () =>
                {
                    var status = LocationService.Instance.GetGeoLocationAuthStatus();
                    if (status != PelbeRa.Core.Requests.GeoLocationAuthStatus.Authorized)
                    {
                        NotificationCenter.Send("Alert", new AlertNotification()
                        {
                            Title = "Not Enabled",
                            Message = "Location services must be enabled for the map feature to work.",
                        });
                        return;
                    }
                    await Navigation.NavigateToMapsPage();
                },
                () =>
                {
                    return !IsLoading;
                });

            // Each handler is registered with this instance as the subscriber. The finalizer
            // removes the same five message names.
            NotificationCenter.Subscribe<bool>(this, "RefreshCompleteNotification", OnRefreshCompleteNotification);
            NotificationCenter.Subscribe(this, "JobsUpdatedNotification", OnJobListUpdatedNotification);
            NotificationCenter.Subscribe(this, "ServiceItemsUpdatedNotification", OnServiceItemListUpdatedNotification);
            NotificationCenter.Subscribe(this, "ClockStatusRefreshCompleteNotification", OnClockStatusRefreshComplete);
            NotificationCenter.Subscribe(this, "OnResumeNotification", OnResumeNotified);
        }

        /// <summary>
        /// Unsubscribes using the same message names as the constructor, and the same bool payload
        /// type for the refresh message.
        /// </summary>
        ~BaseClockInOutViewModel()
        {
            NotificationCenter.Unsubscribe<bool>(this, "RefreshCompleteNotification");
            NotificationCenter.Unsubscribe(this, "JobsUpdatedNotification");
            NotificationCenter.Unsubscribe(this, "ServiceItemsUpdatedNotification");
            NotificationCenter.Unsubscribe(this, "ClockStatusRefreshCompleteNotification");
            NotificationCenter.Unsubscribe(this, "OnResumeNotification");
        }

        /// <summary>
        /// Empty hook for derived view models to react when the app resumes.
        /// </summary>
        public virtual void OnResumeNotified(object sender)
        {
        }

        /// <summary>
        /// Empty hook for derived view models to react when a clock status refresh completes.
        /// </summary>
        public virtual void OnClockStatusRefreshComplete(object sender)
        {
        }

        /// <summary>
        /// The rebuild is posted to the main thread so bound job collections change on the UI
        /// thread, whichever thread published the notification.
        /// </summary>
        void OnJobListUpdatedNotification(object sender)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                InitializeJobs();
            });
        }

        /// <summary>
        /// Same main-thread marshalling as the job list handler.
        /// </summary>
        void OnServiceItemListUpdatedNotification(object sender)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                InitializeServiceItems();
            });
        }

        /// <summary>
        /// Runs on the main thread. It always hides the overlay left up by RefreshCommand, then
        /// either reinitializes the lists on success or raises an error notification on failure.
        /// </summary>
        void OnRefreshCompleteNotification(object sender, bool success)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    HideLoadingText();
                    if (success)
                    {
                        Initialize();
                    }
                    else
                    {
                        NotificationCenter.Send("Error", new Exception("Failed to refresh"));
                    }
                });
        }

        /// <summary>
        /// Calls the SubscribeNotifications hook first, then rebuilds the job list and then the
        /// service item list.
        /// </summary>
        protected virtual void Initialize(Guid? jobGuid = null, Guid? serviceItemGuid = null)
        {
            SubscribeNotifications();
            InitializeJobs();
            InitializeServiceItems();
        }

        /// <summary>
        /// Keeps account.RecentlyUsedJobs ordered oldest first. A job already in the list is moved
        /// to the end. A new job is appended, and if that pushes the count past
        /// AppSettings.MaxRecentJobCount, the first (oldest) entry is dropped. Example with a cap
        /// of 3: [A,B,C] plus D becomes [A,B,C,D], then [B,C,D]. Does nothing when there is no
        /// account or no selected job.
        /// </summary>
        protected void UpdateRecentJobList()
        {
            var account = AccountManager.Instance.CurrentAccount;
            if (account == null)
            {
                return;
            }
            AppSettings settings = account.OrgCon.AppSettings;
            if (SelectedJob != null)
            {
                List<Job> recentJobList = account.RecentlyUsedJobs;
                foreach (Job rj in recentJobList)
                {
                    // Matching is by Guid, so the stored entry is replaced by the current
                    // SelectedJob instance. Returning right after Remove ends the foreach before
                    // it would enumerate the modified list again.
                    if (rj.Guid.Equals(SelectedJob.Guid))
                    {
                        recentJobList.Remove(rj);
                        recentJobList.Add(SelectedJob);
                        return;
                    }
                }
                recentJobList.Add(SelectedJob);
                if (recentJobList.Count > settings.MaxRecentJobCount)
                {
                    // Only one entry is removed per call.
                    recentJobList.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Applies the same move-to-end and trim-oldest logic to RecentlyUsedServiceItems. The cap
        /// here is read from settings.MaxRecentJobCount.
        /// </summary>
        protected void UpdateRecentServiceItemList()
        {
            var account = AccountManager.Instance.CurrentAccount;
            if (account == null)
            {
                return;
            }
            AppSettings settings = account.OrgCon.AppSettings;
            if (SelectedServiceItem != null)
            {
                List<ServiceItem> recentItemsList = account.RecentlyUsedServiceItems;
                foreach (ServiceItem si in recentItemsList)
                {
                    // Same Guid match and immediate return after Remove as in the job list.
                    if (si.Guid.Equals(SelectedServiceItem.Guid))
                    {
                        recentItemsList.Remove(si);
                        recentItemsList.Add(SelectedServiceItem);
                        return;
                    }
                }

                recentItemsList.Add(SelectedServiceItem);
                if (recentItemsList.Count > settings.MaxRecentJobCount)
                {
                    recentItemsList.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// The existing pairs are captured before the clear so values already on the form carry
        /// over into the rebuilt rows, matched by custom field Guid. Types are compared exactly, so
        /// only TextCustomField, NumberCustomField and ListCustomField produce a row. Any other
        /// type, including subclasses of these three, is skipped.
        /// </summary>
        protected void SetCustomFields(List<BaseCustomField> customFields)
        {
            CustomFieldPairList pairList = ClockFormViewModel.GetCustomFieldPairs();
            ClockFormViewModel.CustomFieldValueViewModels.Clear();
            foreach (BaseCustomField cf in customFields)
            {
                CustomFieldPair pair = pairList.FindCustomField(cf.Guid);
                if (cf.GetType() == typeof(TextCustomField))
                {
                    var val = new TextCustomFieldValueViewModel(cf as TextCustomField);
                    if (pair != null && pair.CustomFieldValue != null)
                    {
                        val.Value = (pair.CustomFieldValue as TextCustomFieldValue).Value;
                    }
                    ClockFormViewModel.CustomFieldValueViewModels.Add(val);
                }
                else if (cf.GetType() == typeof(NumberCustomField))
                {
                    var val = new NumberCustomFieldValueViewModel(cf as NumberCustomField);
                    if (pair != null && pair.CustomFieldValue != null)
                    {
                        // Number fields are restored from the string form of the stored value.
                        val.Value = (pair.CustomFieldValue as NumberCustomFieldValue).ValueString;
                    }
                    ClockFormViewModel.CustomFieldValueViewModels.Add(val);
                }
                else if (cf.GetType() == typeof(ListCustomField))
                {
                    var orgCon = AccountManager.Instance.CurrentAccount?.OrgCon;
                    // List rows also take the org's CustomFieldDisplayFormat, read from the
                    // current account on each such field.
                    var val = new ListCustomFieldValueViewModel(cf as ListCustomField, orgCon.Settings.CustomFieldDisplayFormat);
                    if (pair != null && pair.CustomFieldValue != null)
                    {
                        val.SelectedItem = (pair.CustomFieldValue as ListCustomFieldValue).Value;
                    }
                    ClockFormViewModel.CustomFieldValueViewModels.Add(val);
                }
            }
        }

        /// <summary>
        /// Resolves true straight away when permissions are as expected (Correct) or when the org
        /// neither warns nor forces. Otherwise it waits for the user's answer in the warning
        /// dialog.
        /// </summary>
        Task<bool> CheckLocationPermissions(Account currentAccount)
        {
			// Only a check result other than Correct can lead to the dialog.
			if (LocationService.Instance.ArePermissionsSetCorrectly() != LocationService.PermssionCheckEnum.Correct)
			{
                var tcs = new TaskCompletionSource<bool>();
                AppSettings settings = currentAccount.OrgCon.AppSettings;
                // When the org neither warns nor forces, the method proceeds without asking.
                if (!settings.UseGPSPermissionWarnings && !settings.ForceGPSPermissions)
                {
                    return Task.FromResult(true);
                }

                // The callback completes the task with the user's choice, so awaiting callers
                // resume only after the dialog is answered.
                Navigation.DisplayLocationPermissionWarning((proceed) => {
                    tcs.SetResult(proceed);
                });

                return tcs.Task;
			}
            return Task.FromResult(true);
        }

        /// <summary>
        /// Returns null without touching location when the org's location preference is not
        /// Enabled. Otherwise it runs the permission check, and a decline throws
        /// PermissionRequiredException. It then uses the cached last-known fix if that fix meets
        /// the clock criteria. If not, it waits for a fresh fix from GetLocationForClockInOutAsync,
        /// bounded by the org GPS timeout, while a one-second timer updates the loading text.
        /// </summary>
        protected async Task<Location> GetLocationAsync()
        {
            Account currentAccount = AccountManager.Instance.CurrentAccount;
            Location clockLocation = null;
            Location location = null;
            if (currentAccount.OrgCon.GetLocationSettingsPreference() == PelbeRa.LocationSettingsPreference.Enabled)
            {
                // Check permissions if not set properly
                if (await CheckLocationPermissions(currentAccount) == false)
                {
                    throw new PermissionRequiredException("User canceled permission check");
                }

                // Start location gathering
                location = await LocationService.Instance.GetLastKnownLocation();
                double lastLocationAge = TimeSpan.FromHours(1).TotalSeconds;
                if (LocationService.Instance.DoesLocationMeetClockInOutCriteria(location, DateTimeOffset.UtcNow))
                {
                    lastLocationAge = (DateTimeOffset.UtcNow - location.Timestamp).TotalSeconds;
                    Logger.LogInfo("Using Cached Last Location {0}s old, Accuracy:{1}", lastLocationAge, location.Accuracy);
                    // The cached fix is returned directly, skipping the timer and the fresh
                    // request.
                    return location;
                }

                ChangeLoadingText("Please wait. Updating your location...");
                bool timerRunning = true;
                double timeoutSeconds = currentAccount.OrgCon.Settings.LocationSettings.GpsTimeout;
                double currentSeconds = 0;
                // Ticks every second until timerRunning is cleared. Each tick draws a bar of up to
                // 15 dots scaled by the remaining time. With a 30 s timeout after 10 ticks,
                // remaining is 20 and 15*20/30 = 10 dots. Past the timeout, remaining is negative
                // and no dots are drawn. The tick also shows the accuracy and age of
                // LastKnownLocation, or only the header while that is null.
                Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    // Checked first, so a tick after completion stops the timer without rewriting
                    // the loading text.
                    if (timerRunning == false) {
                        return false;
                    }
                    currentSeconds++;
                    location = LocationService.Instance.LastKnownLocation;
                    double currentLocationAge;
                    string dots = "Please wait. Updating your location...\n\n";
                    if (location != null) {
                        int remainingTime = (int)(timeoutSeconds - currentSeconds);
                        for (int i = 0; i < (15 * remainingTime / timeoutSeconds); i++) {
                            dots += ".";
                        }
                        currentLocationAge = (DateTimeOffset.UtcNow - location.Timestamp).TotalSeconds;
                        dots += string.Format("\n\nLast location had accuracy of {0:0.0}m, {1:0} seconds ago.",
                                              location.Accuracy,
                                              currentLocationAge);
                    }
                    ChangeLoadingText(dots);
                    return timerRunning;
                });

                try {
                    Logger.LogInfo("Starting LocationService.Instance.GetLocationForClockInOutAsync({0})", timeoutSeconds);
                    clockLocation = await LocationService.Instance.GetLocationForClockInOutAsync(timeoutSeconds);
                    Logger.LogInfo("Finished LocationService.Instance.GetLocationForClockInOutAsync()");
                    // Clearing the flag makes the next tick return false and end the timer.
                    timerRunning = false;
                } catch (Exception e) {
                    NotificationCenter.Send("Error", e);
                    timerRunning = false;
                    throw;
                }
            }
            return clockLocation;
        }

        /// <summary>
        /// Uses the org's clock-in or clock-out warning text when it is not the empty string, and
        /// otherwise keeps the supplied default.
        /// </summary>
        string checkMessageOverride(bool clockIn, Geofence geofence, string warningMessage)
        {
            if (clockIn && geofence.GeofenceSettings.ClockInWarnIfNotInMessage != "")
            {
                warningMessage = geofence.GeofenceSettings.ClockInWarnIfNotInMessage;
            }
            else if (!clockIn && geofence.GeofenceSettings.ClockOutWarnIfNotInMessage != "")
            {
                warningMessage = geofence.GeofenceSettings.ClockOutWarnIfNotInMessage;
            }
            return warningMessage;
        }

        /// <summary>
        /// Returns true when LocationService reports no geofence for the account. A geofence that
        /// blocks the current direction shows an alert and returns false. In the warning case the
        /// user can go back, which returns false, or proceed, which sets account.GeofenceWarning
        /// and returns true.
        /// </summary>
        protected async Task<bool> CheckGeofences(bool clockIn, Account account)
        {
            Geofence geofence = LocationService.Instance.CheckClockInOutGeofences(account);

            if (geofence == null)
            {
                return true;
            }
            else if ((clockIn && geofence.GeofenceSettings.ClockInBlockIfNotIn) ||
                     (!clockIn && geofence.GeofenceSettings.ClockOutBlockIfNotIn))
            {
                string warningMessage = checkMessageOverride(clockIn, geofence, "You must be inside the required geofence to proceed");
                await ((App)Xamarin.Forms.Application.Current).MainPage.DisplayAlert("Outside Geofence", warningMessage, "Ok");
                return false;
            }
            else
            {
                string warningMessage = checkMessageOverride(clockIn, geofence, "Warning, you are not inside the geofence.");
                // DisplayAlert returns true for the accept button, which here is "Proceed".
                if (!await ((App)Xamarin.Forms.Application.Current).MainPage.DisplayAlert("Outside Geofence", warningMessage, "Proceed", "Go Back"))
                {
                    return false;
                }

                account.GeofenceWarning = true;
                return true;
            }
        }

        /// <summary>
        /// The notice's accept button is "Don't Show This Message Again", so a true result sets the
        /// hide flag for that direction. Either answer continues to the photo step.
        /// </summary>
        protected async Task<MediaFile> FetchPhoto(bool clockIn, Account account)
        {
            MediaFile file = null;

            if ((clockIn && !account.HideClockInPhotoNotice) || (!clockIn && !account.HideClockOutPhotoNotice))
            {
                if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Confirm", "You've been asked to take a photo at clock " + (clockIn ? "in" : "out") + ".", "Don't Show This Message Again", "Proceed"))
                {
                    if (clockIn)
                    {
                        account.HideClockInPhotoNotice = true;
                    }
                    else
                    {
                        account.HideClockOutPhotoNotice = true;
                    }
                }
            }

            // A missing camera permission only produces an alert, and the method then continues to
            // the camera check.
            bool canUse = await AppHelper.CheckCameraPermission(false);
            if (!canUse) {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Permission Required", "For this feature to work properly you need to change your settings to allow this app to use your camera.", "Proceed");
            }

            // Takes a medium-size photo at quality 80 into the "NorriNo" directory when a camera
            // can take photos. On a device model reporting "x86_64" it picks an existing photo
            // instead. Otherwise file stays null.
            await CrossMedia.Current.Initialize();
            if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
            {
                file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "NorriNo",
                    CompressionQuality = 80,
                    PhotoSize = PhotoSize.Medium
                });
            }
            // Allow selecting a photo from device when using emulator
            else if (Xamarin.Forms.DependencyService.Get<IPlatformInfo>(Xamarin.Forms.DependencyFetchTarget.GlobalInstance).GetDeviceModel() == "x86_64")
            {
                file = await CrossMedia.Current.PickPhotoAsync();
            }
            return file;
        }

        /// <summary>
        /// file must be non-null, since file.Path is read. The note is linked to the clock event by
        /// guid and starts Pending with zero progress and retries. A path ending in ".jpg" gives an
        /// OriginalFileName of "ClockInPhoto.jpg" or "ClockOutPhoto.jpg". SendActivityNotes runs
        /// right after the save.
        /// </summary>
        protected void SaveClockPhoto(bool clockIn, Guid clockInGuid, Account account, MediaFile file)
        {
            ActivityNoteDatabase.SaveActivityNote(new Database.Models.ActivityNote
            {
                EmployeeGuid = account.EmployeeGuid,
                ClockEventGuid = clockInGuid,
                Category = clockIn ? "ClockInPhoto" : "ClockOutPhoto",
                FilePath = file.Path,
                OriginalFileName = (clockIn ? "ClockInPhoto" : "ClockOutPhoto") + Path.GetExtension(file.Path),
                Description = clockIn ? "Clock in photo" : "Clock out photo",
                CreateDate = DateTimeOffset.Now,
                State = Database.Models.ActivityNoteState.Pending,
                Progress = 0,
                Retries = 0
            });
            OfflineEventsManager.Instance.SendActivityNotes(account);
        }
    }
}
