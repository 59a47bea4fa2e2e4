/*
 * Backs a debug screen whose commands wipe local tables, switch the server environment, run a
 * position lookup, send fake notifications, disable the current account and force crash or offline
 * states. TestInProgress is the shared gate. Every command's CanExecute returns its negation, and
 * most handlers raise it before working and lower it after, so its setter re-queries all twelve
 * commands. ClockEventIdText and GpsIdText hold raw entry text and feed parsed integers into
 * ClockEventId and GpsId. The location lookup command reads those integers together with
 * LocationLookupCustomer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using NorriNo.Business;
using NorriNo.Database;
using NorriNo.Exceptions;
using NorriNo.Models;
using NorriNo.Resx;
using NorriNo.Toolkit;
using PelbeRa.Helpers;
using Xamarin.Forms;

namespace NorriNo.ViewModels
{
    public class DebugViewModel : BaseViewModel
    {
        #region Public Properties

        public bool TestInProgress
        {
            get { return _testInProgress; }
            // Each command's CanExecute reads this flag, so every command must be re-queried here.
            set
            {
                // The field is written before the re-queries so each CanExecute reads the new
                // value; the cast also holds for SaveEnvironmentCommand because Command<string>
                // derives from Command.
                _testInProgress = value;
                ((Command)SaveEnvironmentCommand).ChangeCanExecute();
                ((Command)TestLocationLookupCommand).ChangeCanExecute();
                ((Command)ClearLocationsCommand).ChangeCanExecute();
                ((Command)ClearOfflineEventsCommand).ChangeCanExecute();
                ((Command)ClearLogsCommand).ChangeCanExecute();
                ((Command)TestCrashCommand).ChangeCanExecute();
                ((Command)TestOptionalUpdateCommand).ChangeCanExecute();
                ((Command)DisableMainAccountCommand).ChangeCanExecute();
                ((Command)TestOfflineIntervalCheck).ChangeCanExecute();
                ((Command)ClearRecentJobList).ChangeCanExecute();
                ((Command)GPSGeofenceWarn).ChangeCanExecute();
                ((Command)GPSGeofenceAlert).ChangeCanExecute();
            }
        }

        /// <summary>
        /// Raw customer GUID text with no change notification; the lookup command rejects null or
        /// empty text and otherwise hands it to GuidHelper.ParseString.
        /// </summary>
        public string LocationLookupCustomer { get; set; }

        public string ClockEventIdText
        {
            get { return _clockEventIdText; }
            // The text is stored before parsing; empty or non-numeric text leaves ClockEventId at
            // its previous value.
            set
            {
                SetProperty(ref _clockEventIdText, value);
                if (int.TryParse(_clockEventIdText, out int clockEventId))
                    ClockEventId = clockEventId;
            }
        }

        public string GpsIdText
        {
            get { return _gpsIdText; }
            // Same parsing rule as ClockEventIdText: the text is stored first, and empty or
            // non-numeric input leaves GpsId at its old value.
            set
            {
                SetProperty(ref _gpsIdText, value);
                if (int.TryParse(_gpsIdText, out int gpsId))
                    GpsId = gpsId;
            }
        }

        /// <summary>
        /// Passes straight through to the offline events manager singleton, so nothing is stored
        /// here and this view model raises no change notification for it.
        /// </summary>
        public bool ForceOfflineMode
        {
            get
            {
                return OfflineEventsManager.Instance.ForceOfflineMode;
            }

            set
            {
                OfflineEventsManager.Instance.ForceOfflineMode = value;
            }
        }

        /// <summary>
        /// These hold the last successfully parsed numbers, 0 until valid text arrives, and go
        /// unchanged into the location lookup.
        /// </summary>
        public int ClockEventId { get; set; }
        public int GpsId { get; set; }
        #endregion

        private bool _testInProgress;
        private string _clockEventIdText;
        private string _gpsIdText;

        public Dictionary<string, string> CustomerGuids = new Dictionary<string, string>() { { "DeveloperLocal", "00000000-0000-0000-0000-000000000000" } };

        /// <summary>
        /// Each command is assigned once in the constructor, and the private setters keep the
        /// instances that the casts in TestInProgress re-query.
        /// </summary>
        public ICommand SaveEnvironmentCommand { get; private set; }
        public ICommand TestLocationLookupCommand { get; private set; }
        public ICommand ClearLocationsCommand { get; private set; }
        public ICommand ClearOfflineEventsCommand { get; private set; }
        public ICommand ClearLogsCommand { get; private set; }
        public ICommand TestCrashCommand { get; private set; }
        public ICommand TestOptionalUpdateCommand { get; private set; }
        public ICommand DisableMainAccountCommand { get; private set; }
        public ICommand TestOfflineIntervalCheck { get; private set; }
        public ICommand ClearRecentJobList { get; private set; }
        public ICommand GPSGeofenceWarn { get; private set; }
        public ICommand GPSGeofenceAlert { get; private set; }

        public DebugViewModel()
        {
            // The environment name arrives as the command parameter. Picking the current
            // environment does nothing, while a different one first wipes offline events, both
            // idempotent request queues, activity notes and every stored account.
            SaveEnvironmentCommand = new Command<string>(
                (string envName) =>
                {
                    // Reset the app state if the environment is different.
                    if (!NorriNoService.Instance.SelectedEnvironment.Equals(envName))
                    {
                        OfflineEventDatabase.DeleteAll();
                        OfflineEventDatabase.DeleteAllIdempotentRequest("timesheet/syncofflineevents");
                        OfflineEventDatabase.DeleteAllIdempotentRequest("app/telemetry");
                        ActivityNoteDatabase.DeleteAllActivityNotes();
                        // Save runs after RemoveAllAccounts so that what the account manager saves
                        // is the emptied list.
                        AccountManager.Instance.RemoveAllAccounts();
                        AccountManager.Instance.Save();
                        // The selection changes only after the wipe, so the new environment is
                        // never selected while the old data remains.
                        NorriNoService.Instance.SelectedEnvironment = envName;
                    }
                },
                (args) =>
                {
                    return !TestInProgress;
                });

            // The customer is checked before the account, so with neither present the user sees
            // the missing-customer alert.
            TestLocationLookupCommand = new Command(async () =>
            {
                if (string.IsNullOrEmpty(LocationLookupCustomer))
                {
                    NotificationCenter.Send("Alert", new AlertNotification { Title = "Error", Message = "Location lookup requires a customer." });
                    return;
                }

                Account account = AccountManager.Instance.CurrentAccount;
                if (account != null)
                {
                    // The flag is raised only after both checks pass, so the early return and the
                    // no-account branch never leave the commands disabled.
                    TestInProgress = true;
                    Guid customerGuid = GuidHelper.ParseString(LocationLookupCustomer);
                    try
                    {
                        // ClockEventId and GpsId are whatever the text fields last parsed, or 0 if
                        // they never held a number.
                        await NotificationHandler.Instance.HandlePositionLookupAsync(15, customerGuid, account.EmployeeGuid, ClockEventId, GpsId);

                        NotificationCenter.Send("Alert", new AlertNotification { Title = "Success", Message = "Location lookup finished. Check your DB." });
                    }
                    catch (Exception ex)
                    {
                        // The catch swallows the failure after reporting it on the Error channel,
                        // so the line below still clears TestInProgress.
                        NotificationCenter.Send("Error", ex);
                    }
                    TestInProgress = false;
                }
                else
                {
                    NotificationCenter.Send("Alert", new AlertNotification { Title = "Error", Message = "Lookup requires an account." });
                }
            },
            () => 
            {
                return !TestInProgress;
            });

            // The flag goes up before the confirmation dialog is awaited, so no other command can
            // start while it is open, and it is cleared whether the user answers Yes or No.
            ClearLocationsCommand = new Command(async () =>
            {
                TestInProgress = true;
                bool ok = await Application.Current.MainPage.DisplayAlert("Confirm", "This will delete every location in the DB. Continue?", "Yes", "No");
                if (ok)
                {
                    LocationDatabase.DeleteAll();
                }
                TestInProgress = false;
            },
            () =>
            {
                return !TestInProgress;
            });

            // Clears the sync request queue and activity notes along with the events, leaving the
            // telemetry queue that the environment switch also clears, then refreshes the badge to
            // match the emptied table.
            ClearOfflineEventsCommand = new Command(async () =>
            {
                TestInProgress = true;
                bool ok = await Application.Current.MainPage.DisplayAlert("Confirm", "This will delete every offline event in the DB. Continue?", "Yes", "No");
                if (ok)
                {
                    OfflineEventDatabase.DeleteAll();
                    OfflineEventDatabase.DeleteAllIdempotentRequest("timesheet/syncofflineevents");
                    ActivityNoteDatabase.DeleteAllActivityNotes();
                    OfflineEventsManager.Instance.UpdateBadge();
                }
                TestInProgress = false;
            },
            () =>
            {
                return !TestInProgress;
            });

            // Same confirm-then-delete pattern as ClearLocationsCommand, applied to the log table.
            ClearLogsCommand = new Command(async () =>
            {
                TestInProgress = true;
                bool ok = await Application.Current.MainPage.DisplayAlert("Confirm", "This will delete every log in the DB. Continue?", "Yes", "No");
                if (ok)
                {
                    LogDatabase.DeleteAllLogs();
                }
                TestInProgress = false;
            },
            () =>
            {
                return !TestInProgress;
            });

            // On Yes the exception leaves the async handler, so the line clearing TestInProgress
            // runs only when the user answers No.
            TestCrashCommand = new Command(async () =>
            {
                TestInProgress = true;
                bool ok = await Application.Current.MainPage.DisplayAlert("Confirm", "This will crash your app. Are you really sure you want to do this?", "Yes", "No");
                if (ok)
                {
                    throw new Exception("Barf crash");
                }
                TestInProgress = false;
            },
            () =>
            {
                return !TestInProgress;
            });

            // Sends the optional-update notification with a fixed URL as its payload; the flag is
            // set and cleared within the same synchronous call.
            TestOptionalUpdateCommand = new Command(() =>
            {
                TestInProgress = true;
                NotificationCenter.Send("OptionalUpdateAvailable", "https://www.google.ca");
                TestInProgress = false;
            },
            () => 
            {
                return !TestInProgress;
            });

            // Disables the current account by its employee GUID and reports success; with no
            // current account it only shows an error alert.
            DisableMainAccountCommand = new Command(() =>
            {
                TestInProgress = true;
                if (AccountManager.Instance.CurrentAccount != null)
                {
                    AccountManager.Instance.DisableAccount(AccountManager.Instance.CurrentAccount.EmployeeGuid);
                    NotificationCenter.Send("Alert", new AlertNotification { Title = "Success", Message = "Main account disabled." });
                }
                else
                {
                    NotificationCenter.Send("Alert", new AlertNotification { Title = "Error", Message = "There is no main account!" });
                }
                TestInProgress = false;
            },
            () =>
            {
                return !TestInProgress;
            });

            // Marks the internet as unavailable on the offline events manager; nothing here sets
            // it back to true.
            TestOfflineIntervalCheck = new Command(() =>
            {
                TestInProgress = true;
                OfflineEventsManager.Instance.InternetAvailable = false;
                TestInProgress = false;
            },
            () =>
            {
                return !TestInProgress;
            });

            // Empties both recent-use lists on the current account, and does nothing when there is
            // no account.
            ClearRecentJobList = new Command(() =>
            {
                TestInProgress = true;
                if (AccountManager.Instance.CurrentAccount != null)
                {
                    AccountManager.Instance.CurrentAccount.RecentlyUsedJobs.Clear();
                    AccountManager.Instance.CurrentAccount.RecentlyUsedServiceItems.Clear();
                }
                TestInProgress = false;
            },
            () =>
            {
                return !TestInProgress;
            });

            // Sends a geofence violation on the warn-on-exit channel with no location check; this
            // command and the next one never raise TestInProgress.
            GPSGeofenceWarn = new Command(() =>
            {
                NotificationCenter.Send("GeofenceWarnOnExit", new Notifications.GeofenceViolationNotification { message = "Debug leaving geofence" });
            },
            () =>
            {
                return !TestInProgress;
            });

            // Raises a local location notification through the platform dependency service held by
            // AppGlobals.
            GPSGeofenceAlert = new Command(() =>
            {
                AppGlobals.Instance.vCDependencyService.SendLocationNofication("Geofence Exited", "Debug leaving geofence alert");
            },
            () =>
            {
                return !TestInProgress;
            });
        }
    }
}
