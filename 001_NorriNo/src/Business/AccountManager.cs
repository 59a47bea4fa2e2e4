/*
 * Keeps the app's employee accounts in a dictionary keyed by employee GUID, and tracks which one
 * is current, as a process-wide singleton. Load first migrates any legacy data. It then restores
 * the JSON snapshot from the account data store, picks the current account and reloads geofences
 * for accounts clocked in locally. Save writes the snapshot back and copies the current account's
 * app settings into the device store and AppGlobals. Most methods hold _lock while touching the
 * dictionary. Changing the current account broadcasts CurrentAccountChangedNotification and pushes
 * that account's GPS accuracy to LocationService.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorriNo.Database;
using NorriNo.Toolkit;
using NorriNo.Models;
using Xamarin.Forms;

namespace NorriNo.Business
{
    public sealed class AccountManager
    {
        private static readonly AccountManager _instance = new AccountManager();

        public const string CurrentAccountChangedNotification = "CurrentAccountChangedNotification";

        public static AccountManager Instance
        {
            get { return _instance; }
        }

        public Models.Account CurrentAccount
        {
            get { return _currentAccount; }
            private set
            {
                // The notification goes out before the field changes, and only when the instance
                // differs. Re-assigning the same instance sends nothing but still re-applies its
                // GPS accuracy below.
                if (!ReferenceEquals(_currentAccount, value))
                {
                    NotificationCenter.SendOnMainThread(CurrentAccountChangedNotification);
                }
                _currentAccount = value;

                // Setting null leaves LocationService at whatever accuracy it last had.
                if (_currentAccount != null)
                {
                    LocationService.Instance.DesiredAccuracy = _currentAccount.OrgCon.GetGpsAccuracy();

                }
            }
        }
        private Models.Account _currentAccount;

        /// <summary>
        /// Load replaces this dictionary wholesale, so no outside reference to it stays current;
        /// callers get copies through GetAccountsList.
        /// </summary>
        private Dictionary<Guid, Models.Account> _accountsDictionary = new Dictionary<Guid, Models.Account>();

        /// <summary>
        /// C# locks are reentrant, which lets RemoveAccount and DisableAccount call
        /// SetNextAvailableAccountAsCurrent while already holding this lock.
        /// </summary>
        private object _lock = new object();

        public async Task Load()
        {
            Logger.LogInfo("Loading accounts");

            #region Deal with legacy accounts
            var legacyDataStore = DependencyService.Get<ILegacyDataStore>();
            var legacyData = legacyDataStore.CheckForLegacyData();
            if (legacyData.isValid)
            {
                Logger.LogInfo("Found legacy data, attempting to use it.");
                // When the legacy data carries no account objects, the stored credentials are
                // re-authenticated. Only the returned account whose organisation domain equals the
                // legacy domain is kept.
                if (!legacyData.useAccounts)
                {
                    try
                    {
                        var accounts = await NorriNoService.Instance.Authenticate(legacyData.username, legacyData.password);
                        Models.Account account = null;
                        foreach (var item in accounts)
                        {
                            if (item.OrgCon.Domain == legacyData.domain)
                            {
                                account = item;
                                break;
                            }
                        }
                        if (account != null)
                        {
                            AddAccount(account);
                            SetCurrentAccount(account.EmployeeGuid);
                            Instance.Save();
                            legacyDataStore.ClearLegacyData();
                            // On success this returns early and skips the JSON load below.
                            // AddAccount has already signalled AccountsReady, and Save has
                            // persisted the result.
                            return;
                        }
                    }
                    catch (TimeoutException)
                    {
                        Logger.LogInfo("Authenticating with legacy username and password timed out.");
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                    }
                }
                else
                {
                    // Legacy accounts are taken as they are and bypass the CurrentAccount setter,
                    // so no change notification is sent. A saved JSON snapshot below may still
                    // replace both fields.
                    _accountsDictionary = legacyData.accountsDictionary;
                    _currentAccount = legacyData.CurrentAccount;

                    if (_currentAccount != null)
                    {
                        LocationService.Instance.DesiredAccuracy = _currentAccount.OrgCon.GetGpsAccuracy();
                    }
                }
                // This is reached after a timeout, another exception or no matching domain as
                // well, so the legacy credentials are cleared and not tried again.
                Logger.LogInfo("Removing legacy data.");
                legacyDataStore.ClearLegacyData();
            }
            #endregion

            lock (_lock)
            {
                var serializedData = DependencyService.Get<IAccountDataStore>().LoadAccountAsJSON();
                // A missing or empty snapshot leaves whatever the legacy path set, or the empty
                // initial dictionary.
                if (!string.IsNullOrEmpty(serializedData))
                {
                    try
                    {
                        // Ignoring nulls and unknown members lets snapshots with fewer or extra
                        // fields deserialize without throwing.
                        var settings = new Newtonsoft.Json.JsonSerializerSettings
                        {
                            NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                            MissingMemberHandling = Newtonsoft.Json.MissingMemberHandling.Ignore
                        };
                        var data = Newtonsoft.Json.JsonConvert.DeserializeObject<AccountData>(serializedData, settings);
                        // A null Accounts map makes this constructor throw; the catch below logs
                        // it and the previous state stays.
                        _accountsDictionary = new Dictionary<Guid, Models.Account>(data.Accounts);

                        foreach (var acc in _accountsDictionary.Values)
                        {
                            // Snapshots without a username fall back to the employee's
                            // PublicPhoneId.
                            acc.Username = (acc.Username == null) ? acc.OrgCon.Employee.PublicPhoneId : acc.Username;
                            if (acc.OrgCon.AppSettings == null)
                            {
                                // Deal with old app data.
                                IDeviceDataStore deviceDataStore = AppGlobals.Instance.vCDependencyService.GetDeviceDataStore();
                                acc.OrgCon.AppSettings = deviceDataStore.LoadAppSettings();
                            }
                        }

                        if(data.CurrentAccount.HasValue)
                        {
                            Models.Account current = null;
                            // If the saved GUID matches no account, TryGetValue leaves current
                            // null, so no account is current.
                            _accountsDictionary.TryGetValue(data.CurrentAccount.GetValueOrDefault(), out current);
                            _currentAccount = current;
                        }
                        else
                        {
                            // With no saved GUID, every iteration overwrites the field, so the
                            // last account in enumeration order wins. For example, with A, B, C in
                            // that order, C becomes current. Disabled accounts are not skipped
                            // here.
                            if (data.Accounts.Count > 0)
                            {
                                foreach (var acc in _accountsDictionary.Values)
                                {
                                    _currentAccount = acc;
                                }
                            }
                        }

                        if (_currentAccount != null)
                        {
                            Logger.LogInfo("Current Employee " + _currentAccount.EmployeeGuid.ToString());

                            LocationService.Instance.DesiredAccuracy = _currentAccount.OrgCon.GetGpsAccuracy();
                        }

                        //
                        // Load the Geofences for anyone who's clocked in
                        //
                        foreach (var account in _accountsDictionary.Values)
                        {
                            // Geofences are reloaded for every account clocked in locally, not
                            // just the current one.
                            if (account.IsClockedInLocally())
                            {
                                LocationService.Instance.LoadGeofencesFromDisk(account);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure part-way through is only logged. Changes already made, such
                        // as the replaced dictionary, remain.
                        Logger.LogException(ex);
                    }
                }
            }

            // Signalled whether or not the snapshot loaded.
            NotificationHandler.Instance.AccountsReady();
        }

        public void Save()
        {
            lock (_lock)
            {
                Logger.LogInfo("Saving accounts");
                // The snapshot stores the current account's GUID (null when there is none) and a
                // copy of the dictionary.
                var data = new AccountData
                {
                    CurrentAccount = CurrentAccount?.EmployeeGuid,
                    Accounts = new Dictionary<Guid, Models.Account>(_accountsDictionary)
                };
                DependencyService.Get<IAccountDataStore>().SaveAccountAsJSON(Newtonsoft.Json.JsonConvert.SerializeObject(data));

                // Redundant but for the sake of consistency and backwards compatibility.
                if (CurrentAccount != null)
                {
                    IDeviceDataStore deviceDataStore = AppGlobals.Instance.vCDependencyService.GetDeviceDataStore();
                    // With no settings, the device copy is deleted and AppGlobals gets fresh
                    // defaults. Otherwise both receive the account's settings object. With no
                    // current account, neither is touched.
                    if (CurrentAccount.OrgCon.AppSettings == null)
                    {
                        deviceDataStore.DeleteAppSettings();
                        AppGlobals.Instance.AppSettings = new PelbeRa.Core.Models.AppSettings();
                    }
                    else
                    {
                        deviceDataStore.SaveAppSettings(CurrentAccount.OrgCon.AppSettings);
                        AppGlobals.Instance.AppSettings = CurrentAccount.OrgCon.AppSettings;
                    }
                }
            }
        }

        public void AddAccount(Models.Account account)
        {
            lock (_lock)
            {
                Logger.LogInfo(string.Format("Adding account with guid={0}", account.EmployeeGuid));
                // The indexer overwrites an existing entry with the same GUID instead of throwing.
                // The current account is not changed.
                _accountsDictionary[account.EmployeeGuid] = account;
            }

            // Called outside the lock.
            NotificationHandler.Instance.AccountsReady();
        }

        public void RemoveAccount(Models.Account account)
        {
            lock (_lock)
            {
                Logger.LogInfo(string.Format("Removing account with guid={0}", account.EmployeeGuid));
                // Unregistration runs on the thread pool and is not awaited. Failures are only
                // logged, and removal goes ahead regardless.
                Task.Run(async () =>
                {
                    try
                    {
                        await NotificationHandler.Instance.UnregisterForNotifications(account);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("RemoveAccount: Failed to unregister for notifications");
                        Logger.LogException(ex);
                    }
                });

                // Removing an unknown GUID returns false without throwing.
                _accountsDictionary.Remove(account.EmployeeGuid);

                // The match is by GUID, not by reference.
                if ((CurrentAccount != null) &&
                    (CurrentAccount.EmployeeGuid.Equals(account.EmployeeGuid)))
                {
                    // If every remaining account is disabled, SetNextAvailableAccountAsCurrent
                    // still ends with no current account.
                    if (_accountsDictionary.Count > 0)
                    {
                        SetNextAvailableAccountAsCurrent();
                    }
                    else
                    {
                        CurrentAccount = null;
                    }
                }
            }
        }

        public void RemoveAllAccounts()
        {
            lock (_lock)
            {
                Logger.LogInfo("Removing all accounts");

                // Each task captures its own loop variable, since the foreach variable is fresh
                // per iteration. The tasks keep the account objects after the dictionary is
                // cleared.
                foreach (var account in _accountsDictionary.Values)
                {
                    // Don't want to wait for this because we just want to delete everything.
                    Task.Run(async () =>
                    {
                        try
                        {
                            await NotificationHandler.Instance.UnregisterForNotifications(account);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError("RemoveAllAccounts: Failed to unregister for notifications");
                            Logger.LogException(ex);
                        }
                    });
                }

                _accountsDictionary.Clear();
                CurrentAccount = null;
            }
        }

        public void SetCurrentAccount(Guid guid)
        {
            lock (_lock)
            {
                Logger.LogInfo(string.Format("Setting current account to guid={0}", guid));
                Models.Account account = null;
                _accountsDictionary.TryGetValue(guid, out account);

                // An unknown or disabled GUID is ignored without a message, and the current
                // account stays as it was.
                if (account != null && !account.Disabled)
                {
                    CurrentAccount = account;

                    // Update clock status.
                    Task.Run(async () =>
                    {
                        try
                        {
                            // CurrentAccount is read when the task runs, not when it was queued.
                            // If the current account changes in between, the newer account's clock
                            // status is fetched.
                            await NorriNoService.Instance.GetEmployeeClockStatusAsync(Instance.CurrentAccount);
                        }
                        catch (Exception ex)
                        {
                            // Errors are broadcast as an "Error" notification instead of being
                            // logged.
                            NotificationCenter.Send("Error", ex);
                        }
                    });
                }
            }
        }

        public void SetNextAvailableAccountAsCurrent()
        {
            lock (_lock)
            {
                // Clearing first means current ends null when every account is disabled. It also
                // means two change notifications can fire: with current A and first enabled
                // account B, null differs from A and then B differs from null. The same happens
                // when A itself is chosen again.
                CurrentAccount = null;
                foreach (var item in _accountsDictionary.Values)
                {
                    if (!item.Disabled)
                    {
                        CurrentAccount = item;
                        break;
                    }
                }
            }
        }

        public Models.Account GetAccount(Guid guid)
        {
            // The indexer throws KeyNotFoundException for a GUID that is not present.
            return _accountsDictionary[guid];
        }

        public List<Models.Account> GetAccountsList()
        {
            lock (_lock)
            {
                // Returns a copy, so callers can iterate after the lock is released.
                return new List<Models.Account>(_accountsDictionary.Values);
            }
        }

        public void DisableAccount(Guid guid)
        {
            lock (_lock)
            {
                Logger.LogInfo(string.Format("Disabling account, guid={0}", guid));
                // Throws KeyNotFoundException for an unknown GUID before anything is changed.
                var account = _accountsDictionary[guid];
                account.Disabled = true;
                // Compared by reference, so only the exact current instance triggers a switch to
                // the next enabled account.
                if (ReferenceEquals(CurrentAccount, account))
                {
                    SetNextAvailableAccountAsCurrent();
                }
            }
        }

        public bool IsContinuousTrackingNeeded()
        {
            bool result = false;

            // Iterates a copy and stops at the first match. Disabled accounts are not filtered
            // here.
            foreach (var item in Instance.GetAccountsList())
            {
                if (item.IsContinuousTrackingAllowed())
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        public bool IsLocationTrackingNeeded()
        {
            bool result = false;

            foreach (var item in Instance.GetAccountsList())
            {
                // Only enabled accounts whose organisation has location tracking turned on count.
                if (!item.Disabled && item.OrgCon.IsLocationTrackingEnabled())
                {
                    result = true;
                    break;
                }
            }

            return result;
        }
    }
}
