using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using NorriNo.Database;
using NorriNo.Models;
using NorriNo.Toolkit;
using PelbeRa.Core.Models;
using PelbeRa.Core.Requests;
using PelbeRa.Helpers;
using Xamarin.Forms;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;

namespace NorriNo.Business
{
    public class LocationService
    {
        //the instance, and well as settings
        private static LocationService _instance = new LocationService();
        public static LocationService Instance => _instance;
        private AppSettings _appSettings;

        public const string LastKnownLocationChanged = "LastKnownLocationChanged";
        public const string NewLocationSavedNotification = "NewLocationSavedNotification";

        public const string HighPrecisionModeChangeNotification = "HighPrecisionModeChangeNotification";
        public const string ManualExitGeofencesDueToHighPrecisionModeOff = "ManualExitGeofencesDueToHighPrecisionModeOff";
        
        public const string LocationServiceAuthorizationChangeNotification = "LocationServiceAuthorizationChangeNotification";

        public string LastGpsError { get; private set; }

        public bool IsStarted => CrossGeolocator.Current.IsListening;

        public bool IsHighPoweredMode { get; private set; }

        public Location LastKnownLocation { get; set; }

        public Location PreviousContinuousTrackingLocation { get; private set; }

        public bool PositionUpdatePending { get; private set; }

        public bool BackgroundTracking { get; set; }

        public double DesiredAccuracy
        {
            get { return CrossGeolocator.Current.DesiredAccuracy; }
            set { CrossGeolocator.Current.DesiredAccuracy = value; }
        }

        public void Start()
        {
            Logger.LogFunction();
        }
        
        //private constructor
        private LocationService()
        {
            //initialize settings
            _appSettings = new AppSettings();
            var currentAccount = AccountManager.Instance.CurrentAccount;
            if (currentAccount != null)
                _appSettings = currentAccount.OrgCon.AppSettings;

            //set up listener
            IGeolocator locator = CrossGeolocator.Current;
            locator.DesiredAccuracy = _appSettings.DefaultDesiredAccuracy;
            locator.PositionChanged += OnLocatorPositionChanged;
            locator.PositionError += OnLocatorPositionError;
            
            IsHighPoweredMode = false;

            //set up background and suspend/resume
            NotificationCenter.Subscribe(this, "OnSuspendNotification", (sender) =>
            {
                // In the background, BackgroundTracking is only flagged here. The listener is left
                // running.
                this.BackgroundTracking = true;
            });

            NotificationCenter.Subscribe(this, "OnResumeNotification", (sender) =>
            {
                this.BackgroundTracking = false;
                // Back in the foreground, deferred updates are turned off, and high power mode is
                // restarted if any tracking is still needed.
                CrossGeolocator.Current.DisallowDeferredLocationUpdates();

                if (AccountManager.Instance.CurrentAccount != null)
                {
                    if (AccountManager.Instance.IsLocationTrackingNeeded())
                    {
                        Device.BeginInvokeOnMainThread(async () => await StartLocationTrackingHighPowerAsync());
                    }
                }
            });

            NotificationCenter.Subscribe<OnOff>(this, HighPrecisionModeChangeNotification, (sender, newState) =>
            {
                Logger.LogInfo($"High Precision Mode change: [{newState}]");
                List<Account> accounts =  AccountManager.Instance.GetAccountsList();
               
                bool disableOverride = false;

                foreach (Account account in accounts)
                {
                    // Telemetry is sent only for accounts that allow continuous tracking and whose
                    // clock state has a RootGuid. The cast below relies on that null check.
                    if (account.IsContinuousTrackingAllowed() && account.GetClockState().RootGuid != null)
                    {
                        AppTelemetryHighPrecisionModeChanged changeEvent = new AppTelemetryHighPrecisionModeChanged
                        {
                            EventDate = DateTime.UtcNow,
                            Type = AppTelemetryEventType.HighPrecisionModeChanged,
                            After = newState,
                            Before = !(newState == OnOff.Off) ? OnOff.Off : OnOff.On,
                            RootGuid = (Guid) account.GetClockState().RootGuid
                        };
                        // Each loop's account and event are copied into locals before the
                        // background send captures them.
                        var currAccount = account;
                        var currChangeEvent = changeEvent;
                        Task.Run(async () => await AppTelemetryManager.Instance.SendTelemetryLocationSettingChangedEvent(currAccount, currChangeEvent));

                        if (newState == OnOff.Off)
                        {
                            // If any qualifying account sees high precision turned off, one
                            // geofence exit notice goes out after the loop, not one per account.
                            disableOverride = true;
                        }
                    }
                }

                if (disableOverride)
                {
                    NotificationCenter.Send(ManualExitGeofencesDueToHighPrecisionModeOff);
                }
            });
            
            NotificationCenter.Subscribe<(LocationAuthorization, LocationAuthorization)>(this, LocationServiceAuthorizationChangeNotification, (sender, authorization) =>
            {
                Logger.LogInfo($"Location Authorization changed: [{authorization.Item1} to {authorization.Item2}]");

                List<Account> accounts =  AccountManager.Instance.GetAccountsList();
                foreach (Account account in accounts)
                {
                    // The same account filter as the high precision handler applies here.
                    if (account.IsContinuousTrackingAllowed() && account.GetClockState().RootGuid != null)
                    {
                        var changeEvent = new AppTelemetrLocationAuthorizationChanged
                        {
                            EventDate = DateTime.UtcNow,
                            Type = AppTelemetryEventType.LocationAuthorizationChanged,
                            After = authorization.Item2,
                            Before = authorization.Item1,
                            RootGuid = (Guid) account.GetClockState().RootGuid
                        };
                        
                        var currAccount = account;
                        var currChangeEvent = changeEvent;
                        Task.Run(async () => await AppTelemetryManager.Instance.SendTelemetryLocationAuthorizationChangedEvent(currAccount, currChangeEvent));
                    }
                }
            });
        }

        /// <summary>
        /// Destructor - unsubscribes from the notification center
        /// </summary>
        ~LocationService()
        {
            NotificationCenter.Unsubscribe(this, HighPrecisionModeChangeNotification);
            NotificationCenter.Unsubscribe(this, LocationServiceAuthorizationChangeNotification);
        }

