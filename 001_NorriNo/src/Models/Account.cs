/*
 * Holds one signed-in account as JSON-persisted state: credentials, auth token, the org data,
 * recently used jobs and service items, settings flags, and a map from employee guid to the root
 * guid of that employee's local clock-in. Only members marked JsonProperty are serialized, so
 * ClockingIn, ClockingOut and the lock stay in memory. The Update methods take the lock, reset
 * ClockingIn and ClockingOut through UpdateTransistionStates while the old state is still in
 * OrgCon, then copy the new state into OrgCon and the clock-in map. Main-user helpers key the map
 * by OrgCon.Employee.Guid, so OrgCon must be loaded first.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using vcSettings = Plugin.Settings.CrossSettings;
using Xamarin.Essentials;

namespace NorriNo.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class Account
    {
        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("authToken")]
        public Guid AuthToken { get; set; }
        
        [JsonProperty("localClockInTime")]
        [JsonConverter(typeof(JsonConverters.DateTimeConverter))]
        public DateTimeOffset? LocalClockInTime { get; set; }

        /// <summary>
        /// Key is an employee guid, value the root guid of that employee's clock event; having a
        /// key is what IsClockedInLocally treats as clocked in.
        /// </summary>
        [JsonProperty("localClockEventRootGuids")]
        public Dictionary<Guid, Guid> LocalClockEventRootGuids { get; set; } = new Dictionary<Guid, Guid>();

        [JsonProperty("orgCon")]
        public PelbeRa.Core.Models.OrgCon OrgCon { get; set; }

        [JsonProperty("disabled")]
        public bool Disabled { get; set; }
        
        // Checked when tracking continuously.
        [JsonProperty("trackLocation")]
        public bool TrackLocation { get; set; }

        [JsonProperty("recentlyUsedJobs")]
        public List<PelbeRa.Core.Models.Job> RecentlyUsedJobs { get; set; } = new List<PelbeRa.Core.Models.Job>();

        [JsonProperty("recentlyUsedServiceItems")]
        public List<PelbeRa.Core.Models.ServiceItem> RecentlyUsedServiceItems { get; set; } = new List<PelbeRa.Core.Models.ServiceItem>();
      
        /// <summary>
        /// ClockingIn and ClockingOut are in memory only and go back to false on every state or org
        /// update.
        /// </summary>
        public bool ClockingIn { get; set; } = false;

        public bool ClockingOut { get; set; } = false;

        public Guid EmployeeGuid => OrgCon.Employee.Guid;

        public Guid? CustomerGuid => OrgCon.CustomerGuid;

        /// <summary>
        /// Taken by the update methods and CheckAndSetClockingOut; the plain getters and setters of
        /// the clock-in map do not take it.
        /// </summary>
        private object _dataLock = new object();

        #region Settings
        [JsonProperty("GeofenceWarning")]
        public bool GeofenceWarning { get; set; }

        [JsonProperty("HideClockInPhotoNotice")]
        public bool HideClockInPhotoNotice { get; set; }

        [JsonProperty("HideClockOutPhotoNotice")]
        public bool HideClockOutPhotoNotice { get; set; }

        [JsonProperty("TosAccepted")]
        public bool TosAccepted { get; set; }
        #endregion
        #region LocalClockingRootGuids
        public void SetLocalClockEventRootGuidForMainUser(Guid rootGuid)
        {
            SetLocalClockEventRootGuid(EmployeeGuid, rootGuid);
        }

        public void SetLocalClockEventRootGuid(Guid employeeGuid, Guid rootGuid)
        {
            // The indexer overwrites, so setting an employee twice keeps only the newer root guid;
            // Remove below does nothing for an absent key.
            LocalClockEventRootGuids[employeeGuid] = rootGuid;
        }

        public Guid? GetLocalClockEventRootGuidForMainUser()
        {
            return GetLocalClockEventRootGuid(EmployeeGuid);
        }

        public Guid? GetLocalClockEventRootGuid(Guid employeeGuid)
        {
            if (LocalClockEventRootGuids.ContainsKey(employeeGuid))
                return LocalClockEventRootGuids[employeeGuid];
            else
                return null;
        }

        public void ClearLocalClockEventRootGuidForMainUser()
        {
            ClearLocalClockEventRootGuid(EmployeeGuid);
        }

        public void ClearLocalClockEventRootGuid(Guid employeeGuid)
        {
            LocalClockEventRootGuids.Remove(employeeGuid);
        }

        public bool IsClockedInLocally(Guid guid)
        {
            return LocalClockEventRootGuids.ContainsKey(guid);
        }

        public bool IsClockedInLocally()
        {
            return IsClockedInLocally(EmployeeGuid);
        }

        /// <summary>
        /// Takes no lock. The main user's entry is only set here, never cleared, and RootGuid must
        /// have a value whenever the state is clocked in or .Value throws; each managed employee is
        /// set or cleared to match the org.
        /// </summary>
        public void UpdateLocalStateFromOrgCon()
        {
            PelbeRa.Core.Models.State state = OrgCon.CurrentState;

            if(state.IsClockedIn())
            {
                SetLocalClockEventRootGuidForMainUser(state.RootGuid.Value);
                LocalClockInTime = state.ClockInTime;
            }
            
            foreach(PelbeRa.Core.Models.Group theGroup in OrgCon.ManagedGroups)
            {
                foreach(PelbeRa.Core.Models.Employee theEmployee in theGroup.Employees)
                {
                    if (theEmployee.IsClockedIn() && theEmployee.ClockInRootGuid.HasValue)
                        SetLocalClockEventRootGuid(theEmployee.Guid, theEmployee.ClockInRootGuid.Value);
                    else
                        ClearLocalClockEventRootGuid(theEmployee.Guid);
                }
            }
        }
        #endregion
        #region Clocking In and Out Handling
        public PelbeRa.Core.Models.State GetClockState()
        {
            return OrgCon.CurrentState;
        }

        /// <summary>
        /// Must run before CurrentState is replaced, since it compares against it: stored ClockedIn
        /// and incoming ClockedOut clear the geofence warning and delete all stored shift
        /// locations, while an unchanged state only resets the two flags.
        /// </summary>
        void UpdateTransistionStates(PelbeRa.Core.Models.State state)
        {
            ClockingIn = false;
            ClockingOut = false;

            if (OrgCon.CurrentState.ClockState != state.ClockState)
            {
                GeofenceWarning = false;

                NorriNo.Database.LocationDatabase.DeleteAllShiftLocations();
            }
        }

        public void UpdateClockState(PelbeRa.Core.Models.State state)
        {
            lock(_dataLock)
            {
                UpdateTransistionStates(state);

                OrgCon.CurrentState = state;
                OrgCon.Employee.ClockState = state.ClockState;

                // The main employee may also appear in a managed group; only the first copy found
                // is updated, and found stops the outer loop too.
                bool found = false;
                // Update Managed Employee States as well
                foreach (PelbeRa.Core.Models.Group theGroup in OrgCon.ManagedGroups)
                {
                    foreach (PelbeRa.Core.Models.Employee theEmployee in theGroup.Employees)
                    {
                        if (theEmployee.Guid.Equals(OrgCon.Employee.Guid))
                        {
                            found = true;
                            theEmployee.ClockState = state.ClockState;
                            break;
                        }
                    }
                    if (found)
                        break;
                }

                // Tracking is switched on only when both location tracking and continuous tracking
                // are enabled; otherwise TrackLocation keeps its previous value while clocked in,
                // and any clock-out turns it off.
                if (state.IsClockedIn() && state.RootGuid.HasValue)
                {
                    if (OrgCon.IsLocationTrackingEnabled() && OrgCon.IsContinuousTrackingEnabled())
                        TrackLocation = true;
                    SetLocalClockEventRootGuidForMainUser(state.RootGuid.Value);
                    LocalClockInTime = state.ClockInTime;
                }
                else
                {
                    ClearLocalClockEventRootGuidForMainUser();
                    LocalClockInTime = null;

                    TrackLocation = false;
                }
            }
        }

        /// <summary>
        /// Unlike UpdateClockState it leaves managed group copies alone and never turns
        /// TrackLocation on. With R1 stored and an incoming clocked-in state carrying R2,
        /// TrackLocation goes false and the map takes R2; with no stored entry the null also
        /// differs from the new root, so tracking goes off too.
        /// </summary>
        public void UpdateOrgConCurrentState(PelbeRa.Core.Models.State currentState)
        {
            lock (_dataLock)
            {
                UpdateTransistionStates(currentState);

                OrgCon.CurrentState = currentState;
                OrgCon.Employee.ClockState = currentState.ClockState;

                if (currentState.IsClockedIn())
                {
                    // If we are clocked in but it is a new shift
                    if (GetLocalClockEventRootGuidForMainUser() != currentState.RootGuid)
                        TrackLocation = false;

                    // Transfer to local clocked in location
                    if (currentState.RootGuid.HasValue)
                        SetLocalClockEventRootGuidForMainUser(currentState.RootGuid.Value);

                    LocalClockInTime = currentState.ClockInTime;
                }
                else
                {
                    TrackLocation = false;

                    ClearLocalClockEventRootGuidForMainUser();
                    LocalClockInTime = null;
                }
            }
        }

        /// <summary>
        /// The lock is re-entered in UpdateOrgConCurrentState; C# lock is reentrant on the same
        /// thread. The new state is compared with the stored one before the org replaces it.
        /// </summary>
        public void UpdateOrgCon(PelbeRa.Core.Models.OrgCon orgCon)
        {
            lock (_dataLock)
            {
                UpdateTransistionStates(orgCon.CurrentState);
                OrgCon = orgCon;
                // By now OrgCon already holds the new org, so this second comparison sees equal
                // states and only resets the flags again.
                UpdateOrgConCurrentState(orgCon.CurrentState);
            }

            // Logged after the lock is released.
            Toolkit.Logger.LogInfo("UpdateOrgCon - AppSettings = " + Business.AppGlobals.Instance.AppSettings.ToString());
        }

        /// <summary>
        /// A pair with a null value adds no map entry but still marks the matching managed employee
        /// ClockedIn. The break leaves only the inner loop, so an employee listed in several groups
        /// is updated in each.
        /// </summary>
        public void UpdateEmployeesClockInState(List<KeyValuePair<Guid, Guid?>> data)
        {
            lock (_dataLock)
            {
                foreach (KeyValuePair<Guid, Guid?> thePair in data)
                {
                    if (thePair.Value.HasValue)
                    {
                        SetLocalClockEventRootGuid(thePair.Key, thePair.Value.Value);
                    }

                    // We don't know if all of these are Employees (might be Managers as well but don't think we need that info right now).
                    foreach (PelbeRa.Core.Models.Group theGroup in OrgCon.ManagedGroups)
                    {
                        foreach (PelbeRa.Core.Models.Employee theEmployee in theGroup.Employees)
                        {
                            // Could be a Manager, Per design we have to check each group
                            if (theEmployee.Guid.Equals(thePair.Key))
                            {
                                theEmployee.ClockState = PelbeRa.ClockState.ClockedIn;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of the clock-in update: every guid loses its map entry and each matching managed
        /// employee is set to ClockedOut.
        /// </summary>
        public void UpdateEmployeesClockOutState(List<Guid> data)
        {
            lock (_dataLock)
            {
                foreach (Guid theGuid in data)
                {
                    ClearLocalClockEventRootGuid(theGuid);

                    // We don't know if all of these are Employees (might be Managers as well but don't think we need that info right now).
                    foreach (PelbeRa.Core.Models.Group theGroup in OrgCon.ManagedGroups)
                    {
                        foreach (PelbeRa.Core.Models.Employee theEmployee in theGroup.Employees)
                        {
                            // Could be a Manager, Per design we have to check each group
                            if (theEmployee.Guid.Equals(theGuid))
                            {
                                theEmployee.ClockState = PelbeRa.ClockState.ClockedOut;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Example: an employee clocked in with TrackLocation true gives true if the account is not
        /// Disabled and continuous tracking is enabled. If that first test fails and this account's
        /// employee is the current account's, the current account's ClockingIn flag stands in, so a
        /// clock-in in progress also allows tracking.
        /// </summary>
        public bool IsContinuousTrackingAllowed()
        {
            bool shouldLocationTrack = OrgCon.Employee.IsClockedIn() && TrackLocation;
            if (Business.AccountManager.Instance.CurrentAccount != null &&
                !shouldLocationTrack &&
                OrgCon.Employee.Guid.Equals(Business.AccountManager.Instance.CurrentAccount.EmployeeGuid))
            {
                shouldLocationTrack = Business.AccountManager.Instance.CurrentAccount.ClockingIn;
            }

            bool isLocationTrackingAllowed = false;
            if (!Disabled && OrgCon.IsContinuousTrackingEnabled() && shouldLocationTrack)
                isLocationTrackingAllowed = true;
            return isLocationTrackingAllowed;
        }

        /// <summary>
        /// Test-and-set under the lock: the first caller gets false and goes ahead, later callers
        /// get true until an update resets ClockingOut to false.
        /// </summary>
        public bool CheckAndSetClockingOut()
        {
            bool bWasClockingOut = false;
            lock (_dataLock)
            {
                bWasClockingOut = this.ClockingOut;
                this.ClockingOut = true;
            }
            return bWasClockingOut;
        }
        #endregion
    }
}
