/*
 * Turns geofence plugin callbacks and app notifications into clock-out or warning notifications
 * for accounts that leave an active geofence. Real region exits go into OnRegionStateChanged,
 * which matches the exited region GUID against each account's active geofences.
 * ManualGeofenceCheck and ManualExitAllGeofences build Exited results of their own and send them
 * through the same method. The state they share is each account's GeofenceWarning flag, saved
 * through AccountManager, which limits repeat warnings and stops the distance check for that
 * account. The constructor's subscriptions link location updates and the high precision mode
 * switch to the manual methods.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using Plugin.FileUploader.Abstractions;
using Plugin.Geofence.Abstractions;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

using NorriNo.Models;
using NorriNo.Notifications;
using NorriNo.Toolkit;

using PelbeRa.Core;

using Xamarin.Forms;

namespace NorriNo.Business
{
    public class GeofenceListener : IGeofenceListener
    {
        /// <summary>
        /// Subscriptions are keyed on this instance, so each listener that is created registers its
        /// own pair of handlers.
        /// </summary>
        public GeofenceListener()
        {
            // Each last known location update runs the distance-based check, and a null location
            // is skipped.
            NotificationCenter.Subscribe(this, "LastKnownLocationChanged", (sender) =>
            {
                PelbeRa.Core.Models.Location loc = LocationService.Instance.LastKnownLocation;
                if (loc != null)
                {
                    ManualGeofenceCheck(loc.Latitude, loc.Longitude, loc.Accuracy);
                }
            });

            // The popup title and message are passed in, but the alert appears only if at least
            // one geofence was actually exited.
            NotificationCenter.Subscribe(this, "ManualExitGeofencesDueToHighPrecisionModeOff", (sender) =>
            {
                ManualExitAllGeofences(
                    // Title of warning popup to appear after manual exit of geofences
                    "Geofences Exited",
                    // Message of warning popup to appear after manual exit of geofences
                    "Turning High Precision Mode OFF disables geofencing capabilities - all active geofences are automatically exited"
                );
            });
        }

        ~GeofenceListener()
        {
            NotificationCenter.Unsubscribe(this, "LastKnownLocationChanged");
        }

        public void OnMonitoringStarted(string identifier)
        {
            Logger.LogInfo("[GPS] Geofence monitoring started in region: {0}", identifier);
        }

        public void OnMonitoringStopped()
        {
            Logger.LogInfo("[GPS] Geofence monitoring stopped for all regions");
        }

        public void OnMonitoringStopped(string identifier)
        {
            Logger.LogInfo("[GPS] Geofence monitoring stopped in region: {0}", identifier);
        }

        /// <summary>
        /// Builds the text added to the end of notification messages. For the name Office it gives
        /// two line breaks, then Geofence "Office" exited on, a line break and the current local
        /// time in the "f" (full date, short time) format. A null name leaves out the quoted part.
        /// </summary>
        private string messageFooter(string geofenceName)
        {
            string exitedOn = DateTimeOffset.Now.ToString("f");
            return "\n\nGeofence "
                + ((geofenceName == null) ? string.Empty : "\"" + geofenceName + "\" ")
                + "exited on\n"
                + exitedOn;
        }

        public void OnRegionStateChanged(GeofenceResult result)
        {
            // Only Exited transitions change any state. Entered is only logged, and any other
            // transition falls through and does nothing.
            switch (result.Transition)
            {
                case GeofenceTransition.Entered:
                    Logger.LogInfo("[GPS] Geofence GUID {0} Entered", result.RegionId);
                    break;

                case GeofenceTransition.Exited:
                    Logger.LogInfo("[GPS] Geofence GUID {0} Exited", result.RegionId);
                    foreach (Account account in AccountManager.Instance.GetAccountsList())
                    {
                        List<Geofence> geofences = LocationService.Instance.GetActiveGeofences(account);
                        if (geofences.Count > 0)
                        {
                            // RegionId must be a GUID string, or the Guid constructor throws. It
                            // is parsed only for accounts that have active geofences.
                            Guid exitedGuid = new Guid(result.RegionId);
                            foreach (Geofence geofence in geofences)
                            {
                                // A geofence can cover several location GUIDs, and leaving any one
                                // of them makes that geofence a candidate for an exit.
                                if (geofence.GeofenceSettings.locationGuids.Contains(exitedGuid))
                                {
                                    // For non-forced exits, the plugin's current per-region
                                    // results are checked. If another GUID of the same geofence is
                                    // still Entered, the user is still inside the set and this
                                    // geofence is skipped. Forced exits skip this test.
                                    if (result.ForceExit == false)
                                    {
                                        IReadOnlyDictionary<string, GeofenceResult> localResults = AppGlobals.Instance.vCDependencyService.GetGeofence().GeofenceResults;
                                        bool inAnotherGuid = false;
                                        foreach (Guid locationGuid in geofence.GeofenceSettings.locationGuids)
                                        {
                                            GeofenceResult localResult;
                                            // Results are keyed by the GUID's string form, so the
                                            // lookup uses ToString(). A GUID with no recorded
                                            // result counts as not entered.
                                            if (locationGuid != exitedGuid && localResults.TryGetValue(locationGuid.ToString(), out localResult))
                                            {
                                                if (localResult.Transition == GeofenceTransition.Entered)
                                                {
                                                    inAnotherGuid = true;
                                                    break;
                                                }
                                            }
                                        }

                                        // we are in another location of this geofence's location set, so don't exit this geofence
                                        if (inAnotherGuid)
                                            continue;
                                    }

                                    // Only clocked-in accounts get a notification. For clocked-out
                                    // accounts the warning flag is set instead.
                                    if (account.GetClockState().IsClockedIn())
                                    {
                                        GeofenceViolationNotification notification = new GeofenceViolationNotification();
                                        notification.account = account;
                                        // The violation records the reported coordinates and
                                        // accuracy, a zero altitude, the current time and the GUID
                                        // that was exited.
                                        notification.location = new PelbeRa.Core.Models.Location
                                        {
                                            Latitude = result.Latitude,
                                            Longitude = result.Longitude,
                                            Accuracy = result.Accuracy,
                                            Altitude = 0,
                                            Timestamp = DateTimeOffset.Now,
                                            ViolatedGeofenceGuid = exitedGuid
                                        };

                                        // ClockOutOnExit wins over WarnOnExit. If neither is set,
                                        // nothing is sent and the flag stays as it was.
                                        if (geofence.GeofenceSettings.ClockOutOnExit)
                                        {
                                            notification.message = messageFooter(geofence.Identifier);
                                            NotificationCenter.Send<GeofenceViolationNotification>("GeofenceClockOutOnExit", notification);
                                        }
                                        else if (geofence.GeofenceSettings.WarnOnExit)
                                        {
                                            // A result that carries LastEnterTime always warns.
                                            // ManualGeofenceCheck sets it, and
                                            // ManualExitAllGeofences does not. Without it, a
                                            // warning is sent only if the account has not been
                                            // warned yet.
                                            bool warn = result.LastEnterTime.HasValue;
                                            if (!warn)
                                            {
                                                // first out of region check.
                                                warn = !account.GeofenceWarning;
                                            }

                                            if (warn)
                                            {
                                                notification.message = geofence.GeofenceSettings.WarnOnExitMessage + messageFooter(geofence.Identifier);
                                                // The flag is saved before sending, so
                                                // ManualGeofenceCheck skips this account from then
                                                // on, and later exits without LastEnterTime stay
                                                // silent.
                                                account.GeofenceWarning = true;
                                                AccountManager.Instance.Save();

                                                NotificationCenter.Send<GeofenceViolationNotification>("GeofenceWarnOnExit", notification);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The flag is still set for clocked-out accounts, which
                                        // also stops the distance check for them.
                                        account.GeofenceWarning = true;
                                        AccountManager.Instance.Save();
                                    }
                                }
                            }
                        }
                    }

                    break;
            }
        }

        public void OnError(string error)
        {
            Logger.LogInfo("[GPS] Geofence error: {0}", error);
        }

        public void OnAppStarted()
        {
            Logger.LogInfo("[GPS] Geofence App Started}");
        }

        /// <summary>
        /// Copies the plugin location into a Geolocator Position and passes it to LocationService,
        /// but only while the service is started. Otherwise the update is dropped.
        /// </summary>
        public void OnLocationChanged(GeofenceLocation location)
        {
            Plugin.Geolocator.Abstractions.Position pos = new Plugin.Geolocator.Abstractions.Position();
            pos.Latitude = location.Latitude;
            pos.Longitude = location.Longitude;
            pos.Accuracy = location.Accuracy;
            pos.Timestamp = location.Date;

            if (LocationService.Instance.IsStarted)
            {
                LocationService.Instance.setNewPosition(new Plugin.Geolocator.Abstractions.PositionEventArgs(pos), null);
            }
        }

        /// <summary>
        /// Sends a forced Exited result for every active geofence of every account. ForceExit makes
        /// OnRegionStateChanged skip the other-GUID test, so each matching geofence is exited.
        /// </summary>
        public void ManualExitAllGeofences(
                string popupWarningTitle = null,
                string popupWarningMessage = null)
        {
            bool geofenceExited = false;

            foreach (Account account in AccountManager.Instance.GetAccountsList())
            {
                List<Geofence> geofences = LocationService.Instance.GetActiveGeofences(account);
                if (geofences.Count > 0)
                {
                    Logger.LogInfo("[GPS] ManualExitAllGeofences({0})", geofences.Count);

                    foreach (Geofence geofence in geofences)
                    {
                        double lat = geofence.CircularRegion.Latitude;
                        double lon = geofence.CircularRegion.Longitude;
                        double radius = geofence.CircularRegion.Radius;

                        // When a last known location exists, its coordinates and accuracy replace
                        // the geofence centre and radius. The violation then records where the
                        // user was, not the middle of the region.
                        if (LocationService.Instance.LastKnownLocation != null)
                        {
                            lat = LocationService.Instance.LastKnownLocation.Latitude;
                            lon = LocationService.Instance.LastKnownLocation.Longitude;
                            radius = LocationService.Instance.LastKnownLocation.Accuracy;
                        }

                        // RegionId is the region's Id, which OnRegionStateChanged parses as a
                        // GUID. LastEnterTime is left unset, so a WarnOnExit geofence warns only
                        // if the account was not warned before.
                        OnRegionStateChanged(new GeofenceResult
                        {
                            Latitude = lat,
                            Longitude = lon,
                            Accuracy = radius,
                            Transition = GeofenceTransition.Exited,
                            LastExitTime = DateTime.Now,
                            RegionId = geofence.CircularRegion.Id,
                            ForceExit = true
                        });

                        geofenceExited = true;
                    }
                }
            }

            // Both popup texts must be non-null. The default call with no arguments exits
            // geofences without any alert.
            if (geofenceExited && popupWarningTitle != null && popupWarningMessage != null)
            {
                // The alert runs on the UI thread. Its exceptions are logged here because nothing
                // awaits this lambda.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        await((App)Application.Current).DisplayAlertXF(popupWarningTitle, popupWarningMessage, "Ok");
                    }
                    catch (Exception e)
                    {
                        Logger.LogException(e);
                    }
                });
            }
        }

        /// <summary>
        /// Detects exits by distance, without relying on the plugin's region events.
        /// </summary>
        public void ManualGeofenceCheck(double latitude, double longitude, double accuracy)
        {
            const double ACCURCY_THRESHOLD_IN_METERS = 100;
            // Readings with accuracy worse than 100 are ignored entirely.
            if (accuracy > ACCURCY_THRESHOLD_IN_METERS)
            {
                return;
            }

            foreach (Account account in AccountManager.Instance.GetAccountsList())
            {
                // Accounts that are already flagged are skipped, so this check stops for an
                // account once an exit has set its flag.
                if (!account.GeofenceWarning)
                {
                    List<Geofence> geofences = LocationService.Instance.GetActiveGeofences(account);
                    if (geofences.Count > 0)
                    {
                        foreach (Geofence geofence in geofences)
                        {
                            double distance = LocationService.Instance.CalculateDistance(geofence.CircularRegion.Latitude, geofence.CircularRegion.Longitude, latitude, longitude);

                            // An exit needs the distance to exceed 1.5 times the radius plus twice
                            // the accuracy. For example, radius 200 and accuracy 50 give a limit
                            // of 300 + 100 = 400. A distance of 350 stays inside, and 450 triggers
                            // an exit.
                            if (distance > geofence.CircularRegion.Radius * 1.5 + (2.0 * accuracy))
                            {
                                Logger.LogInfo("[GPS] Geofence Manual Override of Geofence!");

                                // This result is not forced, so the other-GUID test still applies.
                                // Its LastEnterTime means a WarnOnExit geofence warns a clocked-in
                                // account.
                                OnRegionStateChanged(new GeofenceResult
                                {
                                    Latitude = latitude,
                                    Longitude = longitude,
                                    Accuracy = accuracy,
                                    Transition = GeofenceTransition.Exited,
                                    LastEnterTime = DateTime.Now,
                                    LastExitTime = DateTime.Now,
                                    RegionId = geofence.CircularRegion.Id,
                                });
                            }
                        }
                    }
                }
            }
        }
    }
}
