/*
 * Connects the app's screens to the timeclock server's SDK client. It builds requests from the
 * signed-in account, calls the API, and writes the results back into the account, the local
 * databases and app-wide notifications. One static instance holds the API client, whose host and
 * key follow the selected environment. Clock operations share one sequence: validate the inputs,
 * flush queued offline events and stored locations, try the server, fall back to the offline queue
 * when the org allows it, then save the returned state. Many responses then pass through
 * HandleResponse, and geofence, resume and file-upload events arrive through subscriptions made in
 * the constructor.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.IO;
using System.Net.Http;
using System.Linq;

using PelbeRa;
using PelbeRa.Core;
using PelbeRa.Core.Exceptions;
using PelbeRa.Core.Models;
using Location = PelbeRa.Core.Models.Location;
using PelbeRa.Core.Requests;
using PelbeRa.Core.Responses;
using PelbeRa.Core.Validators;

using NorriNo.Models;
using NorriNo.Toolkit;
using NorriNo.Database;
using NorriNo.Notifications;
using NorriNo.Database.Models;

using Xamarin.Forms;

using Plugin.FileUploader.Abstractions;
using Newtonsoft.Json.Linq;

namespace NorriNo.Business
{
    /// <summary>
    /// Reached only through Instance, since the constructor is private. Methods that receive an
    /// Account use it for the token and domain; the rest read
    /// AccountManager.Instance.CurrentAccount, and several of those do nothing, or return an empty
    /// or null result, when no account is signed in.
    /// </summary>
    public sealed class NorriNoService
    {
        /// <summary>
        /// The static initializer builds the one instance, so the private constructor runs once per
        /// process, before Instance can return anything. That constructor reads settings, creates
        /// the API client and makes the event subscriptions.
        /// </summary>
        private static readonly NorriNoService _instance = new NorriNoService();

        /// <summary>
        /// Environment keys have three roles: keys into Environments, entries of
        /// AvailableEnvironments, and the value that the SelectedEnvironment setter stores in
        /// Settings.Environment. A stored value that no longer matches a key falls back to
        /// ProductionEnvironmentKey on the next launch.
        /// </summary>
        public const string DevEnvironmentKey = "l.norrino.dev";
        public const string PrimateEnvironmentKey = "Primate";
        public const string StagingEnvironmentKey = "Staging";
        public const string ProductionEnvironmentKey = "Production";

        public const string BravetorAndroidDevKey = "bravetor.mop.android.bort";
        public const string BravetorDevBoxWifi = "Bravetor devbox - 192.168.1.152";
        /// <summary>
        /// Holds the same six keys that Environments maps, so any choice taken from this list
        /// passes the ContainsKey check in the SelectedEnvironment setter. A key added to one
        /// collection but not the other would either be unselectable or fall back to production.
        /// </summary>
        public static List<string> AvailableEnvironments { get; } = new List<string> { DevEnvironmentKey, PrimateEnvironmentKey, StagingEnvironmentKey, ProductionEnvironmentKey,
                    BravetorAndroidDevKey, BravetorDevBoxWifi };

        /// <summary>
        /// Published with a bool by RefreshOrgCon when sendNotifications is true: true after
        /// RefreshOrgConAsync completes and false after it throws.
        /// </summary>
        public const string RefreshCompleteNotification = "RefreshCompleteNotification";
        /// <summary>
        /// Sent after AddJobForm inserts the new job and re-sorts the org config lists.
        /// ServiceItemsUpdatedNotification below plays the same role for AddServiceItemForm.
        /// </summary>
        public const string JobsUpdatedNotification = "JobsUpdatedNotification";
        public const string ServiceItemsUpdatedNotification = "ServiceItemsUpdatedNotification";
        /// <summary>
        /// Sent by RefreshOrgConAsync after the account's org config has been replaced and saved,
        /// before the optional-upgrade check runs.
        /// </summary>
        public const string OrgconUpdatedNotification = "OrgconUpdatedNotification";
        /// <summary>
        /// Sent by GetEmployeeClockStatusAsync only after the server call has succeeded and the
        /// account has been saved. The timeout and no-internet paths send nothing.
        /// </summary>
        public const string ClockStatusRefreshCompleteNotification = "ClockStatusRefreshCompleteNotification";
        /// <summary>
        /// Carries the new value of _serverSaysUnreadNotifications. CheckNorrinoInfo sends it when
        /// the flag flips, and SetNotificationReadFlag sends it when the server reports zero
        /// unread.
        /// </summary>
        public const string NotificationCountChangedNotication = "NotificationCountChangedNotication";

        #region private class VCEnvironment
        /// <summary>
        /// Connection data for one selectable server. URL becomes the API client's Host unless
        /// NORRINO_API_URL is set, and BaseHost is what GetBaseHost returns. APIKey must be a Guid
        /// string, because both of its uses pass it to Guid.Parse, which throws FormatException
        /// otherwise.
        /// </summary>
        private class VCEnvironment
        {
            public string URL { get; set; }
            public string BaseHost { get; set; }
            public string APIKey { get; set; }

            public VCEnvironment(string url, string basehost, string apiKey)
            {
                URL = url;
                BaseHost = basehost;
                APIKey = apiKey;
            }
        }

        /// <summary>
        /// Lookup table behind SelectedEnvironment. Indexing it with a missing key throws
        /// KeyNotFoundException, so the setter normalizes unknown keys before anything else reads
        /// the table.
        /// </summary>
        private Dictionary<string, VCEnvironment> Environments { get; } = new Dictionary<string, VCEnvironment>()
        {
            { DevEnvironmentKey, new VCEnvironment("http://api.l.dev.example", "l.dev.example", "00000000-0000-0000-0000-000000000001") },
            { PrimateEnvironmentKey, new VCEnvironment("https://api.primate.timeclock.example", "primate.timeclock.example", "00000000-0000-0000-0000-000000000002") },
            { StagingEnvironmentKey,new VCEnvironment("https://api-staging.timeclock.example", "api-staging.timeclock.example", "00000000-0000-0000-0000-000000000003") },
            { ProductionEnvironmentKey, new VCEnvironment("https://api.timeclock.example", "timeclock.example", "00000000-0000-0000-0000-000000000003") },
            { BravetorAndroidDevKey, new VCEnvironment("http://10.0.2.2:8080",BravetorAndroidDevKey,   "00000000-0000-0000-0000-000000000001") },
            { BravetorDevBoxWifi, new VCEnvironment("http://192.168.1.152:8080",BravetorDevBoxWifi,   "00000000-0000-0000-0000-000000000001") }
        };
        #endregion // VCEnvironment

        /// <summary>
        /// After the setter has run, this never holds a key missing from Environments, because
        /// unknown values are replaced with ProductionEnvironmentKey.
        /// </summary>
        private string _selectedEnvironment;
        public string SelectedEnvironment
        {
            get { return _selectedEnvironment; }
            set
            {
                // A null value makes ContainsKey throw ArgumentNullException before anything is
                // stored. Any other unknown string is logged and replaced.
                if (this.Environments.ContainsKey(value))
                {
                    _selectedEnvironment = value;
                }
                else
                {
                    Logger.LogError("Unknown environment " + value);
                    _selectedEnvironment = NorriNoService.ProductionEnvironmentKey;
                }
                // Written even on the fallback path. An unknown stored key is therefore
                // overwritten with the production key in Settings, and the next launch starts
                // there without logging the error again.
                Settings.Environment = _selectedEnvironment;
                // False while the constructor first assigns SelectedEnvironment, because _vcApi is
                // created afterwards. Later switches repoint the existing client instead of
                // replacing it, so code that holds the API reference sees the new host.
                if (_vcApi != null)
                {
                    // A NORRINO_API_URL process environment variable overrides the host for every
                    // environment. It replaces only the URL: the API key still comes from the
                    // selected entry.
                    _vcApi.Host = System.Environment.GetEnvironmentVariable("NORRINO_API_URL") ?? this.Environments[this.SelectedEnvironment].URL;
                    _vcApi.ApiKey = Guid.Parse(this.Environments[this.SelectedEnvironment].APIKey);
                    // Re-applies the platform details and the device Guid to the client after the
                    // host changes. The device Guid is read back from preferences, so it stays the
                    // same across switches.
                    SetApiParams();
                }
            }
        }

        /// <summary>
        /// Created once in the constructor and only reconfigured afterwards; API exposes it
        /// read-only to callers.
        /// </summary>
        private PelbeRa.Core.API _vcApi;
        public PelbeRa.Core.API API
        {
            get { return _vcApi; }
        }

        public static NorriNoService Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Reads the table entry directly, so a NORRINO_API_URL override of the host does not
        /// change what this returns.
        /// </summary>
        public string GetBaseHost()
        {
            return Environments[SelectedEnvironment].BaseHost;
        }

        /// <summary>
        /// Set only for Android and iOS in the constructor. On any other runtime platform it keeps
        /// the enum's default value, which every request built by SetCommonClockParams then sends.
        /// </summary>
        private PelbeRa.Core.Requests.DevicePlatform _devicePlatform;

		/// <summary>
		/// Cached answer from the last server report about unread notifications. It starts false,
		/// and HasUnreadNotifications returns it while online operation is allowed.
		/// </summary>
		private bool _serverSaysUnreadNotifications;

        /// <summary>
        /// The order matters here. SelectedEnvironment is assigned first, so the table lookups
        /// below use a valid key. The client is built next, and only then can SetApiParams fill it,
        /// because it writes to _vcApi.
        /// </summary>
        private NorriNoService()
        {
            Logger.LogFunction();

            // The environment is taken from the stored settings.
            this.SelectedEnvironment = Settings.Environment;

          
            // Uses the same key and host rules as the SelectedEnvironment setter, including the
            // NORRINO_API_URL override.
            _vcApi = new PelbeRa.Core.API(Guid.Parse(Environments[this.SelectedEnvironment].APIKey), System.Environment.GetEnvironmentVariable("NORRINO_API_URL") ?? Environments[this.SelectedEnvironment].URL);
            SetApiParams();

            // Compares Device.RuntimePlatform with the Xamarin.Forms platform name constants. Only
            // two cases exist and there is no default branch.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    _devicePlatform = PelbeRa.Core.Requests.DevicePlatform.Android;
                    break;
                case Device.iOS:
                    _devicePlatform = PelbeRa.Core.Requests.DevicePlatform.iOS;
                    break;
            }

            // The service stays subscribed for the life of the process. A resume triggers a
            // clock-status refresh, and the two geofence messages are routed to DoGeofenceClockOut
            // and DoGeofenceWarn.
            NotificationCenter.Subscribe(this, "OnResumeNotification", OnResumeNotified);
            NotificationCenter.Subscribe<GeofenceViolationNotification>(this, "GeofenceClockOutOnExit", DoGeofenceClockOut);
            NotificationCenter.Subscribe<GeofenceViolationNotification>(this, "GeofenceWarnOnExit", DoGeofenceWarn);

            // Upload results come back through these events, not through SendActivityNoteFile,
            // which does not await the upload. Each handler treats e.Tag as the note's file path.
            var uploader = SdkGlobals.Instance.fileUploadDependency.GetFileUpload();
            uploader.FileUploadCompleted += Current_FileUploadCompleted;
            uploader.FileUploadError += Current_FileUploadError;
            uploader.FileUploadProgress += Current_FileUploadProgress;
        }

        /// <summary>
        /// On success, both the local file and the activity note records stored under that file
        /// name are removed, so a finished upload leaves nothing to resend.
        /// </summary>
        void Current_FileUploadCompleted(object sender, FileUploadResponse e)
        {
            Logger.LogInfo("Current_FileUploadCompleted: " + e.Tag);
            File.Delete(e.Tag);
            ActivityNoteDatabase.DeleteByFileName(e.Tag);
        }

        /// <summary>
        /// Only the first note that matches the file is updated. Its retry count rises on each
        /// error; once the count passes 5, the file and its notes are deleted instead of being
        /// marked as Error.
        /// </summary>
        void Current_FileUploadError(object sender, FileUploadResponse e)
        {
            Logger.LogError("Current_FileUploadError: {0}  Message: {1}", e.Tag, e.Message);
            var notes = ActivityNoteDatabase.GetActivityNotesByFileName(e.Tag);
            if (notes.Count > 0)
            {
                notes[0].Retries++;
                // Example: a note that has failed five times has Retries 5, and the sixth error
                // makes it 6, which is greater than 5, so the upload is abandoned. Retries of 0
                // through 4 become 1 through 5, and the note is saved in the Error state.
                if (notes[0].Retries > 5)
                {
                    File.Delete(e.Tag);
                    ActivityNoteDatabase.DeleteByFileName(e.Tag);
                }
                else
                {
                    notes[0].State = ActivityNoteState.Error;
                    ActivityNoteDatabase.UpdateActivityNote(notes[0]);
                }
            }
        }

        /// <summary>
        /// Progress is stored only while the first matching note is in the Sending state, so
        /// progress events for a note in any other state are ignored.
        /// </summary>
        void Current_FileUploadProgress(object sender, FileUploadProgress e)
        {
            var notes = ActivityNoteDatabase.GetActivityNotesByFileName(e.Tag);
            if ((notes.Count > 0) && (notes[0].State == ActivityNoteState.Sending))
            {
                // The cast truncates toward zero, so 42.9 percent is stored as 42.
                notes[0].Progress = (int)e.Percentage;
                ActivityNoteDatabase.UpdateActivityNote(notes[0]);
            }
        }

        /// <summary>
        /// Copies device and app details from the platform's IPlatformInfo into the API client,
        /// then attaches a per-install device Guid. DependencyService.Get must return an
        /// implementation here, because the result is used without a null check.
        /// </summary>
        private void SetApiParams()
        {
            var platformInfo = DependencyService.Get<IPlatformInfo>();
            _vcApi.ClientPlatform = platformInfo.GetClientPlatform();
            _vcApi.ClientVersion = platformInfo.GetAppVersion();
            _vcApi.DeviceModel = platformInfo.GetDeviceModel();
            _vcApi.DeviceName = platformInfo.GetDeviceName();
            _vcApi.DeviceOsVersion = platformInfo.GetDeviceOsVersion();

            // The device id is created once and kept in preferences, so later calls and later
            // launches send the same Guid. A missing or empty preference produces a new one, and a
            // stored string that does not parse as a Guid makes the constructor call below throw.
            string dID = Xamarin.Essentials.Preferences.Get("norrino_deviceId", string.Empty);
            if (string.IsNullOrEmpty(dID))
            {
                dID = Guid.NewGuid().ToString();
                Xamarin.Essentials.Preferences.Set("norrino_deviceId", dID);
            }

            _vcApi.DeviceGuid = new Guid(dID);
        }

        // this function is called whenever the app comes to the foreground
        private void OnResumeNotified(NotificationCenter sender)
        {
            // The refresh runs on a thread-pool task, so the resume handler returns at once. Any
            // exception from the refresh is logged and dropped, so a failed status check never
            // reaches the UI.
            Task.Run(async () =>
            {
                try
                {
                    await Instance.GetEmployeeClockStatusAsync(AccountManager.Instance.CurrentAccount);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            });
        }

        /// <summary>
        /// Handles a warn-on-exit geofence. It reports the exit location to the server in the
        /// background and always shows an alert; a device notification is added only when the app
        /// is in the background.
        /// </summary>
        void DoGeofenceWarn(NotificationCenter sender, GeofenceViolationNotification notification)
        {
            string baseMsg = notification.message;
            // Only an exactly empty message gets the default text; a non-empty message is shown as
            // given.
            if (baseMsg == "") { baseMsg = "Warning, you are leaving a geofence."; }

            // The exit point is saved to LocationDatabase first, so it stays queued even if
            // sending fails. SendStoredLocationsAsync then pushes it together with any earlier
            // stored points.
            Task.Run(async () =>
            {
                try
                {
                    LocationDatabase.SaveLocation(notification.location);
                    await Instance.SendStoredLocationsAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            });



            // The cast assumes that Application.Current is this app's App class. IsBackground
            // decides whether a device notification is added on top of the alert.
            bool isBackground = ((App)Application.Current).IsBackground;

            if (isBackground)
            {
                // ... then generate a notification in the header
                AppGlobals.Instance.vCDependencyService.SendLocationNofication("Geofence Exited", baseMsg);
            }

            // SendOnMainThread delivers the alert on the UI thread, whichever thread raised the
            // geofence message. The alert is sent whether or not the app is in the background.
            NotificationCenter.SendOnMainThread<AlertNotification>("AlertWithRestore", new AlertNotification
            {
                Title = "Geofence Exited",
                Message = baseMsg
            });
        }

        /// <summary>
        /// Handles clock-out-on-exit geofences on a background task. It records the exit location,
        /// clocks the notification's account out with validation skipped, then tells the user
        /// whether that worked. The account comes from the notification, so it can differ from the
        /// current account.
        /// </summary>
        void DoGeofenceClockOut(NotificationCenter sender, GeofenceViolationNotification notification)
        {
            Task.Run(async () =>
            {
                if (notification.account.CheckAndSetClockingOut())
                {
                    // This must mean that the foreground check out is doing stuff, exit
                    return;
                }

                // failed and offlineUnavailable choose one of three messages below: success, no
                // connectivity with offline clocking off, or an unknown failure.
                bool failed = false;
                bool offlineUnavailable = false;

                try
                {
                    LocationDatabase.SaveLocation(notification.location);
                    await Instance.SendStoredLocationsAsync();

                    // The clock out request carries the last known location from LocationService,
                    // not the location in the geofence notification.
                    Location location = await LocationService.Instance.GetLastKnownLocation();
                    // Flags_geofenceClockOut is sent with a clock out triggered by leaving a geofence.
                    // Validation is skipped because no report or custom fields are collected here.
                    await Instance.ClockOutGeneric(notification.account, true, "", new CustomFieldPairList(), location, BaseClockRequest.Flags_geofenceClockOut);
                }
                catch (APIException apiEx)
                {
                    failed = true;
                    // A failed automatic clock out sets GeofenceWarning and saves it, so the next
                    // clock out for this account sends Flags_geofenceWarning (see ClockOutGeneric).
                    notification.account.GeofenceWarning = true;
                    AccountManager.Instance.Save();
                    // OfflineUnavailable is singled out so the connectivity message can be chosen
                    // below; other API errors are logged in full.
                    if (apiEx.Code == APIException.ExceptionCode.OfflineUnavailable)
                    {
                        offlineUnavailable = true;
                        Logger.LogInfo("Unable to auto clock out because offline mode is unavailable.");
                    }
                    else
                    {
                        Logger.LogException(apiEx);
                    }
                }
                catch (Exception ex)
                {
                    failed = true;
                    Logger.LogException(ex);
                }

                string message = "You have been clocked out automatically for leaving a geofence.";

                if (failed)
                {
                    if (offlineUnavailable)
                    {
                        message = "You have left a geofence, but are unable to connect to the " +
                            "internet to clock out.  Please check your connectivity or enable the Offline Clock feature.";
                    }
                    else
                    {
                        message = "You have left a geofence, but are unable to clock out for an unknown reason.";
                    }
                }

                // notification.message is appended with no separator, so any leading space must be
                // part of that message.
                message += notification.message;

                // check if we are in the background ...
                bool isBackground = ((App)Application.Current).IsBackground;
                // When the app is in the background, a device notification is raised in addition
                // to the alert below.
                if (isBackground)
                {
                    // ... then generate a notification in the header
                    AppGlobals.Instance.vCDependencyService.SendLocationNofication("Geofence Exited", message);
                }

                // but alert on top of everything as well
                NotificationCenter.SendOnMainThread<AlertNotification>("AlertWithRestore", new AlertNotification
                {
                    Title = "Geofence Exited",
                    Message = message,
                    OnCompleted = () =>
                        {
                            // only nav if the tab showing is the one we clocked out of ...
                            if (Navigation.CurrentPage == Navigation.MainMenuPage.ClockIn ||
                                Navigation.CurrentPage == Navigation.MainMenuPage.ClockOut)
                            {
                                // ... and go back to the first page
                                Navigation.NavigateToClockPage();
                            }
                        }
                });
            });
        }

        /// <summary>
        /// Only logs the call. Reaching Instance has already run all setup in the constructor, so
        /// there is nothing else to start.
        /// </summary>
        public void Start()
        {
            Logger.LogFunction();
        }

        #region Auth
        /// <summary>
        /// Signs in once and returns one Account for each organization in the response. Each
        /// carries the same username and password plus that org's token and config. An empty Orgs
        /// list gives an empty list, and nothing is saved here, so the caller decides which
        /// accounts to keep.
        /// </summary>
        public async Task<List<Account>> Authenticate(string username, string password)
        {
            Logger.LogFunction();

            var request = new AuthRequest();
            request.Username = username;
            request.Password = password;
            request.OrganizationConfigVersion = 1;

            Logger.LogInfo("[API.Authenticate - Request]");
            var response = await API.Authenticate(request);
            Logger.LogInfo("[API.Authenticate - Response]");

            var accounts = new List<Account>();
            foreach (var authResponseItem in response.Orgs)
            {
                // UpdateLocalStateFromOrgCon runs only after OrgCon is set, because it works from
                // that config.
                var account = new Account { Username = username, Password = password, AuthToken = authResponseItem.AuthToken, OrgCon = authResponseItem.OrgCon };
                account.UpdateLocalStateFromOrgCon();
                accounts.Add(account);
            }

            return accounts;
        }

        #endregion // Auth

        #region Forms
        /// <summary>
        /// Copies the caller's form into a fresh request, so the token and domain always come from
        /// the current account. That account must be set, because it is dereferenced without a
        /// check.
        /// </summary>
        public async Task<Job> AddJobForm(AddJobFormRequest formRequest)
        {
            Logger.LogFunction();

            var request = new AddJobFormRequest();
            request.AuthToken = AccountManager.Instance.CurrentAccount.AuthToken;
            request.Domain = AccountManager.Instance.CurrentAccount.OrgCon.Domain;
            request.Name = formRequest.Name;
            request.Description = formRequest.Description;
            request.Code = formRequest.Code;
            request.Status = formRequest.Status;
            request.AccessControl = formRequest.AccessControl;
            request.ParentGuid = formRequest.ParentGuid;
            request.EmployeeAccessList = formRequest.EmployeeAccessList;
            request.GroupAccessList = formRequest.GroupAccessList;
            request.OtExempt = formRequest.OtExempt;

            Logger.LogInfo("[API.AddJobForm - Request]");
            var response = await API.AddJobForm(request);
            Logger.LogInfo("[API.AddJobForm - Response]");

            // A null response returns null before the org config is touched. No job is added and
            // no JobsUpdatedNotification is sent.
            if (response == null)
            {
                return null;
            }

            var newJob = new Job();
            newJob.Name = response.Name;
            newJob.Description = response.Description;
            newJob.Code = response.Code;
            newJob.Guid = response.Guid;
            newJob.ParentGuid = response.ParentGuid;

            // The insert at the front is followed by sortLists, so the job ends up wherever the
            // sort places it, not at index 0. The change stays in memory; this method does not
            // save it through AccountManager.
            AccountManager.Instance.CurrentAccount.OrgCon.AvailableJobs.Insert(0, newJob);
            AccountManager.Instance.CurrentAccount.OrgCon.sortLists();
            NotificationCenter.Send(NorriNoService.JobsUpdatedNotification);

            return newJob;
        }

        /// <summary>
        /// Same flow as AddJobForm, for service items. The response's ServiceItemCode becomes the
        /// local Code, a null response returns null, and listeners get
        /// ServiceItemsUpdatedNotification.
        /// </summary>
        public async Task<ServiceItem> AddServiceItemForm(AddServiceItemRequest formRequest)
        {
            Logger.LogFunction();

            var request = new AddServiceItemRequest();
            request.AuthToken = AccountManager.Instance.CurrentAccount.AuthToken;
            request.Domain = AccountManager.Instance.CurrentAccount.OrgCon.Domain;
            request.Name = formRequest.Name;
            request.Description = formRequest.Description;
            request.ServiceItemCode = formRequest.ServiceItemCode;
            request.Status = formRequest.Status;
            request.ParentGuid = formRequest.ParentGuid;
            request.OtExempt = formRequest.OtExempt;

            Logger.LogInfo("[API.AddServiceItemForm - Request]");
            var response = await API.AddServiceItemForm(request);
            Logger.LogInfo("[API.AddServiceItemForm - Response]");

            if (response == null)
            {
                return null;
            }

            var newSI = new ServiceItem();
            newSI.Name = response.Name;
            newSI.Description = response.Description;
            newSI.Guid = response.Guid;
            newSI.Code = response.ServiceItemCode;
            newSI.ParentGuid = response.ParentGuid;

            AccountManager.Instance.CurrentAccount.OrgCon.AvailableServiceItems.Insert(0, newSI);
            AccountManager.Instance.CurrentAccount.OrgCon.sortLists();
            NotificationCenter.Send(NorriNoService.ServiceItemsUpdatedNotification);

            return newSI;
        }

        #endregion // Forms

        #region Org
        /*
        ** We need a public way to call RefreshOrgConAsync from any page.
        ** @param sendNotifications - set to false if you are going to handle the UI stuff yourself.
        **         Otherwise expect to be notified of completion and the result of it.
        */
        public void RefreshOrgCon(bool sendNotifications = true)
        {
             // Fire-and-forget: the method returns before the refresh runs, and it always asks
             // RefreshOrgConAsync to check for updates. Callers learn the outcome only through
             // RefreshCompleteNotification.
             Task.Run(async () =>
            {
                 try
                 {
                     await RefreshOrgConAsync(true);

                     if (sendNotifications)
                     { 
                         NotificationCenter.Send(NorriNoService.RefreshCompleteNotification, true);
                     }
                 }
                 catch (Exception ex)
                 {
                     Logger.LogException(ex);

                     if (sendNotifications)
                     {
                         NotificationCenter.Send(NorriNoService.RefreshCompleteNotification, false);
                     }
                 }
             });
        }

        /*
        ** sometimes we don't want to be checking for updated apps, i.e. ClockInView and ClockOutView need to refresh
        ** the org con to get the breaks and shift types up to date, but they can't be forcing people to upgrade or they
        ** may miss the screen they are on
        */
        public async Task RefreshOrgConAsync(bool checkForUpdates = true)
        {
            // Refreshes whichever account is current at the moment of the call. With no one signed
            // in, the overload below only logs.
            Logger.LogFunction();

            Account account = AccountManager.Instance.CurrentAccount;
            await RefreshOrgConAsync(account, checkForUpdates);
        }

        /// <summary>
        /// Refresh sequence for one account. Queued offline events and stored locations are pushed
        /// before the request. The response is sorted, stored on the account and saved, listeners
        /// are told, and the upgrade and unread checks run. CheckAndUpdateOrgCon is not called, so
        /// this refresh cannot start another one through a version mismatch.
        /// </summary>
        public async Task RefreshOrgConAsync(Account account, bool checkForUpdates)
        {
            if (account != null)
            {
                await OfflineEventsManager.Instance.SyncEventsAsync(1);
                await SendStoredLocationsAsync();

                var request = new RefreshOrgRequest();
                request.AuthToken = account.AuthToken;
                request.Domain = account.OrgCon.Domain;
                request.EmployeeGuid = account.EmployeeGuid;
                request.Version = account.OrgCon.Version;

                Logger.LogInfo("[API.RefreshOrg - Request]");
                var response = await API.RefreshOrg(request);
                Logger.LogInfo("[API.RefreshOrg - Response]");

                // The lists are sorted before UpdateOrgCon, so the account only ever stores a
                // sorted config from this path.
                response.OrgCon.sortLists();

                account.UpdateOrgCon(response.OrgCon);
                AccountManager.Instance.Save();

                NotificationCenter.Send(NorriNoService.OrgconUpdatedNotification);

                if (checkForUpdates)
                {
                    // Skipped when checkForUpdates is false, so a refresh started from a clock
                    // screen cannot raise the upgrade prompt. The unread check below runs either
                    // way.
                    CheckForOptionalUpdate(response);
                }
                CheckNorrinoInfo(response);
            }
            else
            {
                Logger.LogInfo("RefreshOrgConAsync: No account to refresh");
            }
        }
        #endregion Org


        #region ClockIn
        /// <summary>
        /// Fills the fields shared by every clock request from the current account, even when the
        /// request is for another account. ClockOutGeneric overwrites the token and domain
        /// afterwards, but the location preference and GPS data still follow the current account's
        /// settings.
        /// </summary>
        private void SetCommonClockParams(BaseClockRequest request, string report,
                                          CustomFieldPairList customFieldData, Location location)
        {
            Account account = AccountManager.Instance.CurrentAccount;
            request.AuthToken = account.AuthToken;
            request.Domain = account.OrgCon.Domain;
            request.DevicePlatform = _devicePlatform;

            // Location, GPS status and GPS error are sent only for orgs set to Enabled
            // location; other orgs send no location even when one is given.
            if (account.OrgCon.GetLocationSettingsPreference() == LocationSettingsPreference.Enabled)
            {
                request.Location = location;
                request.GpsAuthStatus = LocationService.Instance.GetGeoLocationAuthStatus();
                if (request.Location == null)
                {
                    // GpsError is attached only when the location is missing; when a location is
                    // present it is left unset.
                    request.GpsError = LocationService.Instance.LastGpsError;
                }
            }

            request.Report = report;
            // customFieldData must not be null, because GetCustomFieldValues is called on it
            // unconditionally. Callers with no fields pass an empty CustomFieldPairList, as the
            // geofence clock out does.
            request.CustomFieldValues = customFieldData.GetCustomFieldValues();
        }

        /// <summary>
        /// Converts the app's geofence models into the SDK's map keyed by location Guid, reducing
        /// each set of boolean settings to one action per phase. Each LocationId must parse as a
        /// Guid. Two geofences with the same LocationId make Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        private Dictionary<Guid, ClockInGeofence> ConvertGeofenceToSDK(List<Geofence> geofences)
        {
            var sdkGeofences = new Dictionary<Guid, ClockInGeofence>();
            foreach (var g in geofences)
            {
                GeofenceAction onClockIn = GeofenceAction.Nothing;

                // Block outranks Warn: a geofence with both ClockInBlockIfNotIn and
                // ClockInWarnIfNotIn set maps to Block, and one with neither stays Nothing. Clock
                // out follows the same rule.
                if (g.GeofenceSettings.ClockInBlockIfNotIn)
                {
                    onClockIn = GeofenceAction.Block;
                }
                else if (g.GeofenceSettings.ClockInWarnIfNotIn)
                {
                    onClockIn = GeofenceAction.Warn;
                }

                GeofenceAction onClockOut = GeofenceAction.Nothing;
                if (g.GeofenceSettings.ClockOutBlockIfNotIn)
                {
                    onClockOut = GeofenceAction.Block;
                }
                else if (g.GeofenceSettings.ClockOutWarnIfNotIn)
                {
                    onClockOut = GeofenceAction.Warn;
                }

                GeofenceAction whileClockedIn = GeofenceAction.Nothing;
                // Here the warning wins. WarnOnExit set together with ClockOutOnExit gives Warn,
                // so AutoClockOut applies only when WarnOnExit is off.
                if (g.GeofenceSettings.WarnOnExit)
                {
                    whileClockedIn = GeofenceAction.Warn;
                }
                else if (g.GeofenceSettings.ClockOutOnExit)
                {
                    whileClockedIn = GeofenceAction.AutoClockOut;
                }

                // Radius is truncated to a whole number, so 150.9 becomes 150.
                sdkGeofences.Add(new Guid(g.LocationId),
                                 new ClockInGeofence()
                                 {
                                     Identifier = g.Identifier,
                                     Latitude = g.CircularRegion.Latitude,
                                     Longitude = g.CircularRegion.Longitude,
                                     Radius = (int)g.CircularRegion.Radius,
                                     OnClockIn = onClockIn,
                                     OnClockOut = onClockOut,
                                     WhileClockedIn = whileClockedIn
                                 }
                                );
            }
            return sdkGeofences;
        }


        /// <summary>
        /// Clocks in the current employee. Inputs are validated before any network work, and queued
        /// offline events and locations are flushed. The request then goes online or to the offline
        /// queue, according to the org's settings. On success the returned state is stored and
        /// saved; null is returned when there is no current account.
        /// </summary>
        public async Task<State> ClockIn(string report, Job job, ServiceItem serviceItem,
                                         CustomFieldPairList customFieldData, Location location)
        {
            Logger.LogFunction();
            // Validation runs first, so invalid input throws before anything is synced or sent.
            ValidateClockInParams(report, job, serviceItem, customFieldData);

            // push any outstanding offline events back
            await OfflineEventsManager.Instance.SyncEventsAsync(1);
            await SendStoredLocationsAsync();

            State newState = null;
            Account account = AccountManager.Instance.CurrentAccount;
            if (account != null)
            {
                var request = new ClockInRequest();
                SetCommonClockParams(request, report, customFieldData, location);
                request.EmployeeGuid = account.EmployeeGuid;
                // A null job or service item sends a null Guid. Validation has already decided
                // whether that is allowed for this org.
                request.JobGuid = job?.Guid;
                request.ServiceItemGuid = serviceItem?.Guid;
                request.DeviceToken = NotificationHandler.Instance.Token;
                request.NotificationsEnabled = true;

                // Backend needs all geofences to compare the guid with any new ones created when we auto accept.
                List<Geofence> geos = LocationService.Instance.GetActiveGeofences(account);
                // All active geofences go with the request in the SDK shape. A conversion failure
                // throws before anything is sent.
                request.Geofences = ConvertGeofenceToSDK(geos);

                ClockInResponse response = null;
                // Order of fallback: try online first. On timeout or no internet, queue offline if
                // the org allows it, otherwise rethrow. When online calls are not allowed at all,
                // queue offline or throw OfflineUnavailable.
                if (OfflineEventsManager.Instance.IsOnlineOperationAllowed())
                {
                    try
                    {
                        Logger.LogInfo("[API.ClockIn - Request]");
                        response = await API.ClockIn(request);
                        Logger.LogInfo("[API.ClockIn - Response]");
                        // HandleResponse runs only after a successful online call. Offline
                        // responses skip the upgrade, version and unread checks.
                        HandleResponse(response);
                    }
                    catch (TimeoutException)
                    {
                        // A timeout falls back to the offline queue only when the org has offline
                        // clocking enabled; otherwise the original exception is rethrown. The
                        // InternetUnavailableException branch below applies the same rule.
                        if (account.OrgCon.IsOfflineClockEnabled())
                        {
                            response = await OfflineEventsManager.Instance.ClockIn(account, request);
                        }
                        else
                        {
                            throw;
                        }
                    }
                    catch (InternetUnavailableException)
                    {
                        if (account.OrgCon.IsOfflineClockEnabled())
                        {
                            response = await OfflineEventsManager.Instance.ClockIn(account, request);
                        }
                        else
                        {
                            throw;
                        }
                    }
                    catch (APIException)
                    {
                        // A failure here is a good indicator that something went wrong in the underlying org.
                        // Go ahead and try to refresh again before passing the error on.
                        await RefreshOrgConAsync(false);
                        throw;
                    }
                }
                else if (account.OrgCon.IsOfflineClockEnabled())
                {
                    response = await OfflineEventsManager.Instance.ClockIn(account, request);
                }
                else
                {
                    throw new APIException(APIException.ExceptionCode.OfflineUnavailable, Localization.get("OFFLINE_NOT_ENABLED"));
                }

                // The state comes from whichever path produced the response, so an offline clock
                // in updates and saves the account the same way an online one does.
                newState = response.State;
                account.UpdateClockState(newState);
                AccountManager.Instance.Save();

                // This will be wiped out on clock out if location settings is not always on, but if it is, this
                // guarantees we we actually log the control points.
                if (location != null)
                {
                    LocationDatabase.SaveShiftLocation(location);
                }
            }

            return newState;
        }

        /// <summary>
        /// Clocks out the current account with validation on and no caller flags. GeofenceWarning
        /// can still add its flag inside ClockOutGeneric.
        /// </summary>
        public async Task<State> ClockOut(string report, CustomFieldPairList customFieldData, Location location)
        {
            return await ClockOutGeneric(AccountManager.Instance.CurrentAccount, false,
                report, customFieldData, location, 0);
        }

        /// <summary>
        /// Shared clock out for the UI (validated, current account) and the geofence handler
        /// (unvalidated, the notification's account). It mirrors ClockIn's sequence, adding flags
        /// and the token override. After the new state is saved, it clears stored shift locations
        /// and the account's geofences.
        /// </summary>
        private async Task<State> ClockOutGeneric(Account account, bool skipValidation, string report, CustomFieldPairList customFieldData,
                                                  Location location, int flags)
        {
            Logger.LogFunction();
            if (!skipValidation)
            {
                ValidateClockOutParams(report, customFieldData);
            }                       

            // push any outstanding offline events back
            await OfflineEventsManager.Instance.SyncEventsAsync(1);
            await SendStoredLocationsAsync();

            State newState = null;
            if (account != null)
            {
                var request = new ClockOutRequest();
                SetCommonClockParams(request, report, customFieldData, location);
                // A geofence clock out can be for an account other than the current one.
                request.AuthToken = account.AuthToken;
                request.Domain = account.OrgCon.Domain;
                // flags replaces whatever the request held; the geofence warning bit is ORed in
                // after this.
                request.Flags = flags;

                if (account.GeofenceWarning == true)
                {
                    // Flags_geofenceWarning is ORed in on top of the caller's flags, so a geofence clock out after
                    // an earlier failed attempt sends 32768 | 65536 = 98304.
                    request.Flags |= BaseClockRequest.Flags_geofenceWarning;
                }
                request.EmployeeGuid = account.EmployeeGuid;

                ClockOutResponse response = null;
                if (OfflineEventsManager.Instance.IsOnlineOperationAllowed())
                {
                    try
                    {
                        Logger.LogInfo("[API.ClockOut - Request]");
                        response = await API.ClockOut(request);
                        Logger.LogInfo("[API.ClockOut - Response]");
                        HandleResponse(response);
                    }
                    catch (TimeoutException)
                    {
                        if (account.OrgCon.IsOfflineClockEnabled())
                        {
                            response = await OfflineEventsManager.Instance.ClockOut(account, request);
                        }
                        else
                        {
                            throw;
                        }
                    }
                    catch (InternetUnavailableException)
                    {
                        if (account.OrgCon.IsOfflineClockEnabled())
                        {
                            response = await OfflineEventsManager.Instance.ClockOut(account, request);
                        }
                        else
                        {
                            throw;
                        }
                    }
                    catch (APIException)
                    {
                        // Dropping the update would be really bad here since if we can't clock out it's a good indicator
                        // that something got really wrong in the underlying org. Go ahead and try to refresh again.
                        await RefreshOrgConAsync(false);
                        throw;
                    }
                }
                else if (account.OrgCon.IsOfflineClockEnabled())
                {
                    response = await OfflineEventsManager.Instance.ClockOut(account, request);
                }
                else
                {
                    throw new APIException(APIException.ExceptionCode.OfflineUnavailable, Localization.get("OFFLINE_NOT_ENABLED"));
                }

                // Clearing shift locations and geofences happens only after the state is saved.
                // Any path above that throws leaves both in place.
                newState = response.State;
                account.UpdateClockState(newState);
                AccountManager.Instance.Save();

                // Nuke this here so that next will be next.
                LocationDatabase.DeleteAllShiftLocations();

                LocationService.Instance.SetGeofences(account, null);
            }

            return newState;
        }
        #endregion ClockIn

        #region TimeCollector

        /// <summary>
        /// Fetches clock states for every employee the current user can see. Online results update
        /// the account's cached employee states, including the user's own. Offline, the same list
        /// shape is built from cached groups, and an empty list is returned when no account is
        /// signed in.
        /// </summary>
        public async Task<List<GroupStatusResponseItem>> GetAllGroupStatus()
        {
            Logger.LogFunction();

            List<GroupStatusResponseItem> groupStatus = new List<GroupStatusResponseItem>();
            Account account = AccountManager.Instance.CurrentAccount;
            if (account != null)
            {
                if (OfflineEventsManager.Instance.IsOnlineOperationAllowed())
                {
                    Logger.LogInfo("Getting ALL group status from server");

                    var request = new GroupStatusRequest();
                    request.AuthToken = account.AuthToken;
                    request.Domain = account.OrgCon.Domain;

                    Logger.LogInfo("[API.GetAllGroupStatus - Request]");
                    var response = await API.GetAllGroupStatus(request);
                    Logger.LogInfo("[API.GetAllGroupStatus - Response]");

                    groupStatus = response.GroupStatus;
                    // Employees are split by state. Clocked-in entries keep their root Guid for
                    // the account's clock-in update, and every other state counts as clocked out.
                    var clockedInEmployees = new List<KeyValuePair<Guid, Guid?>>();
                    var clockedOutEmployeeGuids = new List<Guid>();
                    foreach (var res in groupStatus)
                    {
                        if (res.ClockState == ClockState.ClockedIn)
                        {
                            clockedInEmployees.Add(new KeyValuePair<Guid, Guid?>(res.EmployeeGuid, res.RootGuid));
                        }
                        else
                        {
                            clockedOutEmployeeGuids.Add(res.EmployeeGuid);
                        }

                        // The signed-in user's own entry also updates OrgCon.Employee.ClockState,
                        // keeping the personal clock state in step with the group view.
                        if (account.EmployeeGuid == res.EmployeeGuid)
                        {
                            account.OrgCon.Employee.ClockState = res.ClockState;
                        }
                    }

                    account.UpdateEmployeesClockOutState(clockedOutEmployeeGuids);
                    account.UpdateEmployeesClockInState(clockedInEmployees);
                    AccountManager.Instance.Save();

                    // HandleResponse runs after the save, so a version mismatch starts its
                    // background refresh with the group states already saved.
                    HandleResponse(response);
                }
                else
                {
                    groupStatus = GetOfflineGroupStatus(null);
                }
            }

            return groupStatus;
        }

        /// <summary>
        /// Same as GetAllGroupStatus, but the online request and the offline fallback are both
        /// scoped by groupGuid.
        /// </summary>
        public async Task<List<GroupStatusResponseItem>> GetGroupStatus(Guid? groupGuid)
        {
            Logger.LogFunction();

            List<GroupStatusResponseItem> groupStatus = new List<GroupStatusResponseItem>();
            Account account = AccountManager.Instance.CurrentAccount;
            if (account != null)
            {
                if (OfflineEventsManager.Instance.IsOnlineOperationAllowed())
                {
                    Logger.LogInfo("Getting group status from server");

                    var request = new GroupStatusRequest();
                    request.AuthToken = account.AuthToken;
                    request.Domain = account.OrgCon.Domain;
                    // A null groupGuid leaves GroupGuid at its default value. Offline, null means
                    // every managed group.
                    if (groupGuid != null)
                    {
                        request.GroupGuid = groupGuid.Value;
                    }

                    Logger.LogInfo("[API.GetGroupStatus - Request]");
                    var response = await API.GetGroupStatus(request);
                    Logger.LogInfo("[API.GetGroupStatus - Response]");

                    groupStatus = response.GroupStatus;

                    var clockedInEmployees = new List<KeyValuePair<Guid, Guid?>>();
                    var clockedOutEmployeeGuids = new List<Guid>();
                    foreach (var res in groupStatus)
                    {
                        if (res.ClockState == ClockState.ClockedIn)
                        {
                            clockedInEmployees.Add(new KeyValuePair<Guid, Guid?>(res.EmployeeGuid, res.RootGuid));
                        }
                        else
                        {
                            clockedOutEmployeeGuids.Add(res.EmployeeGuid);
                        }

                        if (account.EmployeeGuid == res.EmployeeGuid)
                        {
                            account.OrgCon.Employee.ClockState = res.ClockState;
                        }
                    }

                    account.UpdateEmployeesClockOutState(clockedOutEmployeeGuids);
                    account.UpdateEmployeesClockInState(clockedInEmployees);
                    AccountManager.Instance.Save();

                    HandleResponse(response);
                }
                else
                {
                    groupStatus = GetOfflineGroupStatus(groupGuid);
                }
            }

            return groupStatus;
        }

        /// <summary>
        /// Refreshes only the given account's own clock state. It checks raw internet availability
        /// rather than IsOnlineOperationAllowed, and it swallows timeouts and no-internet errors.
        /// Other exceptions reach the caller, and OnResumeNotified logs them.
        /// </summary>
        public async Task GetEmployeeClockStatusAsync(Account account)
        {
            if ((account != null) &&
                (OfflineEventsManager.Instance.InternetAvailable))
            {
                var request = new EmployeeClockStatusRequest();
                request.AuthToken = account.AuthToken;
                request.Domain = account.OrgCon.Domain;
                request.EmployeeGuid = account.EmployeeGuid;

                try
                {
                    await OfflineEventsManager.Instance.SyncEventsAsync(1);
                    await SendStoredLocationsAsync();

                    Logger.LogInfo("[API.GetEmployeeClockStatus - Request]");
                    var response = await API.GetEmployeeClockStatus(request);
                    Logger.LogInfo("[API.GetEmployeeClockStatus - Response]");

                    // The account's own state is replaced first. Then the employee lists of
                    // AccountManager's current account get this employee's entry; when the call
                    // comes from OnResumeNotified, that is the same account.
                    account.UpdateOrgConCurrentState(response.State);
                    if (response.State.ClockState == ClockState.ClockedIn)
                    {
                        var clockedInEmployees = new List<KeyValuePair<Guid, Guid?>>();
                        clockedInEmployees.Add(new KeyValuePair<Guid, Guid?>(account.EmployeeGuid, response.State.RootGuid));
                        AccountManager.Instance.CurrentAccount.UpdateEmployeesClockInState(clockedInEmployees);
                    }
                    else
                    {
                        var clockedOutEmployeeGuids = new List<Guid>();
                        clockedOutEmployeeGuids.Add(account.EmployeeGuid);
                        AccountManager.Instance.CurrentAccount.UpdateEmployeesClockOutState(clockedOutEmployeeGuids);
                    }

                    AccountManager.Instance.Save();

                    HandleResponse(response);

                    NotificationCenter.Send(NorriNoService.ClockStatusRefreshCompleteNotification);
                }
                catch (InternetUnavailableException)
                {
                    // no net, nothing to do here ...
                }
                catch (TimeoutException)
                {
                    // timeout, nothing to do here ...
                }

            }
            else
            {
                Logger.LogInfo("GetEmployeeClockStatusAsync: No account to refresh or no internet available.");
            }
        }

        /// <summary>
        /// Builds a group status list from cached data alone, so states are only as fresh as the
        /// last sync. With a groupGuid only that group contributes; with null every managed group
        /// does.
        /// </summary>
        public List<GroupStatusResponseItem> GetOfflineGroupStatus(Guid? groupGuid)
        {
            Logger.LogFunction();
            var groupStatus = new List<GroupStatusResponseItem>();

            Account account = AccountManager.Instance.CurrentAccount;
            if (account != null)
            {
                // Managed groups is the root of all trees in the company, directly the client side of db->API->db group table.
                // A group guid keeps the status to that group's employees; each employee is listed once.
                foreach (var g in account.OrgCon.ManagedGroups)
                {
                    // A groupGuid that matches no managed group yields an empty list.
                    if (groupGuid.HasValue && g.Guid != groupGuid.Value)
                        continue;
                    foreach (var e in g.Employees)
                    {
                        // An employee in several groups is listed once, with the data from the
                        // first group seen. The check scans the list each time, so the cost grows
                        // with the square of the employee count.
                        if (groupStatus.Exists(s => s.EmployeeGuid == e.Guid))
                            continue;
                        var item = new GroupStatusResponseItem() { EmployeeGuid = e.Guid, ClockState = e.ClockState };
                        if (e.IsClockedIn())
                        {
                            item.RootId = 0; // We're offline, and we can't avoid this so just set it to something,
                                             // UI code should check the guid above to make sure we're sane here.
                            item.RootGuid = account.GetLocalClockEventRootGuid(e.Guid);
                        }
                        groupStatus.Add(item);
                    }
                }
            }
            return groupStatus;
        }

        /// <summary>
        /// Clocks in a list of employees at once and returns how many the response marks as clocked
        /// in. Validation, offline flushing and the choice between online and queued mirror
        /// ClockIn. The count can be lower than employeeGuids.Count when some employees are
        /// refused.
        /// </summary>
        public async Task<int> GroupClockIn(List<Guid> employeeGuids, string report, Job job, ServiceItem serviceItem,
                                            CustomFieldPairList customFieldData, Location location)
        {
            Logger.LogFunction();
            int numClockedIn = 0;
            var employeeStatus = new List<KeyValuePair<Guid, Guid?>>();
            ValidateClockInParams(report, job, serviceItem, customFieldData);

            // push any outstanding offline events back
            await OfflineEventsManager.Instance.SyncEventsAsync(1);

            // push any location requests back
            await SendStoredLocationsAsync();

            Account account = AccountManager.Instance.CurrentAccount;
            if (account != null)
            {
                var request = new GroupClockInRequest();
                SetCommonClockParams(request, report, customFieldData, location);
                request.EmployeeGuids = employeeGuids;
                request.JobGuid = job?.Guid;
                request.ServiceItemGuid = serviceItem?.Guid;
                request.DeviceToken = NotificationHandler.Instance.Token;
                request.NotificationsEnabled = true;

                // Backend needs all geofences to compare the guid with any new ones created when we auto accept.
                List<Geofence> geos = LocationService.Instance.GetActiveGeofences(account);
                request.Geofences = ConvertGeofenceToSDK(geos);


                GroupClockInResponse response = null;
                if (OfflineEventsManager.Instance.IsOnlineOperationAllowed())
                {
                    try
                    {
                        Logger.LogInfo("[API.GroupClockIn - Request]");
                        response = await API.GroupClockIn(request);
                        Logger.LogInfo("[API.GroupClockIn - Response]");
                        HandleResponse(response);
                    }
                    catch (TimeoutException)
                    {
                        if (account.OrgCon.IsOfflineClockEnabled())
                        {
                            response = await OfflineEventsManager.Instance.GroupClockIn(account, request);
                        }
                        else
                        {
                            throw;
                        }
                    }
                    catch (InternetUnavailableException)
                    {
                        if (account.OrgCon.IsOfflineClockEnabled())
                        {
                            response = await OfflineEventsManager.Instance.GroupClockIn(account, request);
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                else if (account.OrgCon.IsOfflineClockEnabled())
                {
                    response = await OfflineEventsManager.Instance.GroupClockIn(account, request);
                } 
                else
                {
                    throw new APIException(APIException.ExceptionCode.OfflineUnavailable, Localization.get("OFFLINE_NOT_ENABLED"));
                }

                // Gather all the employees that clocked in, save that off into the database.
                foreach (var i in response.ClockedIn)
                {
                    // Entries with ClockedIn false are skipped, so they neither count nor change
                    // local state.
                    if (i.ClockedIn)
                    {
                        numClockedIn++;
                        employeeStatus.Add(new KeyValuePair<Guid, Guid?>(i.EmployeeGuid, i.RootGuid));

                        // Update me.
                        if (i.EmployeeGuid.Equals(account.EmployeeGuid))
                        {
                            // The user's own state is assembled from the request's job and service
                            // item and the item's root ids. ClockInTime is the device's current
                            // UTC time.
                            State newState = new State() {
                                CurrentJobGuid = request.JobGuid,
                                CurrentServiceItemGuid = request.ServiceItemGuid,
                                ClockInTime = DateTimeOffset.UtcNow, // This isn't technically correct, see comment in OfflineEventsManager.ClockIn, but close enough
                                RootId = i.RootId,
                                RootGuid = i.RootGuid,
                                ClockState = ClockState.ClockedIn
                            };
                            account.UpdateClockState(newState);
                        }
                    }
                }
                // All successful employees are applied in one call on the current account, the
                // account the request was built from.
                AccountManager.Instance.CurrentAccount.UpdateEmployeesClockInState(employeeStatus);
                AccountManager.Instance.Save();

                // Geofences are cleared after every group clock in, whether or not the user was in
                // the list.
                LocationService.Instance.SetGeofences(account, null);
            }

            return numClockedIn;
        }


        #endregion TimeCollector

        #region Supervisor

        /// <summary>
        /// Clocks out a list of employees and returns how many the response marks as clocked out.
        /// flags goes straight onto the request; unlike ClockOutGeneric, no geofence warning bit is
        /// added.
        /// </summary>
        public async Task<int> GroupClockOut(List<Guid> employeeGuids, string report, CustomFieldPairList customFieldData, Location location, int flags)
        {
            Logger.LogFunction();

            int numClockedOut = 0;
            List<Guid> employeeStatus = new List<Guid>();
            ValidateClockOutParams(report, customFieldData);

            // push any outstanding offline events back
            await OfflineEventsManager.Instance.SyncEventsAsync(1);

            // push any location events back
            await SendStoredLocationsAsync();

            Account account = AccountManager.Instance.CurrentAccount;
            if (account != null)
            {
                var request = new GroupClockOutRequest();
                SetCommonClockParams(request, report, customFieldData, location);
                request.EmployeeGuids = employeeGuids;
                request.Flags = flags;

                GroupClockOutResponse response = null;
                if (OfflineEventsManager.Instance.IsOnlineOperationAllowed())
                {
                    try
                    {
                        Logger.LogInfo("[API.GroupClockOut - Request]");
                        response = await API.GroupClockOut(request);
                        Logger.LogInfo("[API.GroupClockOut - Response]");
                        HandleResponse(response);
                    }
                    catch (TimeoutException)
                    {
                        if (account.OrgCon.IsOfflineClockEnabled())
                        {
                            response = await OfflineEventsManager.Instance.GroupClockOut(account, request);
                        }
                        else
                        {
                            throw;
                        }
                    }
                    catch (InternetUnavailableException)
                    {
                        if (account.OrgCon.IsOfflineClockEnabled())
                        {
                            response = await OfflineEventsManager.Instance.GroupClockOut(account, request);
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                else if (account.OrgCon.IsOfflineClockEnabled())
                {
                    response = await OfflineEventsManager.Instance.GroupClockOut(account, request);
                }
                else
                {
                    throw new APIException(APIException.ExceptionCode.OfflineUnavailable, Localization.get("OFFLINE_NOT_ENABLED"));
                }
                
                foreach (var i in response.ClockedOut)
                {
                    if (i.ClockedOut)
                    {
                        numClockedOut++;
                        employeeStatus.Add(i.EmployeeGuid);
                        
                        // When the user is among those clocked out, the new State sets only
                        // ClockState and leaves its other fields at their defaults, and the user's
                        // geofences are cleared.
                        if (i.EmployeeGuid.Equals(account.EmployeeGuid))
                        {
                            State newState = new State()
                            {
                                ClockState = ClockState.ClockedOut,
                            };
                            account.UpdateClockState(newState);
                            LocationService.Instance.SetGeofences(account, null);
                        }
                    }
                }
                AccountManager.Instance.CurrentAccount.UpdateEmployeesClockOutState(employeeStatus);
                AccountManager.Instance.Save();
            }
            return numClockedOut;
        }
        #endregion Supervisor


        #region Feedback
        /// <summary>
        /// Sends feedback, optionally with stored log entries, with or without a signed-in account.
        /// With no account, the request carries only the message and any logs.
        /// </summary>
        public async Task SendFeedback(string message, bool includeLogs)
        {
            Logger.LogFunction();

            Account account = AccountManager.Instance.CurrentAccount;
            var request = new SendFeedbackRequest();
            if (account != null)
            {
                request.AuthToken = account.AuthToken;
                request.Domain = account.OrgCon.Domain;
                request.EmployeeGuid = account.EmployeeGuid;
            }
            request.Message = message;

            int lastDbId = 0;
            if (includeLogs)
            {
                // lastDbId is captured together with the logs and later passed to DeleteLogs, so
                // the delete is tied to this batch.
                List<LogEntry> logs = LogDatabase.GetLogs(out lastDbId);
                if (logs.Count > 0)
                {
                    request.Logs = logs;
                }
            }

            Logger.LogInfo("[API.SendFeedback - Request]");
            var response = await API.SendFeedback(request);
            Logger.LogInfo("[API.SendFeedback - Response]");

            if (includeLogs)
            {
                // Logs are deleted only after the API call returns; if the call throws, the stored
                // logs remain for a later attempt. When includeLogs is true and no logs existed,
                // DeleteLogs still runs with the id that GetLogs returned.
                LogDatabase.DeleteLogs(lastDbId);
            }
        }

        #endregion Feedback



        #region Offline Handling
        /// <summary>
        /// Uploads queued offline events in one batch and returns a map from each database event id
        /// to its error message. Successful events are deleted from the database, and failed ones
        /// stay queued with their error in the map. A null account or an empty list returns an
        /// empty map without any call.
        /// </summary>
        public async Task<Dictionary<long, string>> SendOfflineEvents(Account account, List<ProcessedOfflineEvent> events, int retries)
        {
            Logger.LogFunction();

            // The map is returned even when the call fails with an APIException, so callers get
            // errors per event rather than that exception.
            var errorDict = new Dictionary<long, string>();
            // Should never primarily go directly through here, if the queue is empty just bail out.
            if (account != null && events.Count > 0)
            {
                // Give each event a unique number so it can be matched back to multiple responses on the server.
                for (var i = 0; i < events.Count; i++)
                {
                    // Indexes are reassigned on every call, so UniqueId always equals the event's
                    // current position in this list.
                    events[i].UniqueId = i;
                }
                var request = new AddOfflineEventsRequest();
                request.AuthToken = account.AuthToken;
                request.Domain = account.OrgCon.Domain;
                request.OfflineEvents.AddRange(events);
                request.Retries = retries;
                try
                {
                    // Object creation within this block guarantees we don't corrupt the db on the creation
                    // of the request object.
                    var dbIdsToDelete = new List<long>();
                    Logger.LogInfo("[API.AddOfflineEvents - Request]");
                    var response = await API.AddOfflineEvents(request);
                    Logger.LogInfo("[API.AddOfflineEvents - Response]");
                    foreach (var r in response.Results)
                    {
                        // Reverse lookup the first offline event in an offline event batch.
                        // The server echoes back the index assigned above, so r.UniqueId is a
                        // position in this events list; a result for an index outside 0..Count-1
                        // throws ArgumentOutOfRangeException, which the APIException handler below
                        // does not catch.
                        ProcessedOfflineEvent evt = events[r.UniqueId];

                        // A result with no error marks every database id in that processed event
                        // for deletion.
                        if (string.IsNullOrEmpty(r.Error))
                        {
                            dbIdsToDelete.AddRange(evt.GetEventUniqueIds());
                        }
                        else // Handle error in batch
                        {
                            // Copy the error for all events in the batch.
                            foreach (var eventUniqueId in evt.GetEventUniqueIds())
                            {
                                // Example: with three events numbered 0, 1 and 2, a result with
                                // UniqueId 1 and error E maps every database id from events[1] to
                                // E, and those rows stay queued.
                                errorDict[eventUniqueId] = r.Error;
                            }
                        }
                    }

                    // Send back a list of events that were processed so they can be removed.
                    OfflineEventDatabase.DeleteEvents(dbIdsToDelete);
                    // Only the successful rows are deleted before the badge count is refreshed;
                    // failed rows remain and will be sent again.
                    OfflineEventsManager.Instance.UpdateBadge();

                }
                catch (APIException ex)
                {
                    Logger.LogError("Exception encountered when sending offline events");
                    Logger.LogException(ex);
                    // If we have some sort of problem, dump in the same message to them all, some are more individual
                    for (var i = 0; i < events.Count; i++)
                    {
                        // An APIException for the whole call gives every event the exception's
                        // message, and no rows are deleted.
                        foreach (var eventUniqueId in events[i].GetEventUniqueIds())
                        {
                            errorDict[eventUniqueId] = ex.Message;
                        }
                    }
                }
            }
            return errorDict;
        }

        /// <summary>
        /// Sends a raw telemetry JSON array under an idempotency key and tells the caller whether
        /// it may drop the packet. It returns true on success or on a replayed key and false on any
        /// other API error. account must not be null.
        /// </summary>
        public async Task<bool> SendAppTelemetryEvents(Account account, string idempotentKey, string reqBody)
        {
            LogAppTelemetryRequest request = new LogAppTelemetryRequest();
            request.AuthToken = account.AuthToken;
            request.Domain = account.OrgCon.Domain;
            /* we don't need to be parsing this in, we can literally just send it as a raw json object but this makes
               the serialization functions work. */
            request.events = JArray.Parse(reqBody);
            // JArray.Parse runs before this try, so a body that is not a JSON array throws out of
            // the method instead of returning false.
            try
            {
                Logger.LogInfo("[API.SyncAppTelemetryEvents - Request]");
                var response = await API.SyncAppTelemetryEvents(idempotentKey, request);
                Logger.LogInfo("[API.SyncAppTelemetryEvents - Response - success]");
                return (true);
            }
            catch (APIException apiEx)
            {
                Logger.LogError("API Exception encountered when sending app telemetry events");
                Logger.LogException(apiEx);
                // A replayed idempotent request means the server already received this key, so
                // returning true lets the caller discard the packet instead of retrying it again
                // and again.
                if (apiEx.idempotentReplay)
                {
                    Logger.LogError("Dropping app telemetry packet due to replayed idempotent request that was an error, body: {0}", reqBody);
                    return (true);
                }
                return (false);
            }
        }

        /// <summary>
        /// Syncs offline clock events under an idempotency key, then applies the employee states
        /// the server returns to the account. It returns true on success or replay. It returns
        /// false when the response has a Code or the call throws any other APIException.
        /// </summary>
        public async Task<bool> SendOfflineClockEvents(Account account, string idempotentKey, List<OfflineClockEvent> offlineClockEvents)
        {
            Logger.LogFunction();
            var request = new SyncOfflineClockEventsRequest();
            request.AuthToken = account.AuthToken;
            request.Domain = account.OrgCon.Domain;
            request.events = offlineClockEvents;
            try
            {
                Logger.LogInfo("[API.AddOfflineEvents - Request]");
                var response = await API.SyncOfflineClockEvents(idempotentKey, request);
                Logger.LogInfo("[API.AddOfflineEvents - Response]");
                // update status from offline sync
                var employeesClockingIn = new List<KeyValuePair<Guid, Guid?>>();
                var employeesClockingOut = new List<Guid>();
                // Each status goes to the clocked-in or clocked-out list, as in the group status
                // methods, and both lists are applied together after the loop.
                foreach (var status in response.Payload.EmployeeStatusList)
                {
                    // Update the local employee state for this function
                    if (status.ClockState == ClockState.ClockedIn)
                    {
                        employeesClockingIn.Add(new KeyValuePair<Guid, Guid?>(status.EmployeeGuid, status.RootGuid));
                    }
                    else
                    {
                        employeesClockingOut.Add(status.EmployeeGuid);
                    }

                    // If this is the current user, sync up.
                    if (account.EmployeeGuid == status.EmployeeGuid)
                    {
                        // For the user's own status, the full State is rebuilt from the server
                        // data, including clock-in time and the current job and service item.
                        account.UpdateClockState(new State()
                        {
                            ClockState = status.ClockState,
                            RootGuid = status.RootGuid,
                            ClockInTime = status.ClockInTime,
                            CurrentJobGuid = status.JobGuid,
                            CurrentServiceItemGuid = status.ServiceItemGuid
                        });
                    }
                }
                // Update all employees at once
                account.UpdateEmployeesClockOutState(employeesClockingOut);
                account.UpdateEmployeesClockInState(employeesClockingIn);
                AccountManager.Instance.Save();

                // A payload error is shown to the user but does not change the return value on its
                // own; only response.Code decides that.
                if (response.Payload.Error != null)
                {
                    Logger.LogError("Error in API.SyncOfflineClockEvents");
                    Logger.LogError(response.Payload.Error);
                    NotificationCenter.Send<AlertNotification>("Alert", new AlertNotification
                    {
                        Title = "Error with Offline Sync",
                        Message = response.Payload.Error
                    });
                }

                // A non-null Code returns false even though the state updates above have already
                // been saved.
                if (response.Code != null)
                {
                    Logger.LogError("SendOfflineClockEvents Error:" + response.Code);
                    Logger.LogError("SendOfflineClockEvents Error Message:" + response.Message);
                    return false;
                }

                return true;
            }
            catch (APIException ex)
            {
                Logger.LogError("Exception encountered when sending offline events");
                Logger.LogException(ex);
                if (ex.idempotentReplay)
                {
                    Logger.LogError("Dropping  offline events sync packet due to replayed idempotent request that was an error");
                    return true; //The event was already sent previously so we need to update the state from here. If this doesn't return true, then we would re-send events indefinitely.
                }
                // Failures that are not replays are broadcast on the Error channel and return
                // false, leaving the events for a later retry.
                NotificationCenter.Send<Exception>("Error", ex);
                return false;
            }
        }
        #endregion Offline Handling

        #region Notifications

        /// <summary>
        /// Registers a push registration id for the account. The platform type sent is the client
        /// platform string that SetApiParams stored on the API client.
        /// </summary>
        public async Task RegisterForNotifications(Account currentAccount, string registrationId, bool pushNotificationsAllowed)
        {
            var request = new NotificationsRegisterRequest();
            request.AuthToken = currentAccount.AuthToken;
            request.Domain = currentAccount.OrgCon.Domain;
            request.PlatformType = _vcApi.ClientPlatform;
            request.RegistrationId = registrationId;
            if (pushNotificationsAllowed)
            {
                request.PushNotificationsAllowed = NotificationsRegisterRequest.PushNotificationsAllowedType.Yes;
            }
            else
            {
                request.PushNotificationsAllowed = NotificationsRegisterRequest.PushNotificationsAllowedType.No;
            }

            Logger.LogInfo("[API.RegisterForNotifications - Request]");
            var response = await API.RegisterForNotifications(request);
            Logger.LogInfo("[API.RegisterForNotifications - Response]");
        }


        /// <summary>
        /// Removes a registration id for the given account; errors from the API call propagate to
        /// the caller.
        /// </summary>
        public async Task UnregisterForNotifications(Account account, string registrationId)
        {
            Logger.LogFunction();

            var request = new NotificationsUnregisterRequest();
            request.AuthToken = account.AuthToken;
            request.Domain = account.OrgCon.Domain;
            request.RegistrationId = registrationId;

            Logger.LogInfo("[API.UnregisterForNotifications - Request]");
            var response = await API.UnregisterForNotifications(request);
            Logger.LogInfo("[API.UnregisterForNotifications - Response]");
        }

        #endregion Notifications

        #region Locations

        /// <summary>
        /// Sends all stored location points to every account that is clocked in and allows
        /// continuous tracking, then deletes them if at least one account handled them. With no
        /// eligible account, or when every attempt times out or finds no internet, the points stay
        /// stored for the next call.
        /// </summary>
        public async Task SendStoredLocationsAsync()
        {
            Logger.LogFunction();

            int lastDbId = 0;
            // lastDbId is captured together with the read and later passed to DeleteLocations, so
            // the delete is tied to this batch.
            List<Location> locations = LocationDatabase.GetLocations(out lastDbId);
            if (locations.Count > 0)
            {
                List<Account> accounts = AccountManager.Instance.GetAccountsList();
                List<Account> accountsToUpdate = new List<Account>();
                foreach (var a in accounts)
                {
                    // Eligibility is checked across all accounts, not just the current one, so
                    // each organization where the user is clocked in and tracking is allowed
                    // receives the positions.
                    if (a.IsContinuousTrackingAllowed() &&
                        a.OrgCon.CurrentState.IsClockedIn())
                    {
                        accountsToUpdate.Add(a);
                    }
                }

                bool locationsHandled = false;
                foreach (var account in accountsToUpdate)
                {
                    var request = new UpdatePositionRequest();
                    request.AuthToken = account.AuthToken;
                    request.Domain = account.OrgCon.Domain;
                    request.EmployeeGuid = account.EmployeeGuid;
                    request.Locations = locations;

                    if (OfflineEventsManager.Instance.IsOnlineOperationAllowed())
                    {
                        try
                        {
                            Logger.LogInfo("[API.UpdatePosition - Request]");
                            await API.UpdatePosition(request);
                            Logger.LogInfo("[API.UpdatePosition - Response]");
                            locationsHandled = true;
                        }
                        catch (TimeoutException)
                        {
                            Logger.LogInfo("[API.UpdatePosition - Timed Out]");
                            continue;
                        }
                        catch (InternetUnavailableException)
                        {
                            Logger.LogInfo("[API.UpdatePosition - Internet Unavailable]");
                            continue;
                        }
                        catch (APIException apiEx)
                        {
                            // A NotClockedIn answer marks the account clocked out locally and
                            // saves it, and the points count as handled.
                            if (apiEx.Code == APIException.ExceptionCode.FailedCallingProcedure &&
                                apiEx.Message == "NotClockedIn")
                            {
                                State state = new State();
                                state.ClockState = ClockState.ClockedOut;
                                account.UpdateClockState(state);
                                AccountManager.Instance.Save();
                                locationsHandled = true;
                            }
                            else
                            {
                                // Any other API error is logged and still counts as handled, while
                                // a timeout or missing internet leaves the flag unchanged.
                                Logger.LogException(apiEx);
                                locationsHandled = true;
                                continue;
                            }
                        }
                    }
                    else if (account.OrgCon.IsOfflineClockEnabled())
                    {
                        await OfflineEventsManager.Instance.UpdatePosition(account, request);
                        locationsHandled = true;
                    }
                }

                // Example: with two eligible accounts, a timeout for the first and success for the
                // second still deletes the batch, while timeouts for both keep it.
                if (locationsHandled)
                {
                    LocationDatabase.DeleteLocations(lastDbId);
                }
            }
        }

        /// <summary>
        /// Reports a location lookup result for a specific clock event and GPS id. It sets no auth
        /// token or domain and does not depend on the current account.
        /// </summary>
        public async Task
            UpdateLookupPosition(Guid customerGuid, Guid employeeGuid, int clockEventId, int gpsId,
                                 UpdateLookupPositionRequest.GpsStatus status,
                                 Location location)
        {
            Logger.LogFunction();

            var request = new UpdateLookupPositionRequest();
            request.CustomerGuid = customerGuid;
            request.EmployeeGuid = employeeGuid;
            request.ClockEventId = clockEventId;
            request.GpsId = gpsId;
            request.Status = status;
            request.Location = location;

            Logger.LogInfo("[API.UpdateLookupPosition - Request]");
            await API.UpdateLookupPosition(request);
            Logger.LogInfo("[API.UpdateLookupPosition - Response]");
        }
        #endregion Locations

        #region Clock Events

        /// <summary>
        /// Fetches the current employee's clock events for the start to end window, asking the
        /// server to calculate overtime and apply scheduled deductions. Returns an empty list when
        /// no account is signed in.
        /// </summary>
        public async Task<List<ClockEvent>> GetClockEvents(DateTimeOffset start, DateTimeOffset end)
        {
            Logger.LogFunction();

            List<ClockEvent> clockEvents = new List<ClockEvent>();
            Account account = AccountManager.Instance.CurrentAccount;
            if (account != null)
            {
                var request = new ClockEventsRequest();
                request.AuthToken = account.AuthToken;
                request.Domain = account.OrgCon.Domain;
                request.SearchPeriod.Start = start;
                request.SearchPeriod.End = end;
                request.SearchPeriod.SearchType = ClockEventsRequest.ClockEventSearchType.Overlaps;
                request.CalculateOvertime = true;
                request.ApplyScheduledDeductions = true;
                request.EmployeeFilter.Add(account.EmployeeGuid); // Always the current employee

                Logger.LogInfo("[API.GetClockEvents - Request]");
                var response = await API.GetClockEvents(request);
                Logger.LogInfo("[API.GetClockEvents - Response]");

                HandleResponse(response);

                clockEvents = response.ClockEvents;
            }                                                                               
            return clockEvents;
        }

        /// <summary>
        /// Creates the given events on the server and returns the events from its response. With no
        /// account, the empty list is returned without any call.
        /// </summary>
        public async Task<List<ClockEvent>> CreateClockEvents(List<ClockEvent> list)
        {
            Logger.LogFunction();

            List<ClockEvent> clockEvents = new List<ClockEvent>();
            Account account = AccountManager.Instance.CurrentAccount;
            if (account != null)
            {
                var request = new CreateClockEventsRequest();
                request.AuthToken = account.AuthToken;
                request.Domain = account.OrgCon.Domain;
                request.ClockEvents.AddRange(list);

                Logger.LogInfo("[API.CreateClockEvents - Request]");
                var response = await API.CreateClockEvents(request);
                Logger.LogInfo("[API.CreateClockEvents - Response]");

                HandleResponse(response);

                clockEvents = response.ClockEvents;
            }
            return clockEvents;
        }

        /// <summary>
        /// Works like CreateClockEvents, but calls the edit endpoint.
        /// </summary>
        public async Task<List<ClockEvent>> EditClockEvents(List<ClockEvent> list)
        {
            Logger.LogFunction();

            List<ClockEvent> clockEvents = new List<ClockEvent>();
            Account account = AccountManager.Instance.CurrentAccount;
            if (account != null)
            {
                var request = new EditClockEventsRequest();
                request.AuthToken = account.AuthToken;
                request.Domain = account.OrgCon.Domain;
                request.ClockEvents.AddRange(list);

                Logger.LogInfo("[API.EditClockEvents - Request]");
                var response = await API.EditClockEvents(request);
                Logger.LogInfo("[API.EditClockEvents - Response]");

                HandleResponse(response);

                clockEvents = response.ClockEvents;
            }
            return clockEvents;
        }

        #endregion Clock Events

        #region UserNotifications

        /// <summary>
        /// Returns one page of the user's notifications. Online, the server page is merged with
        /// reads and deletes still pending locally, and a background task pushes those changes and
        /// marks the page as received. Offline, the cached list from the database is returned
        /// instead.
        /// </summary>
        public async Task<List<UserNotification>> GetUserNotifications(int page, int pageSize)
        {
            Logger.LogFunction();

            List<UserNotification> notifications = new List<UserNotification>();
            var account = AccountManager.Instance.CurrentAccount;
            if (account == null)
            {
                return notifications;
            }

            if (OfflineEventsManager.Instance.IsOnlineOperationAllowed())
            {
                var request = new NotificationQueryRequest();
                request.AuthToken = account.AuthToken;
                request.Domain = account.OrgCon.Domain;
                request.Count = pageSize;
                // page is zero-based: page 2 with pageSize 20 asks for 20 items starting at offset
                // 40.
                request.Offset = pageSize * page;

                Logger.LogInfo("[API.GetNotifications - Request]");
                var response = await API.GetNotifications(request);
                Logger.LogInfo("[API.GetNotifications - Response]");

                HandleResponse(response);
                notifications = response.UserNotification;

                // now merge in data from offline sync, offline is authoritative
                // get any notifications that we need to sync
                var offlineNotifications = UserNotificationDatabase.GetUserNotificationsThatNeedSync(account.EmployeeGuid);
                // Local pending changes win over the server copy: each matching Guid gets the
                // local read date and delete flag before the list is returned.
                foreach (var offNot in offlineNotifications)
                {
                    foreach (var not in notifications)
                    {
                        if (offNot.Guid == not.Guid)
                        {
                            not.ReadDate = offNot.ReadDate;
                            not.ToBeDeleted = offNot.ToBeDeleted;
                            break;
                        }
                    }
                }

                // for on the first page, start sending any deletes or reads that need to be sent over
                Task.Run(async () =>
                {
                    // Pending changes are pushed and the cache rewritten only when page 0 is
                    // loaded; received flags below are updated for every page. The task is not
                    // awaited, so the caller gets its list before any of this finishes.
                    if (page == 0)
                    {
                        foreach (var not in offlineNotifications)
                        {
                            if (not.ToBeDeleted)
                            {
                                // With doOffline false, each call tries the server first and
                                // stores the change locally for a later sync when online work is
                                // not allowed.
                                await DeleteNotification(not, false);
                            }
                            else
                            {
                                await SetNotificationReadFlag(not, false);
                            }
                        }

                        // Once we've done that update our local cache in the db
                        UserNotificationDatabase.SaveUserNotifications(account.EmployeeGuid, notifications);
                    }

                    // Update the received flag
                    var receivedUpdateList = new List<Guid>();
                    // Only notifications without a ReceivedDate go into the bulk update; if none
                    // qualify, no request is made.
                    foreach (var notification in notifications)
                    {
                        if (notification.ReceivedDate == null)
                        {
                            receivedUpdateList.Add(notification.Guid);
                        }
                    }

                    if (receivedUpdateList.Count == 0) return;

                    var receivedRequest = new NotificationSetManyRequest();
                    receivedRequest.AuthToken = account.AuthToken;
                    receivedRequest.Domain = account.OrgCon.Domain;
                    receivedRequest.NotificationGuids = receivedUpdateList;

                    Logger.LogInfo("[API.SetNofiticationsReceivedFlag - Request]");
                    var receivedResponse = await API.SetNofiticationsReceivedFlag(receivedRequest);
                    Logger.LogInfo("[API.SetNofiticationsReceivedFlag - Response]");
                    HandleResponse(receivedResponse);
                });
            }
            else
            {
                // we have no internet, get any notifications from the offline database
                notifications = UserNotificationDatabase.GetUserNotifications(account.EmployeeGuid);
            }

            return notifications;
        }

        /// <summary>
        /// Marks a notification read: on the server when allowed, and always in the local database.
        /// doOffline true forces the local-only path, where the change is stored for a later sync.
        /// </summary>
        public async Task SetNotificationReadFlag(UserNotification notification, bool doOffline)
        {
            // ReadDate is set on the passed object before the account check, so the caller's copy
            // shows as read even when nothing is saved.
            notification.ReadDate = DateTimeOffset.Now;
            var account = AccountManager.Instance.CurrentAccount;
            if (account == null)
            {
                return;
            }

            if (!doOffline && OfflineEventsManager.Instance.IsOnlineOperationAllowed())
            {
                var request = new NotificationSetSingleRequest();
                request.AuthToken = account.AuthToken;
                request.Domain = account.OrgCon.Domain;
                request.NotificationGuid = notification.Guid;

                Logger.LogInfo("[API.SetNofiticationsReadFlag - Request]");
                var response = await API.SetNofiticationsReadFlag(request);
                Logger.LogInfo("[API.SetNofiticationsReadFlag - Response]");
                // This response gets the upgrade and version checks but not CheckNorrinoInfo. The
                // unread flag is cleared only when the payload reports zero unread and is never
                // set here.
                CheckForOptionalUpdate(response);
                CheckAndUpdateOrgCon(response);
                if (response.Payload != null && response.Payload.UnreadCount == 0)
                {
                    _serverSaysUnreadNotifications = false;
                    NotificationCenter.Send<bool>(NorriNoService.NotificationCountChangedNotication, _serverSaysUnreadNotifications);
                }
            }
            else
            {
                // failure to update the remote db, drop it back in the sync queue
                doOffline = true;
            }

            // doOffline now tells the database whether this change still has to reach the server:
            // false after a successful call, true when the call was skipped.
            UserNotificationDatabase.UpdateUserNotification(account.EmployeeGuid, notification, doOffline);
        }

        /// <summary>
        /// Deletes a notification on the server when allowed and records the result locally. If the
        /// API call throws, the exception propagates before the local update, so the local record
        /// is left as it was.
        /// </summary>
        public async Task DeleteNotification(UserNotification notification, bool doOffline)
        {
            var account = AccountManager.Instance.CurrentAccount;
            if (account == null)
            {
                return;
            }

            if (!doOffline && OfflineEventsManager.Instance.IsOnlineOperationAllowed())
            {
                List<Guid> notificationGuidList = new List<Guid>();
                notificationGuidList.Add(notification.Guid);

                var request = new NotificationSetManyRequest();
                request.AuthToken = account.AuthToken;
                request.Domain = account.OrgCon.Domain;
                request.NotificationGuids = notificationGuidList;

                Logger.LogInfo("[API.DeleteNofitications - Request]");
                var response = await API.DeleteNofitications(request);
                Logger.LogInfo("[API.DeleteNofitications - Response]");
                HandleResponse(response);
            }
            else
            {
                // failure to update the remote db, drop it back in the sync queue
                doOffline = true;
            }
            // Delete from the local db iff we have internet - the notifications list
            // gets fetched when we have internet again to repopulate that with any 
            // remote deletes.
            UserNotificationDatabase.UpdateUserNotification(account.EmployeeGuid, notification, doOffline);
        }

        #endregion UserNotifications

        #region ActivityNotes

        /// <summary>
        /// Starts an upload of the note's file without awaiting it. The whole file is read into
        /// memory first, so a missing path throws here. Completion, errors and progress arrive
        /// through the uploader events wired up in the constructor.
        /// </summary>
        public void SendActivityNoteFile(ActivityNote note)
        {
            var account = AccountManager.Instance.CurrentAccount;
            if (account == null)
            {
                return;
            }

            var data = File.ReadAllBytes(note.FilePath);
            var request = new ActivityNoteUploadRequest();
            request.AuthToken = account.AuthToken;
            request.Domain = account.OrgCon.Domain;
            request.FileNameWithPath = note.FilePath;
            request.Bytes = data;
            request.ClockEventGuid = note.ClockEventGuid;
            request.OriginalFileName = note.OriginalFileName;
            request.Description = note.Description;

            Logger.LogInfo("[API.SendActivityNoteFile - Request]");
            // Not awaited: the method returns as soon as the upload has been started.
            API.ActivtyNoteUpload(request);
        }

        #endregion ActivityNotes

        #region Utility
        /// <summary>
        /// Post-processing for responses, in this order: announce an optional upgrade, start a
        /// background refresh if the server's config version differs, then update the unread flag.
        /// </summary>
        private void HandleResponse(BaseResponse response)
        {
            CheckForOptionalUpdate(response);
            CheckAndUpdateOrgCon(response);
            CheckNorrinoInfo(response);
        }

        // Handles both the sign-in case and the update in background case
        private void CheckForOptionalUpdate(BaseResponse response)
        {
            // A null or empty URL means no upgrade is offered; otherwise the URL is broadcast as
            // OptionalUpdateAvailable.
            if (!string.IsNullOrEmpty(response.OptionalUpgradeURL))
            {
                Logger.LogInfo("OptionalUpdateAvailable");
                NotificationCenter.Send("OptionalUpdateAvailable", response.OptionalUpgradeURL);
            }
        }

        /// <summary>
        /// Compares the current account's config version with the server's. A null server version
        /// skips the check, and a different one starts RefreshOrgCon in the background, which
        /// reports through RefreshCompleteNotification. The current account must be set whenever a
        /// server version is present.
        /// </summary>
        private void CheckAndUpdateOrgCon(BaseResponse response)
        {
            if (response.ServerOrgConVersion != null)
            {
                Logger.LogInfo(string.Format("Client Org Version={0}, Server Org Version={1}", AccountManager.Instance.CurrentAccount.OrgCon.Version, response.ServerOrgConVersion));
                if (AccountManager.Instance.CurrentAccount.OrgCon.Version != response.ServerOrgConVersion)
                {
                    RefreshOrgCon();
                }
            }
        }

		/// <summary>
		/// Updates the cached unread flag from a response and notifies listeners only when its
		/// value changes.
		/// </summary>
		private void CheckNorrinoInfo(BaseResponse response)
		{
			bool isUnread = _serverSaysUnreadNotifications;

            if (response.NorriNoInfo != null)
            {
                // A response without NorriNoInfo clears the unread flag, and a notification is
                // sent only when the flag actually changes.
                _serverSaysUnreadNotifications = response.NorriNoInfo.UnreadNotifications > 0 ? true : false;
            }
            else
            {
                _serverSaysUnreadNotifications = false;
            }

			// Example: the flag was false and a response reports 3 unread, so it becomes true and
			// one notification goes out. A second response reporting 2 leaves it true and sends
			// nothing.
			if (isUnread != _serverSaysUnreadNotifications)
			{
                NotificationCenter.Send<bool>(NorriNoService.NotificationCountChangedNotication, _serverSaysUnreadNotifications);
			}
        }

		/// <summary>
		/// Online, the answer is the flag cached from server responses. Offline, the local
		/// database's unread count for the current employee decides, and no account means no unread
		/// notifications.
		/// </summary>
		public bool HasUnreadNotifications()
		{
			// if we are online, we get the read update from the server, if we are offline, we need to check the admin database
			if (OfflineEventsManager.Instance.IsOnlineOperationAllowed())
			{
				return (_serverSaysUnreadNotifications);
			}

			var account = AccountManager.Instance.CurrentAccount;
			if (account == null)
			{
				return (false);
			}

			return (UserNotificationDatabase.GetUnreadCount(account.EmployeeGuid) > 0);
        }

        /// <summary>
        /// Runs the SDK validators for a clock in against the current account's org config. ClockIn
        /// and GroupClockIn call it before any network work; the validators return nothing, so a
        /// failure can only stop the caller by throwing. With no account, nothing is checked.
        /// </summary>
        public void ValidateClockInParams(string report, Job job, ServiceItem serviceItem,
                                          CustomFieldPairList customFieldData)
        {
            Account account = AccountManager.Instance.CurrentAccount;
            if (account != null)
            {
                OrgCon orgCon = account.OrgCon;
                JobValidator.ValidateJob(orgCon, job);
                ServiceItemValidator.ValidateServiceItem(orgCon, job, serviceItem);
                CustomFieldValidator.ValidateCustomFieldPairs(customFieldData);
                ReportValidator.ValidateClockInReport(orgCon, report);
            }
        }

        /// <summary>
        /// Clock out validation checks only custom fields and the report, because no job or service
        /// item is chosen at clock out.
        /// </summary>
        public void ValidateClockOutParams(string report, CustomFieldPairList customFieldData)
        {
            Account account = AccountManager.Instance.CurrentAccount;
            if (account != null)
            {
                OrgCon orgCon = account.OrgCon;
                CustomFieldValidator.ValidateCustomFieldPairs(customFieldData);
                ReportValidator.ValidateClockOutReport(orgCon, report);
            }
        }

        /// <summary>
        /// Validates only the job and service item, the pair that ValidateClockInParams also
        /// checks, without the report or custom fields.
        /// </summary>
        public void ValidateDurationOnlyParams(Job job, ServiceItem serviceItem)
        {
            Account account = AccountManager.Instance.CurrentAccount;
            if (account != null)
            {
                OrgCon orgCon = account.OrgCon;
                JobValidator.ValidateJob(orgCon, job);
                ServiceItemValidator.ValidateServiceItem(orgCon, job, serviceItem);
            }
        }

        #endregion Utility
    }
}