        /// <summary>
        /// Gets the last known location from the device.  This will return the instantly available point which may be stale.
        /// </summary>
        /// <returns>Returns a location or null if no last location known to the device exists.</returns>
        public async Task<Location> GetLastKnownLocation()
        {
            IGeolocator locator = CrossGeolocator.Current;
            if (locator.IsGeolocationAvailable)
            {
                if (locator.IsGeolocationEnabled)
                {
                    try
                    {
                        Position pos = await locator.GetLastKnownLocationAsync();
                        if (pos != null)
                        {
                            LastKnownLocation = ConvertPosition(pos);
                            return LastKnownLocation;
                        }
                    }
                    catch (GeolocationException ex)
                    {
                        Logger.LogException(ex);
                    }
                }
                else
                {
                    Logger.LogWarning("[GPS]GetLastKnownLocation() - IsGeolocationEnabled is false");
                }
            }
            else
            {
                Logger.LogWarning("[GPS]GetLastKnownLocation() - IsGeolocationAvailable is false");
            }
            return null;
        }

        public bool shouldContinousTrack()
        {
            var accounts = AccountManager.Instance.GetAccountsList();
            foreach (Account account in accounts)
            {
                if (account.IsContinuousTrackingAllowed())
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Handler for when the Locator position has been found and updated.
        /// </summary>
        /// <param name="sender">The sender</param> 
        /// <param name="e">The postion changed event arguments.</param>
        private void OnLocatorPositionChanged(object sender, PositionEventArgs e)
        {
            // Every position event first checks whether the OS permission state has changed, so
            // changes are noticed only while fixes keep arriving.
            checkAndNotifyHighPrecisionModeChanged();
            checkAndNotifyLocationAuthorizationChanges();
            
            // A null geofence GUID means this is a normal listener fix, so duplicate filtering
            // applies.
            this.setNewPosition(e, null);
        }

        private void LogPoint(string title, double lat, double lon, double acc, string time, double age)
        {
            Logger.LogInfo("[GPS]{0}, Pos={1},{2} Acc={3} Time={4} Age={5:0}s", title, lat, lon, acc, time, age);
        }

        /// <summary>
        /// Takes a new Geolocator position event and saves used the value.  This is primarily called from the event
        /// coming in from the LocationManager but can also be used in tests.
        /// </summary>
        /// <param name="e">Event with the new position values</param>
        public void setNewPosition(PositionEventArgs e, Guid? geofenceGuid)
        {
            //save off the last known location logic
            if (!geofenceGuid.HasValue)
            {
                if (LastKnownLocation != null)
                {
                    // A repeat of the exact same latitude, longitude and accuracy is dropped as a
                    // duplicate fix; geofence-driven calls skip this check so a repeated point
                    // still gets processed.
                    if (e.Position.Latitude == LastKnownLocation.Latitude &&
                        e.Position.Longitude == LastKnownLocation.Longitude &&
                        e.Position.Accuracy == LastKnownLocation.Accuracy)
                    {
                        return;
                    }
                }
            }

            double age = (DateTimeOffset.UtcNow - e.Position.Timestamp).TotalSeconds;
            // Age is checked in both directions, so a fix stamped too far in the future is
            // rejected as well as a stale one. For example, with FixMaxAcceptableAge of 120, ages
            // of -150s and 150s are both dropped, while 90s passes.
            if (age < -_appSettings.FixMaxAcceptableAge ||
                age > _appSettings.FixMaxAcceptableAge)
            {
                LogPoint("bad timestamp", e.Position.Latitude, e.Position.Longitude, e.Position.Accuracy,
                         DateTimeHelper.GetISO8601String(e.Position.Timestamp), age);
                return;
            }

            // LastKnownLocation is replaced only after the duplicate and age checks pass.
            // Everything below reads this new value.
            LastKnownLocation = ConvertPosition(e.Position);
            NotificationCenter.Send(LocationService.LastKnownLocationChanged);

            // Geofences queued without a centre are given this fix as their centre.
            AssignQueuedGeofences(LastKnownLocation.Latitude, LastKnownLocation.Longitude);

            age = (DateTimeOffset.UtcNow - LastKnownLocation.Timestamp).TotalSeconds;
            LogPoint("setNewPosition", LastKnownLocation.Latitude, LastKnownLocation.Longitude, LastKnownLocation.Accuracy,
                        DateTimeHelper.GetISO8601String(LastKnownLocation.Timestamp), age);

            // Gives the opportunity for clocktimes to log their telemetry
            NotificationCenter.Send("ActionLogDeviceTelemetry");

            //see if we need to switch back to balanced power
            if (IsHighPoweredMode)
            {
                // Only a fix tighter than FixMinAcceptableAccuracy counts toward leaving high
                // power mode. Looser fixes fall through to continuous tracking with no clustering.
                if (LastKnownLocation.Accuracy < _appSettings.FixMinAcceptableAccuracy)
                {
                    //find it in our collection
                    bool found = false;
                    // Both loops run backwards so RemoveAt does not shift the items still to be
                    // visited. An aged-out point is dropped, and its cluster is dropped once it is
                    // empty.
                    for (int i = highPowerLocations.Count-1; i >= 0; i--)
                    {
                        List<Location> locationList = highPowerLocations[i];
                        for (int j = locationList.Count - 1; j >= 0; j--)
                        {
                            var listLocation = locationList[j];

                            //check for aged out
                            var listLocationAge = (DateTimeOffset.UtcNow - listLocation.Timestamp).TotalSeconds;
                            if (listLocationAge > _appSettings.FixMaxAcceptableAge)
                            {
                                locationList.RemoveAt(j);
                                if (locationList.Count == 0)
                                {
                                    highPowerLocations.RemoveAt(i);
                                }
                            }
                            else if (listLocation.Latitude == LastKnownLocation.Latitude &&
                                listLocation.Longitude == LastKnownLocation.Longitude &&
                                listLocation.Accuracy == LastKnownLocation.Accuracy)
                            {
                                // The loops keep going after a match so the aging-out pass still
                                // covers every cluster.
                                found = true;
                            }
                        }
                    }

                    //if found, ignore
                    if (found)
                    {
                        // A fix already held in a cluster is not added twice, and this return also
                        // skips the continuous tracking save below.
                        return;
                    }

                    //see if it's close to the base
                    bool foundBaseClose = false;
                    bool foundClose = false;
                    foreach (var locationList in highPowerLocations)
                    {
                        // Each cluster is anchored on its first point. A new fix joins every
                        // cluster whose anchor lies within FixMaxAcceptableDistance, so one fix
                        // can join several clusters.
                        if (locationList[0].DistanceTo(LastKnownLocation) < _appSettings.FixMaxAcceptableDistance)
                        {
                            locationList.Add(LastKnownLocation);
                            foundClose = true;
                            // Equality is used rather than >=. For example, with
                            // FixMinAcceptableLocations of 3, the switch fires only when the third
                            // point joins a cluster.
                            if (locationList.Count == _appSettings.FixMinAcceptableLocations)
                            {
                                foundBaseClose = true;
                                break;
                            }
                        }
                    }

                    //if not, then create a new base
                    if (!foundClose)
                    {
                        List<Location> newCluster = new List<Location>();
                        newCluster.Add(LastKnownLocation);
                        highPowerLocations.Add(newCluster);
                    }

                    //if we have enough close points, then switch power modes.
                    if (foundBaseClose)
                    {
                        // The clusters are cleared before the mode switch so old points cannot
                        // trigger it a second time. The switch itself runs in the background and
                        // is not awaited.
                        highPowerLocations.Clear();
                        Logger.LogInfo("[GPS]Good GPS fix, switching back to balanced power.");

                        Task.Run(async () => await StartLocationTrackingBalancedPowerAsync(true));
                    }
                }
            }
            
            // The duplicate, age and high power cluster returns above all skip saving. Only fixes
            // that get this far are stored and uploaded.
            if (shouldContinousTrack())
            {
                // we need to save and update on everything - shifts for job + shifts for break + activities

                //save to local store
                Location trackedLocation = ConvertPosition(e.Position);

                // A fix that is too old is not stored, but the upload below can still run.
                if (IsLocationValidForContinuousTracking(trackedLocation))
                {
                    LocationDatabase.SaveLocation(trackedLocation);
                    LocationDatabase.SaveShiftLocation(trackedLocation);
                    PreviousContinuousTrackingLocation = trackedLocation;

                    //notify
                    NotificationCenter.Send(NewLocationSavedNotification);
                }
                
                //see if we're already trying to send stuff or not
                if (PositionUpdatePending)
                    return;

                //see if enough time has elapsed
                double overdueMs = (DateTimeOffset.UtcNow - NextPositionUpdateTime).TotalMilliseconds;
                // NextPositionUpdateTime starts at construction time, so the first fix uploads
                // straight away. After that, uploads are at most one minute apart.
                if (overdueMs > 0)
                {
                    //set pending, calc next send.
                    PositionUpdatePending = true;
                    NextPositionUpdateTime = DateTimeOffset.UtcNow.AddMinutes(1);

                    //fire in the background
                    Task.Run(async () =>
                    {
                        try
                        {
                            //send the positions in the background
                            await NorriNoService.Instance.SendStoredLocationsAsync();
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError("[GPS]OnLocatorPositionChanged: Exception occurred when trying to send positions");
                            Logger.LogException(ex);
                        }
                        finally
                        {
                            //release
                            PositionUpdatePending = false;
                        }   
                    });
                }
            }
            else
            {
                Logger.LogInfo("[GPS] not clocked in - skip");
            }
        }

        /// <summary>
        /// Handler for when the location has an error calculating the new position.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLocatorPositionError(object sender, PositionErrorEventArgs e)
        {
            Logger.LogError("[GPS]OnLocatorPositionError={0}", e.Error.ToString());

            if (e.Error == GeolocationError.PositionUnavailable)
            {
                this.LastGpsError = "TimedOut";
            }
            if (e.Error == GeolocationError.Unauthorized)
            {
                LastKnownLocation = null;
            }
        }

        /// <summary>
        /// Starts lcoation tracking at a higher rate of power drain
        /// </summary>
        /// <returns>A task that is awaitable.</returns>
        public async Task StartLocationTrackingHighPowerAsync(bool askForPermission = true)
        {
            Logger.LogFunction();
            double min = _appSettings.HighPowerMinimumTime;
            double dist = _appSettings.HighPowerMinDistance;
            DesiredAccuracy = _appSettings.DefaultDesiredAccuracy;
            // Accuracy and the mode flag are set before listening starts, because the listener
            // reads DesiredAccuracy.
            IsHighPoweredMode = true;
            
            // Each high power session starts with no fix clusters.
            highPowerLocations.Clear();

            await StartLocationTrackingAsync(TimeSpan.FromSeconds(min), dist, askForPermission);

            //fire in the background to eventually turn it off.  Need to test battery usage.
            Task.Run(async () =>
            {
                await Task.Delay(_appSettings.HighPowerTimeout);
                if (IsHighPoweredMode)
                {
                    Logger.LogInfo("[GPS]HighPowerMode timeout.");
                    await StartLocationTrackingBalancedPowerAsync(true);
                }
            });
        }

        /// <summary>
        /// Starts location tracking at the standard rate of battery drain
        /// </summary>
        public async Task StartLocationTrackingBalancedPowerAsync(bool askForPermission = true)
        {
            Logger.LogFunction();
            IsHighPoweredMode = false;
            // Only iOS lowers the accuracy for balanced mode. Android keeps whatever accuracy was
            // set last.
            if (AppGlobals.Instance.DeviceOS == DeviceOS.iOS)
            {
                DesiredAccuracy = _appSettings.ContinuousTrackingDesiredAccuracy;
            }

            await StartLocationTrackingAsync(TimeSpan.FromSeconds(_appSettings.DefaultMinimumTime), _appSettings.DefaultMinimumDistance, askForPermission);
        }

        private bool askedPermission {get;set;} = false;

        public Task ShowPermissionPrompt()
        {
            Logger.LogInfo("LocationService::ShowPermissionPrompt {0}", askedPermission);
            var tcs = new TaskCompletionSource<bool>();
            // The prompt is shown at most once per app run. Later calls complete with true at
            // once.
            if (askedPermission)
            {
                tcs.SetResult(true);
                return tcs.Task;
            }

            askedPermission = true;

            Navigation.DisplayLocationPermission((result) =>
            {
                tcs.SetResult(result);
            });
            
            return tcs.Task;
        }

        /// <summary>
        /// Starts location tracking using the provided settings
        /// </summary>
        /// <param name="minimumTime">The minimum time between updates</param>
        /// <param name="minimumDistance">The minimum distance between updates</param>
        private async Task StartLocationTrackingAsync(TimeSpan minimumTime, double minimumDistance, bool askForPermission)
        {
            IGeolocator locator = CrossGeolocator.Current;
            if (!locator.IsGeolocationAvailable)
            {
                Logger.LogInfo("[GPS]Starting location tracking failed - IsGeolocationAvailable is false");
                return;
            }
            else if (!locator.IsGeolocationEnabled)
            {
                Logger.LogInfo("[GPS]Starting location tracking failed - Restricted, IsGeolocationEnabled is false");
                return;
            }
            else if (askForPermission) //first time - warning was not displayed by login
            {
                var account = AccountManager.Instance.CurrentAccount;
                // The prompt is shown only the first time: when the OS has never asked, this
                // service has not asked, and the current account's org has continuous tracking
                // enabled. This reads CurrentAccount without a null check.
                if (!locator.HasPermissionBeenRequested && !askedPermission && account.OrgCon.IsContinuousTrackingEnabled())
                {
                    if (account.OrgCon.AppSettings.UseGPSPermissionWarnings || account.OrgCon.AppSettings.ForceGPSPermissions)
                    {
                        if (locator.IsGeolocationEnabled || AppGlobals.Instance.DeviceOS == DeviceOS.Android)
                        {
                            askedPermission = true;
                            // Listening restarts from the prompt callback with askForPermission
                            // false, so the prompt cannot loop. The current call returns without
                            // starting.
                            Navigation.DisplayLocationPermission(async (result) =>
                            {
                                await StartLocationTrackingAsync(minimumTime, minimumDistance, false);
                            });
                            return;
                        }
                    }
                }
            }

            //settings
            ListenerSettings ls = new ListenerSettings()
            {
                AllowBackgroundUpdates = true,                                   //iOS only
                PauseLocationUpdatesAutomatically = false,                       //iOS Only
                DeferLocationUpdates = true                                      //iOS Only
            };

            //start listening
            try
            {
                
                // A running listener gets new settings and returns early, so the geofence refresh
                // below runs only on a fresh start.
                if (IsStarted)
                {
                    await locator.ChangeListenerSettingsAsync(minimumTime, minimumDistance, DesiredAccuracy, false, ls);
                    return;
                }
                else
                {
                    if (await locator.StartListeningAsync(minimumTime, minimumDistance, false, ls))
                    {
                        Logger.LogInfo("[GPS]Starting location tracking - Authorized");
                    }
                    else
                    {
                        Logger.LogInfo("[GPS]Starting location tracking failed - Was available, enabled but did not start");
                    }
                }

                RefreshMonitoredGeofences();
            }
            catch (InvalidOperationException)
            {
                Logger.LogWarning("StartLocationTrackingAsync - InvalidOperationException - Likely already listening");
            }
            catch (GeolocationException)
            {
                Logger.LogWarning("StartLocationTrackingAsync - GeolocationException - Likely denied permission");
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                throw;
            }
            
        }

        /// <summary>
        /// Stops location tracking if it was running.  Depending on the iOS design, this may not fully turn them off and power 
        /// is still in use even though we're not polling the OS for locations.
        /// </summary>
        public async Task StopForegroundLocationTrackingAsync()
        {
            Logger.LogFunction();
            if (IsStarted)
            {
                Logger.LogInfo("[GPS]Stopping location tracking");
                // Geofence monitoring stops before the listener stops, and only if the listener
                // was running.
                AppGlobals.Instance.vCDependencyService.GetGeofence().StopMonitoringAllRegions();
                await CrossGeolocator.Current.StopListeningAsync();
            }

        }
        
        /// <summary>
        /// Gets the current position of the device asynchronously.  This does not register the position with the OS
        /// so a refresh will happen if no update is seen.  This can be cancelled or time out.
        /// </summary>
        /// <param name="timeoutMilliseconds">The timeout in milliseconds before the call returns.</param>
        /// <returns>Returns a position with Latitude, Longitude, Accuracy, Age (time). Or null if no location within the milliseconds is found.</returns>
        public async Task<Location> GetLocationAsync(int timeoutMilliseconds)
        {
            // The token source, with its timer, is disposed when the method returns.
            using var source = new System.Threading.CancellationTokenSource(timeoutMilliseconds);
            IGeolocator locator = CrossGeolocator.Current;
            if (!locator.IsGeolocationAvailable)
            {
                // A device with no GPS throws here instead of returning null.
                throw new Exception("GPS Not Available");
            }

            Position p = await locator.GetPositionAsync(TimeSpan.FromMilliseconds(timeoutMilliseconds), source.Token, false);
            var convertedPosition = ConvertPosition(p);
            // A null position leaves LastKnownLocation and LastGpsError as they were, and null is
            // returned.
            if (p != null)
            {
                //save it off as the last known locatio for
                LastKnownLocation = convertedPosition;
                LastGpsError = null; //without an error
            }

            return convertedPosition;
        }

        /// <summary>
        /// Gets the location, best effort, with a timeout in seconds.  This is a standalone call and not shared with other calls.  Any returned location
        /// is also enforced with the additional criteria to make sure it is accurate enough and not too old for our needs.  The returned async task will not
        /// result in an error but instead will return null (no location found or within criteria) which can then be used to determine if time is up or not.
        /// </summary>
        /// <param name="timeoutSeconds">The amount of time in Seconds before the call will timeout.</param>
        /// <returns>An awaitable task with the Location or null if no location meets the criteria.</returns>
        public async Task<Location> GetLocationForClockInOutAsync(double timeoutSeconds)
        {
            if (!CrossGeolocator.Current.IsGeolocationEnabled)
                return null;

            DateTimeOffset startTime = DateTimeOffset.UtcNow;
            Location location = null;
            // This reads local time while startTime is UTC. The difference between two
            // DateTimeOffsets is still correct, because offsets are taken into account.
            double duration = (DateTimeOffset.Now - startTime).TotalSeconds;

            while (duration < timeoutSeconds)
            {
                // The cast is applied before the multiply, so the remaining time is cut down to
                // whole seconds. For example, 9.7s left gives 9000ms, and 0.6s left gives 0, which
                // ends the loop.
                int readingWaitInMS = (int)(timeoutSeconds - duration) * 1000;
                if (readingWaitInMS <= 0)
                    break;

                //initial pass
                try
                {
                    location = await GetLocationAsync(readingWaitInMS);
                }
                catch (TaskCanceledException)
                {
                    Logger.LogWarning("[GPS]LocationService:GetLocationForClockInOutAsync operation timed out.");
                }
                catch (GeolocationException ge)
                {
                    Logger.LogWarning("[GPS]LocationService:GetLocationForClockInOutAsync GeolocationException: " + ge.Message);
                    break;
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                    break;
                }

                // The strict test uses MaxAgeOfLocationToBeAcceptableInSeconds and the current
                // DesiredAccuracy, and it ends the loop early. The final test below is looser.
                if (DoesLocationMeetClockInOutCriteria(location, startTime))
                {
                    break;
                }

                await Task.Delay(1000);
                duration = (DateTimeOffset.Now - startTime).TotalSeconds;
            }

            //if we didn't get a good one in the time allotted, then use our last known one.
            if (location == null)
            {
                // The fallback is used only when no reading came back at all. A poor reading is
                // kept and judged below.
                location = LastKnownLocation;
            }

            //handle acceptable logic and null
            if (IsLocationAcceptableForClockInOut(location, startTime))
            {
                Logger.LogInfo("[GPS]LocationService:GetLocationForClockInOutAsync finished and using location: Lat={0} Lon={1} Acc={2} LocationTime={3}",
                    location.Latitude, location.Longitude, location.Accuracy, DateTimeHelper.GetISO8601String(location.Timestamp));
                return location;
            }

            if (location != null)
            {

                Logger.LogInfo("[GPS]LocationService:GetLocationForClockInOutAsync finished and NOT using location due to failed min criteria: Lat={0} Lon={1} Acc={2} LocationTime={3} - will generate timeout error",
                    location.Latitude, location.Longitude, location.Accuracy, DateTimeHelper.GetISO8601String(location.Timestamp));
            }
            else
            {
                Logger.LogInfo("[GPS]LocationService:GetLocationForClockInOutAsync finished - no location found at all - will generate timeout error");
            }

            // Every failure path reports TimedOut, whatever the cause.
            LastGpsError = "TimedOut"; //using this since its weird that its a catchall.
            return null;
        }

        /// <summary>
        /// Converts a position from Geolocator PCL to our Location
        /// </summary>
        /// <param name="pos">The position to convert</param>
        /// <returns>Returns a location with the data from the position.</returns>
        private Location ConvertPosition(Position position)
        {
            Location convertedPosition = null;
            if (position != null)
            {
                convertedPosition = new Location()
                {
                    Latitude = position.Latitude,
                    Longitude = position.Longitude,
                    Accuracy = position.Accuracy,
                    Altitude = position.Altitude,
                    Timestamp = position.Timestamp
                };
            }
            return convertedPosition;
        }

        /// <summary>
        /// Checks if the location meets criteria.  This means its not null, its not too old, and it meets at least
        /// the minimum threshold for an acceptable location.  All of these settings can be adjusted in the AppSettings.
        /// Note: This method is not true for continous tracking as the location can be old (using the last known gps location)
        /// </summary>
        /// <param name="location">The location to test out</param>
        /// <param name="clockInOutTime">The time the clock in/out started</param>
        /// <returns>True of the location meets minimum criteria, false otherwise.</returns>
        public bool DoesLocationMeetClockInOutCriteria(Location location, DateTimeOffset clockInOutTime)
        {
            if (location != null)
            {
                // Age is measured from when the clock in or out started, not from now.
                if ((clockInOutTime - location.Timestamp).TotalSeconds <= _appSettings.MaxAgeOfLocationToBeAcceptableInSeconds
                    && location.Accuracy <= CrossGeolocator.Current.DesiredAccuracy)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if the location meets criteria.  This means its not null, its not too old, and it meets at least
        /// the minimum threshold for an acceptable location.  All of these settings can be adjusted in the AppSettings.
        /// </summary>
        /// <param name="location"></param>
        /// <param name="clockInOutTime"></param>
        /// <returns></returns>
        private bool IsLocationAcceptableForClockInOut(Location location, DateTimeOffset clockInOutTime)
        {
            if (location != null)
            {
                if ((clockInOutTime - location.Timestamp).TotalSeconds <= _appSettings.MaxAgeOfLocationToBeStaleInSeconds
                    && location.Accuracy <= _appSettings.WorstCaseAllowedAccuracy)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks to see if a new location is ok for continuous tracking.  This means we wouldn't
        /// log things that are really stale older than timing settings allow.
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        private bool IsLocationValidForContinuousTracking(Location location)
        {
            //check time
            var age = (DateTimeOffset.Now - location.Timestamp).TotalSeconds;
            // The log says "only", but this branch handles fixes older than the limit.
            if (age > _appSettings.MaxAgeOfLocationToBeAcceptableInSeconds)
            {
                Logger.LogInfo("[GPS] only {0:0}s old - skip", age);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines if the location tracking permissions are set correctly or not.
        /// </summary>
        /// <returns>The state of the permission in a more succinct manner than the OS.</returns>
        public PermssionCheckEnum ArePermissionsSetCorrectly()
        {
            IGeolocator locator = CrossGeolocator.Current;
            // With no locator, the permissions are treated as correct.
            if (locator == null)
            {
                Logger.LogInfo("ArePermissionsSetCorrectly() - locator is null");
                return PermssionCheckEnum.Correct;
            }

            bool isContinousTrackingEnabled = false;
            if (AccountManager.Instance.CurrentAccount != null)
            {
                Logger.LogInfo("ArePermissionsSetCorrectly() - currentAccount is null");
                isContinousTrackingEnabled = AccountManager.Instance.CurrentAccount.OrgCon.IsContinuousTrackingEnabled();
            }

            // The order of these checks decides which single problem is reported. Disabled beats
            // always-on, then permission, then high accuracy.
            if (!locator.IsGeolocationEnabled)
            {
                return PermssionCheckEnum.NeedsEnabling;
            }

            // A non-short-circuit & is used. Always-on access is required only when the current
            // org enables continuous tracking.
            if (!locator.IsAlwaysAvailableEnabled & isContinousTrackingEnabled)
            {
                return PermssionCheckEnum.NeedsAlwaysAvailableEnabled;
            }

            if (!locator.IsGeolocationPermitted)
            {
                return PermssionCheckEnum.NeedsPermission;
            }

            if (!locator.IsHighAccuracyAuthorized())
            {
                return PermssionCheckEnum.NeedsHighAccuracy;
            }

            return PermssionCheckEnum.Correct;
        }

        public GeoLocationAuthStatus GetGeoLocationAuthStatus()
        {
            IGeolocator locator = CrossGeolocator.Current;
            if (!locator.IsGeolocationAvailable)
            {
                return GeoLocationAuthStatus.Unknown;
            }

            if (!locator.IsGeolocationEnabled)
            {
                return GeoLocationAuthStatus.Restricted;
            }

            if (!locator.IsGeolocationPermitted)
            {
                return GeoLocationAuthStatus.Denied;
            }

            return GeoLocationAuthStatus.Authorized;

        }

        public enum PermssionCheckEnum
        {
            Correct,
            NeedsAlwaysAvailableEnabled,
            NeedsEnabling,
            NeedsPermission,
            NeedsHighAccuracy
        }

        //=========================================================================
        //========= new geo fencing stuff =========================================
        //=========================================================================

        public System.DateTimeOffset NextPositionUpdateTime { get; private set; } = DateTimeOffset.UtcNow;
        object _geofenceLock = new object();
        /// <summary>
        /// Both maps are keyed by EmployeeGuid. An entry is created by SetGeofences or
        /// LoadGeofencesFromDisk.
        /// </summary>
        Dictionary<Guid, List<Models.Geofence>> activeGeofences = new Dictionary<Guid, List<Models.Geofence>>();      //these have a valid location associated with it
        Dictionary<Guid, List<Models.Geofence>> queuedGeofences = new Dictionary<Guid, List<Models.Geofence>>();      //these do not have a valid location associated with it but we have a queued reading that we can add it
        /// <summary>
        /// Each inner list is a cluster of close fixes, with its anchor at index 0. These clusters
        /// are used only while in high power mode.
        /// </summary>
        List<List<Location>> highPowerLocations = new List<List<Location>>();

        private void AssignQueuedGeofences(double latitude, double longitude)
        {
            // This check runs outside the lock.
            if (queuedGeofences.Count == 0)
                return;

            bool doRefresh = false;

            lock (_geofenceLock)
            {
                //for each account
                foreach (var kvp in queuedGeofences)
                {
                    //for each of the queued geofences
                    foreach (var geofence in kvp.Value)
                    {
                        geofence.CircularRegion.Latitude = latitude;
                        geofence.CircularRegion.Longitude = longitude;
                        // This assumes activeGeofences already has the key, which holds when
                        // SetGeofences or the disk load created both maps for the account.
                        // Otherwise a KeyNotFoundException is thrown.
                        activeGeofences[kvp.Key].Add(geofence);
                        doRefresh = true;
                    }
                }

                //clear the queue
                queuedGeofences.Clear();
                // The state is saved with the queue empty, so on reload the geofences come back
                // already placed.
                AppGlobals.Instance.vCDependencyService.GetDeviceDataStore().SaveGeofenceState(activeGeofences, queuedGeofences);
            }

            if (doRefresh)
            {
                // The refresh runs outside the lock.
                RefreshMonitoredGeofences();
            }

        }

        public List<Models.Geofence> GetActiveGeofences(Account account)
        {
            List<Models.Geofence> geofences = new List<Models.Geofence>();
            lock (_geofenceLock)
            {
                if (activeGeofences.ContainsKey(account.EmployeeGuid))
                {
                    geofences.AddRange(activeGeofences[account.EmployeeGuid]);
                }
            }

            return geofences;
        }

        private void RefreshMonitoredGeofences()
        {
            /*
             * When the app goes into the background IOS moves it into a no process state and notifications stop.
             * The app is only restored for processing at that point if a new location is found and the app is in the foreground.
             * They don't allow designated locations to guarantee proccessing.   We still need to be able to tell if the user has exited a geofence.
             * As a work araound we use the location services for this as those notifications continue
             */

            // 1) Check which regions are monitored.
            var regions = AppGlobals.Instance.vCDependencyService.GetGeofence().Regions;

            // IDs are gathered first so the regions collection is not changed while it is being
            // enumerated.
            var removeRegions = new List<string>();

            // 2) Stop regions that have been monitored previously, but do not need to be monitored anymore
            foreach (var region in regions)
            {
                // Check if region is still valid/needed
                bool stillNeeded = false;
                foreach (var kvp in activeGeofences)
                {
                    foreach (var geofence in kvp.Value)
                    {
                        // The flag is true when the region is still wanted. Only regions with no
                        // matching active geofence are stopped.
                        if (geofence.LocationId == region.Value.Id)
                        {
                            stillNeeded = true;
                            break;
                        }
                    }
                }

                if (!stillNeeded)
                {
                    // Remove region if not needed anymore
                    removeRegions.Add(region.Value.Id);
                }
            }

            foreach (string key in removeRegions)
            {
                AppGlobals.Instance.vCDependencyService.GetGeofence().StopMonitoring(key);
            }

            // 3) Start monitoring new required geofences that aren't already being monitored
            foreach (var kvp in activeGeofences)
            {
                foreach (var geofence in kvp.Value)
                {
                    if (geofence.CircularRegion == null)
                    {
                        Logger.LogError("geofence.CircularRegion is NULL!  This should not happen! [{0}]", geofence);
                    }
                    else
                    {
                        // Start monitoring
                        AppGlobals.Instance.vCDependencyService.GetGeofence().StartMonitoring(geofence.CircularRegion);
                    }
                }
            }
        }

        public void LoadGeofencesFromDisk(Account account)
        {
            lock (_geofenceLock)
            {
                Dictionary<Guid, List<Models.Geofence>> activeGeofencesfromDisk;
                Dictionary<Guid, List<Models.Geofence>> queuedGeofencesFromDisk;
                AppGlobals.Instance.vCDependencyService.GetDeviceDataStore().LoadGeofenceState(out activeGeofencesfromDisk, out queuedGeofencesFromDisk);
                // Only this account's entries are taken from disk. Other accounts in memory are
                // left untouched.
                if (activeGeofencesfromDisk.ContainsKey(account.EmployeeGuid))
                {
                    activeGeofences[account.EmployeeGuid] = activeGeofencesfromDisk[account.EmployeeGuid];
                }

                if (queuedGeofencesFromDisk.ContainsKey(account.EmployeeGuid))
                {
                    queuedGeofences[account.EmployeeGuid] = queuedGeofencesFromDisk[account.EmployeeGuid];
                }
            }

            if (IsStarted)
            {
                RefreshMonitoredGeofences();
            }
        }

        public void SetGeofences(Account account, Guid? jobGuid)
        {
            lock (_geofenceLock)
            {
                // Both lists are reset first, so a missing geofence config leaves the account with
                // no fences. Nothing is saved to disk in that case.
                activeGeofences[account.EmployeeGuid] = new List<Models.Geofence>();
                queuedGeofences[account.EmployeeGuid] = new List<Models.Geofence>();
            }

            if (account.OrgCon.Geofences == null)
            {
                return;
            }

         
            List<Guid> settingsGuids = new List<Guid>();
            // A job mapping takes priority. Without one, the default list is used. If neither
            // exists, no fences are set.
            if (jobGuid != null && account.OrgCon.Geofences.JobMapping.ContainsKey((Guid)jobGuid))
            {
                settingsGuids = account.OrgCon.Geofences.JobMapping[(Guid) jobGuid];
            }
            else if (account.OrgCon.Geofences.Default.Count > 0)
            {
                settingsGuids = account.OrgCon.Geofences.Default;
            }

            var geofenceSettings = new Dictionary<Guid, GeofenceSettings>();
            foreach (Guid settingsGuid in settingsGuids)
            {
                if (account.OrgCon.Geofences.Settings.ContainsKey(settingsGuid))
                {
                    geofenceSettings.Add(settingsGuid, account.OrgCon.Geofences.Settings[settingsGuid]);
                }
                else
                {
                    Logger.LogError("Missing GeofenceSettings Guid {0}.  This should not happen!", settingsGuid);
                }
            }

            var state = account.GetClockState();
            foreach (var kvp in geofenceSettings)
            {
                bool setup = false;
                // When clocked in, the clock-out and exit flags matter; otherwise only the
                // clock-in flags do. That decides whether a setting needs fences at all.
                if (state.IsClockedIn())
                {
                    if (kvp.Value.ClockOutBlockIfNotIn || kvp.Value.ClockOutWarnIfNotIn || kvp.Value.ClockOutOnExit || kvp.Value.WarnOnExit)
                    {
                        setup = true;
                    }
                }
                else
                {
                    if (kvp.Value.ClockInBlockIfNotIn || kvp.Value.ClockInWarnIfNotIn)
                    {
                        setup = true;
                    }
                }

                if (setup)
                {
                    foreach (var locationGuid in kvp.Value.locationGuids)
                    {
                        if (account.OrgCon.Geofences.Locations.ContainsKey(locationGuid))
                        {
                            PelbeRa.Core.Models.GeofenceLocation geofenceLocation = account.OrgCon.Geofences.Locations[locationGuid];

                            bool haveLocation = true;
                            double latitude = 0.0;
                            double longitude = 0.0;
                            // A location with no coordinates is centred on the last fix, if that
                            // fix is fresher than the stale limit. If not, it is queued at 0,0
                            // until AssignQueuedGeofences places it.
                            if (geofenceLocation.Latitude == null || geofenceLocation.Longitude == null)
                            {
                                if (LastKnownLocation != null)
                                {
                                    if ((DateTimeOffset.UtcNow - LastKnownLocation.Timestamp).TotalSeconds <
                                        _appSettings.MaxAgeOfLocationToBeStaleInSeconds)
                                    {
                                        latitude = LastKnownLocation.Latitude;
                                        longitude = LastKnownLocation.Longitude;
                                    }
                                    else
                                    {
                                        haveLocation = false;
                                    }
                                }
                                else
                                {
                                    haveLocation = false;
                                }
                                
                            }
                            else
                            {
                                latitude = geofenceLocation.Latitude.Value;
                                longitude = geofenceLocation.Longitude.Value;
                            }

                            Models.Geofence geofence = new Models.Geofence();
                            geofence.EmployeeGuid = account.EmployeeGuid;
                            // The region ID is the location GUID as a string.
                            // RefreshMonitoredGeofences and CheckClockInOutGeofences both match on
                            // it.
                            geofence.LocationId = locationGuid.ToString();
                            geofence.Identifier = geofenceLocation.Identifier;
                            geofence.CircularRegion = new Plugin.Geofence.Abstractions.GeofenceCircularRegion(
                                geofence.LocationId, latitude, longitude, geofenceLocation.Radius, true, true, false, false,true, true, true, true);
                            geofence.GeofenceSettings = kvp.Value;

                            if (haveLocation)
                            {
                                lock (_geofenceLock)
                                {
                                    activeGeofences[account.EmployeeGuid].Add(geofence);
                                }
                            }
                            else
                            {
                                lock (_geofenceLock)
                                {
                                    queuedGeofences[account.EmployeeGuid].Add(geofence);
                                }
                               
                            }

                        }
                    }
                }
            }
            
            // Single place where we save Geofences to disk
            lock (_geofenceLock)
            {
                AppGlobals.Instance.vCDependencyService.GetDeviceDataStore().SaveGeofenceState(activeGeofences, queuedGeofences);
            }

            if (IsStarted)
            {
                RefreshMonitoredGeofences();
            }
        }

        private List<GeofenceSettings> GetGeofenceSettingsFromLocationId(Account account, string locationId)
        {
            var geofenceSettingsList = new List<GeofenceSettings>();

            if (account.OrgCon.Geofences == null)
            {
                return geofenceSettingsList;
            }

            // locationId must be a GUID string. Anything else makes the Guid constructor throw.
            Guid geofenceLocationGuid = new Guid(locationId);
            foreach (var kvp in account.OrgCon.Geofences.Settings)
            {
                if (kvp.Value.locationGuids.Contains(geofenceLocationGuid))
                {
                    geofenceSettingsList.Add(kvp.Value);
                }
            }

            return geofenceSettingsList;
        }

        public double CalculateDistance(double lat1, double lon1, double lat2, double lon2)
        {
            // This is the haversine formula with the earth radius in kilometres. The ×1000 returns
            // metres. For example, a latitude gap of 0.001° gives about 111m.
            double R = 6372.8; // for metric
            double dLat = Math.PI * (lat2 - lat1) / 180.0;
            double dLon = Math.PI * (lon2 - lon1) / 180.0;
            lat1 = Math.PI * lat1 / 180.0;
            lat2 = Math.PI * lat2 / 180.0;

            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Sin(dLon / 2) * Math.Sin(dLon / 2) * Math.Cos(lat1) * Math.Cos(lat2);
            double c = 2 * Math.Asin(Math.Sqrt(a));

            return R * c * 1000.0;
        }

        public NorriNo.Models.Geofence CheckClockInOutGeofences(Account account)
        {
            var geofences = Instance.GetActiveGeofences(account);
            if (geofences.Count == 0)
            {
                return null;
            }

            var results = AppGlobals.Instance.vCDependencyService.GetGeofence().GeofenceResults;

            //Looped thru configured geofences, if the person is not currently within the targeted geoFence, return it            
            foreach (Models.Geofence geofence in geofences)
            {
                if (account.GetClockState().IsClockedIn())
                {
                    if (!geofence.GeofenceSettings.ClockOutBlockIfNotIn && !geofence.GeofenceSettings.ClockOutWarnIfNotIn)
                    {
                        //only want to evaluate geofences that are blocking/warning
                        continue;
                    }
                }
                else
                {
                    if (!geofence.GeofenceSettings.ClockInBlockIfNotIn && !geofence.GeofenceSettings.ClockInWarnIfNotIn)
                    {
                        //only want to evaluate geofences that are blocking/warning
                        continue;
                    }
                }

                // A fresh last fix inside the radius passes first. Otherwise the plugin's last
                // transition decides, and Entered or Stayed counts as inside.
                if (LastKnownLocation != null)
                {
                    if ((DateTimeOffset.UtcNow - LastKnownLocation.Timestamp).TotalSeconds < _appSettings.MaxAgeOfLocationToBeStaleInSeconds)
                    {
                        if (CalculateDistance(geofence.CircularRegion.Latitude, geofence.CircularRegion.Longitude,
                            LastKnownLocation.Latitude, LastKnownLocation.Longitude) < geofence.CircularRegion.Radius)
                        {
                            continue;
                        }
                    }
                }

                //have to check if we're in or out of the fence instead
                 if (results.TryGetValue(geofence.LocationId, out var result))
                {
                    if (result.Transition == Plugin.Geofence.Abstractions.GeofenceTransition.Entered ||
                        result.Transition == Plugin.Geofence.Abstractions.GeofenceTransition.Stayed)
                    {
                        continue;
                    }
                }

                // The first blocking or warning fence the user is outside of is returned. Its
                // settings say whether to block or warn.
                return geofence;
            }

            return null;

        }
        
        public void checkAndNotifyHighPrecisionModeChanged()
        {
            HighPrecisionState lastState = AppTelemetryManager.Instance.getLastSeenHighPrecisionState();
            OnOff currentState = CrossGeolocator.Current.IsHighAccuracyAuthorized() ? OnOff.On : OnOff.Off;
            
            // The first sighting is only stored, so nothing is sent on the first run.
            if (lastState == null)
            {
                Logger.LogInfo($"XX:HighPrecisionModeChange - storing initial state with: {currentState}");
                AppTelemetryManager.Instance.updateLastSeenHighPrecisionState(currentState);
            }
            else if (!CrossGeolocator.Current.IsHighAccuracyAuthorized() &&  lastState.state == OnOff.On)
            {
                Logger.LogInfo($"XX:HighPrecisionModeChange - changed from {lastState.state} to {currentState}");
                NotificationCenter.Send(LocationService.HighPrecisionModeChangeNotification, currentState);
                AppTelemetryManager.Instance.updateLastSeenHighPrecisionState(currentState);
            }
            else if (CrossGeolocator.Current.IsHighAccuracyAuthorized() && lastState.state != OnOff.On)
            {
                Logger.LogInfo($"XX:HighPrecisionModeChange - changed from {lastState.state} to {currentState}");
                NotificationCenter.Send(LocationService.HighPrecisionModeChangeNotification, currentState);
                AppTelemetryManager.Instance.updateLastSeenHighPrecisionState(currentState);
            }
        }

        public void checkAndNotifyLocationAuthorizationChanges()
        {
            LocationAuthorizationState lastState = AppTelemetryManager.Instance.getLastSeenLocationAuthorizationState();
            // Always takes priority over WhenInUse. Having neither counts as Never.
            LocationAuthorization currentState =
                CrossGeolocator.Current.IsAlwaysAvailableEnabled
                    ? LocationAuthorization.Always
                    : (CrossGeolocator.Current.IsWhenInUseEnabled
                        ? LocationAuthorization.WhenInUse
                        : LocationAuthorization.Never);
            
            Logger.LogInfo($"XX:checkAndNotifyLocationAuthorizationChanges {lastState} => {currentState}");

            //first run
            if (lastState == null)
            {
                Logger.LogInfo($"XX:LocationAuthorizationChanged - storing initial state with: {currentState}");
                AppTelemetryManager.Instance.updateLastSeenLocationAuthorizationState(currentState);
                return;
            }
            // The stored state is updated after the notice, so each change is reported once.
            if (lastState.state != currentState)
            {
                (LocationAuthorization, LocationAuthorization) authorizationChangeEvent = (lastState.state, currentState);
                Logger.LogInfo($"XX:LocationAuthorizationChanged - From[{lastState.state}] to[{currentState}]");
                NotificationCenter.Send(LocationServiceAuthorizationChangeNotification,
                    authorizationChangeEvent);
                AppTelemetryManager.Instance.updateLastSeenLocationAuthorizationState(currentState);
            }
        }
    }
}
