using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

using PelbeRa;
using PelbeRa.Core.Exceptions;
using PelbeRa.Core.Models;
using PelbeRa.Core.Requests;
using PelbeRa.Core.Responses;

using NorriNo.Models;
using NorriNo.Toolkit;
using NorriNo.Database;

namespace NorriNo.Business
{
    /// <summary>
    /// Keeps the offline queue: clock and GPS events stored while the server cannot be reached,
    /// and their sync once it can. Also tracks whether the internet is available.
    /// </summary>
    public sealed class OfflineEventsManager
    {
        private static readonly OfflineEventsManager _instance = new OfflineEventsManager();

        public const string ConnectivityStatusChangedNotification = "ConnectivityStatusChangedNotification";
        public const string OfflineSyncCountChanged = "OfflineSyncCountChanged";
        public const string OfflineSyncStartedNotification = "OfflineSyncStartedNotification";
        public const string OfflineSyncCompletedNotification = "OfflineSyncCompletedNotification";

        const string OfflineClockSyncRoute = "timesheet/syncofflineevents";
        const string AppTelemetryRoute = "app/telemetry";
        // While offline the connection is checked again at this interval.
        const int ConnectivityCheckIntervalMs = 30000;

        readonly SemaphoreSlim _syncLock = new SemaphoreSlim(1, 1);
        readonly object _timerLock = new object();
        Timer _connectivityTimer;
        bool _checkingConnectivity;

        public static OfflineEventsManager Instance
        {
            get { return _instance; }
        }

        private OfflineEventsManager()
        {
        }

        private bool _internetAvailable = true;
        public bool InternetAvailable
        {
            get { return _internetAvailable; }
            set
            {
                if (_internetAvailable == value)
                {
                    return;
                }
                _internetAvailable = value;
                Logger.LogInfo("OfflineEventsManager: InternetAvailable=" + value);
                if (value)
                {
                    StopConnectivityCheck();
                }
                else
                {
                    StartConnectivityCheck();
                }
                // The menu's status label is bound, so the app hears of it on the main thread.
                NotificationCenter.SendOnMainThread(ConnectivityStatusChangedNotification);
            }
        }

        private bool _forceOfflineMode;
        public bool ForceOfflineMode
        {
            get { return _forceOfflineMode; }
            set
            {
                _forceOfflineMode = value;
                Logger.LogInfo("OfflineEventsManager: ForceOfflineMode=" + value);
                if (!value && !_internetAvailable)
                {
                    // Leaving the forced mode checks the connection at once.
                    CheckConnectivity();
                }
            }
        }

        public bool IsSyncing { get; private set; }

        public DateTimeOffset LastSyncTime { get; private set; } = DateTimeOffset.UtcNow;

        public bool IsOnlineOperationAllowed()
        {
            return InternetAvailable && !ForceOfflineMode;
        }

        #region Connectivity check
        void StartConnectivityCheck()
        {
            lock (_timerLock)
            {
                if (_connectivityTimer == null)
                {
                    _connectivityTimer = new Timer((state) => { CheckConnectivity(); }, null, ConnectivityCheckIntervalMs, ConnectivityCheckIntervalMs);
                }
            }
        }

        void StopConnectivityCheck()
        {
            lock (_timerLock)
            {
                if (_connectivityTimer != null)
                {
                    _connectivityTimer.Dispose();
                    _connectivityTimer = null;
                }
            }
        }

        /// <summary>
        /// Asks the server for the current account's organisation. An answer of any kind means the
        /// server is reachable again; the queue is then synced.
        /// </summary>
        async void CheckConnectivity()
        {
            if (_checkingConnectivity || ForceOfflineMode)
            {
                return;
            }
            var account = AccountManager.Instance.CurrentAccount;
            if (account == null)
            {
                return;
            }

            _checkingConnectivity = true;
            bool reachable = false;
            try
            {
                Logger.LogInfo("OfflineEventsManager: checking connectivity");
                await NorriNoService.Instance.RefreshOrgConAsync(account, false);
                reachable = true;
            }
            catch (InternetUnavailableException)
            {
            }
            catch (TimeoutException)
            {
            }
            catch (APIException ex)
            {
                // The server answered, so it can be reached.
                Logger.LogException(ex);
                reachable = true;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            _checkingConnectivity = false;
            if (reachable)
            {
                InternetAvailable = true;
                await SyncEventsAsync(1);
            }
        }

        /// <summary>
        /// Called on the offline branches: a clock call that failed for lack of connection (or the
        /// forced offline mode) means the internet is gone until the check finds it again.
        /// </summary>
        void NoteOfflineFallback()
        {
            InternetAvailable = false;
        }
        #endregion

        #region Sync
        public async Task SyncEventsAsync(int retries = 3)
        {
            if (!IsOnlineOperationAllowed())
            {
                Logger.LogInfo("SyncEventsAsync: offline, nothing sent");
                return;
            }

            await _syncLock.WaitAsync();
            var errorDict = new Dictionary<long, string>();
            try
            {
                StartSync();
                foreach (var account in AccountManager.Instance.GetAccountsList())
                {
                    if (!await SyncAccountAsync(account, retries, errorDict))
                    {
                        break;
                    }
                }
            }
            finally
            {
                FinishSync(errorDict);
                _syncLock.Release();
            }
        }

        public async Task SyncEventsAsync(Account account)
        {
            if (account == null || !IsOnlineOperationAllowed())
            {
                return;
            }

            await _syncLock.WaitAsync();
            var errorDict = new Dictionary<long, string>();
            try
            {
                StartSync();
                await SyncAccountAsync(account, 3, errorDict);
            }
            finally
            {
                FinishSync(errorDict);
                _syncLock.Release();
            }
        }

        void StartSync()
        {
            IsSyncing = true;
            NotificationCenter.Send(OfflineSyncStartedNotification);
        }

        void FinishSync(Dictionary<long, string> errorDict)
        {
            IsSyncing = false;
            LastSyncTime = DateTimeOffset.UtcNow;
            UpdateBadge();
            NotificationCenter.Send<Dictionary<long, string>>(OfflineSyncCompletedNotification, errorDict);
        }

        /// <summary>
        /// Sends one account's queue: bundled clock events first, then old-version clock events and
        /// GPS events, then telemetry and activity notes. Returns false when the connection was
        /// lost, so the remaining accounts are not tried.
        /// </summary>
        async Task<bool> SyncAccountAsync(Account account, int retries, Dictionary<long, string> errorDict)
        {
            Logger.LogInfo("SyncEventsAsync: syncing employee " + account.EmployeeGuid);
            try
            {
                OfflineEventDatabase.MakeIdempotentOfflineClockSyncRequest(account.EmployeeGuid);
                var clockRequests = OfflineEventDatabase.GetIdempotentRequests(account.EmployeeGuid, OfflineClockSyncRoute).OrderBy(r => r.Id).ToList();
                foreach (var request in clockRequests)
                {
                    List<OfflineClockEvent> events;
                    try
                    {
                        events = JArray.Parse(request.Body).ToObject<List<OfflineClockEvent>>();
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("Corrupted offline sync package in database, dropping it.");
                        Logger.LogException(ex);
                        OfflineEventDatabase.DeleteIdempotentRequest(request.Id);
                        continue;
                    }

                    if (!await NorriNoService.Instance.SendOfflineClockEvents(account, request.IdempotentKey, events))
                    {
                        // Kept for the next sync, in order.
                        break;
                    }
                    OfflineEventDatabase.DeleteIdempotentRequest(request.Id);
                }

                var oldEvents = GetOfflineClockEvents(account, true).ToList();
                if (oldEvents.Count > 0)
                {
                    var errors = await NorriNoService.Instance.SendOfflineEvents(account, oldEvents, retries);
                    foreach (var error in errors)
                    {
                        errorDict[error.Key] = error.Value;
                    }
                }

                AppTelemetryEventDatabase.MakeIdempotentSyncRequests(account.EmployeeGuid);
                var telemetryRequests = OfflineEventDatabase.GetIdempotentRequests(account.EmployeeGuid, AppTelemetryRoute).OrderBy(r => r.Id).ToList();
                foreach (var request in telemetryRequests)
                {
                    if (!await NorriNoService.Instance.SendAppTelemetryEvents(account, request.IdempotentKey, request.Body))
                    {
                        break;
                    }
                    OfflineEventDatabase.DeleteIdempotentRequest(request.Id);
                }

                SendActivityNotes(account);
            }
            catch (InternetUnavailableException ex)
            {
                Logger.LogException(ex);
                NoteOfflineFallback();
                return false;
            }
            catch (TimeoutException ex)
            {
                Logger.LogException(ex);
                NoteOfflineFallback();
                return false;
            }
            catch (Exception ex)
            {
                Logger.LogError("SyncEventsAsync: sync failed for employee " + account.EmployeeGuid);
                Logger.LogException(ex);
            }
            return true;
        }

        /// <summary>
        /// Uploads the account's pending clock photos. The upload runs in the background and its
        /// outcome comes back through the uploader events in NorriNoService.
        /// </summary>
        public void SendActivityNotes(Account account)
        {
            // The upload is made with the current account's credentials.
            if (account == null || account != AccountManager.Instance.CurrentAccount || !IsOnlineOperationAllowed())
            {
                return;
            }

            foreach (var note in ActivityNoteDatabase.GetActivityNotes(account.EmployeeGuid))
            {
                // A note still sending is left alone unless its attempt is old (the app was
                // stopped while sending).
                if (note.State == NorriNo.Database.Models.ActivityNoteState.Sending &&
                    DateTimeOffset.UtcNow - note.LastSendAttemptDate < TimeSpan.FromMinutes(10))
                {
                    continue;
                }

                note.State = NorriNo.Database.Models.ActivityNoteState.Sending;
                note.Progress = 0;
                note.LastSendAttemptDate = DateTimeOffset.UtcNow;
                ActivityNoteDatabase.UpdateActivityNote(note);
                try
                {
                    NorriNoService.Instance.SendActivityNoteFile(note);
                }
                catch (Exception ex)
                {
                    Logger.LogError("SendActivityNotes: unable to send " + note.FilePath);
                    Logger.LogException(ex);
                    note.Retries++;
                    if (note.Retries > 5)
                    {
                        ActivityNoteDatabase.DeleteByFileName(note.FilePath);
                    }
                    else
                    {
                        note.State = NorriNo.Database.Models.ActivityNoteState.Error;
                        ActivityNoteDatabase.UpdateActivityNote(note);
                    }
                }
            }
        }
        #endregion

        #region Queue
        /// <summary>
        /// Pending clock events and sync packages of the current account.
        /// </summary>
        public int GetEventCount()
        {
            var account = AccountManager.Instance.CurrentAccount;
            if (account == null)
            {
                return 0;
            }
            return OfflineEventDatabase.Count(account.EmployeeGuid);
        }

        public void UpdateBadge()
        {
            NotificationCenter.Send<int>(OfflineSyncCountChanged, GetEventCount());
        }

        /// <summary>
        /// Groups the stored events by shift: a clock in, the clock out of the same shift and the
        /// GPS events sent during it. With oldEventsOnly only clock events of an older database
        /// version are taken (the ones not sent as a sync package); GPS events are always taken.
        /// </summary>
        public IEnumerable<ProcessedOfflineEvent> GetOfflineClockEvents(Account account, bool oldEventsOnly)
        {
            var events = oldEventsOnly ? OfflineEventDatabase.GetOldOfflineClockEvents(account.EmployeeGuid)
                                       : OfflineEventDatabase.GetOfflineClockEvents(account.EmployeeGuid);
            events.AddRange(OfflineEventDatabase.GetOfflineGpsEvents(account.EmployeeGuid));

            var groups = new List<ProcessedOfflineEvent>();
            var shifts = new Dictionary<long, ProcessedOfflineEvent>();
            foreach (var evt in events.OrderBy(e => e.UniqueId))
            {
                long shiftId = evt.GetClockEventId();
                ProcessedOfflineEvent group;
                if (evt.Type == PelbeRa.Core.Models.OfflineEvent.EventType.ClockIn)
                {
                    group = new ProcessedOfflineEvent { ClockInEvent = evt, RequestGuid = evt.UniqueGuid };
                    groups.Add(group);
                    shifts[shiftId] = group;
                }
                else if (evt.Type == PelbeRa.Core.Models.OfflineEvent.EventType.ClockOut)
                {
                    if (shifts.TryGetValue(shiftId, out group) && group.ClockOutEvent == null)
                    {
                        group.ClockOutEvent = evt;
                    }
                    else
                    {
                        group = new ProcessedOfflineEvent { ClockOutEvent = evt, RequestGuid = evt.UniqueGuid };
                        groups.Add(group);
                        shifts[shiftId] = group;
                    }
                }
                else
                {
                    if (shifts.TryGetValue(shiftId, out group))
                    {
                        group.GpsLocations.Add(evt);
                    }
                    else
                    {
                        group = new ProcessedOfflineEvent { RequestGuid = evt.UniqueGuid };
                        group.GpsLocations.Add(evt);
                        groups.Add(group);
                        shifts[shiftId] = group;
                    }
                }
            }
            return groups;
        }

        NorriNo.Database.Models.OfflineEvent StoreEvent(Guid employeeGuid, int type, long rootId, Guid? rootGuid, string body)
        {
            var evt = new NorriNo.Database.Models.OfflineEvent
            {
                EmployeeGuid = employeeGuid,
                Type = type,
                RootId = rootId,
                RootGuid = rootGuid,
                Body = body,
                CreateDate = DateTimeOffset.UtcNow
            };
            if (type == NorriNo.Database.Models.OfflineEvent.TypeClockIn)
            {
                // A clock in starts a new shift named by its own guid.
                evt.RootGuid = evt.UniqueGuid;
            }
            if (!OfflineEventDatabase.Insert(evt))
            {
                throw new InvalidOperationException("Unable to store the offline event");
            }
            Logger.LogInfo(string.Format("Stored offline event type={0} employee={1} id={2}", type, employeeGuid, evt.Id));
            return evt;
        }

        static ClockInRequest CopyClockIn(GroupClockInRequest request, Guid employeeGuid)
        {
            var single = new ClockInRequest
            {
                EmployeeGuid = employeeGuid,
                JobGuid = request.JobGuid,
                ServiceItemGuid = request.ServiceItemGuid,
                DeviceToken = request.DeviceToken,
                NotificationsEnabled = request.NotificationsEnabled
            };
            CopyCommonParams(request, single);
            single.Geofences = request.Geofences;
            return single;
        }

        static void CopyCommonParams(BaseClockRequest from, BaseClockRequest to)
        {
            to.Report = from.Report;
            to.CustomFieldValues = from.CustomFieldValues;
            to.GpsAuthStatus = from.GpsAuthStatus;
            to.Location = from.Location;
            to.GpsError = from.GpsError;
            to.DevicePlatform = from.DevicePlatform;
            to.Flags = from.Flags;
        }

        /// <summary>
        /// Stores the clock in and answers as the server would. The clock-in time is the time it
        /// was stored; the server takes the event's own time when it is synced.
        /// </summary>
        public Task<ClockInResponse> ClockIn(Account account, ClockInRequest request)
        {
            Logger.LogFunction();
            NoteOfflineFallback();

            var evt = StoreEvent(request.EmployeeGuid ?? account.EmployeeGuid, NorriNo.Database.Models.OfflineEvent.TypeClockIn, 0, null, request.ToOfflineEventJsonString());
            UpdateBadge();

            var state = new State
            {
                ClockState = ClockState.ClockedIn,
                ClockInTime = evt.CreateDate,
                CurrentJobGuid = request.JobGuid,
                CurrentServiceItemGuid = request.ServiceItemGuid,
                RootId = evt.Id,
                RootGuid = evt.RootGuid
            };
            return Task.FromResult(new ClockInResponse(state));
        }

        public Task<ClockOutResponse> ClockOut(Account account, ClockOutRequest request)
        {
            Logger.LogFunction();
            NoteOfflineFallback();

            var employeeGuid = request.EmployeeGuid ?? account.EmployeeGuid;
            var currentState = account.OrgCon.CurrentState;
            Guid? rootGuid = account.GetLocalClockEventRootGuid(employeeGuid) ?? currentState?.RootGuid;
            StoreEvent(employeeGuid, NorriNo.Database.Models.OfflineEvent.TypeClockOut, currentState?.RootId ?? 0, rootGuid, request.ToOfflineEventJsonString());
            UpdateBadge();

            return Task.FromResult(new ClockOutResponse(new State { ClockState = ClockState.ClockedOut }));
        }

        /// <summary>
        /// Stores one clock in per employee; employees already clocked in are reported as not
        /// clocked in.
        /// </summary>
        public Task<GroupClockInResponse> GroupClockIn(Account account, GroupClockInRequest request)
        {
            Logger.LogFunction();
            NoteOfflineFallback();

            var response = new GroupClockInResponse();
            foreach (var employeeGuid in request.EmployeeGuids)
            {
                if (account.IsClockedInLocally(employeeGuid))
                {
                    response.ClockedIn.Add(new GroupClockInResponseItem { EmployeeGuid = employeeGuid, ClockedIn = false });
                    continue;
                }
                var evt = StoreEvent(employeeGuid, NorriNo.Database.Models.OfflineEvent.TypeClockIn, 0, null, CopyClockIn(request, employeeGuid).ToOfflineEventJsonString());
                response.ClockedIn.Add(new GroupClockInResponseItem { EmployeeGuid = employeeGuid, ClockedIn = true, RootId = evt.Id, RootGuid = evt.RootGuid });
            }
            UpdateBadge();
            return Task.FromResult(response);
        }

        /// <summary>
        /// Stores one clock out per employee clocked in; the others are reported as not clocked
        /// out.
        /// </summary>
        public Task<GroupClockOutResponse> GroupClockOut(Account account, GroupClockOutRequest request)
        {
            Logger.LogFunction();
            NoteOfflineFallback();

            var response = new GroupClockOutResponse();
            foreach (var employeeGuid in request.EmployeeGuids)
            {
                Guid? rootGuid = account.GetLocalClockEventRootGuid(employeeGuid);
                if (rootGuid == null)
                {
                    response.ClockedOut.Add(new GroupClockOutResponseItem(employeeGuid, false));
                    continue;
                }
                var single = new ClockOutRequest { EmployeeGuid = employeeGuid };
                CopyCommonParams(request, single);
                long rootId = employeeGuid == account.EmployeeGuid ? (account.OrgCon.CurrentState?.RootId ?? 0) : 0;
                StoreEvent(employeeGuid, NorriNo.Database.Models.OfflineEvent.TypeClockOut, rootId, rootGuid, single.ToOfflineEventJsonString());
                response.ClockedOut.Add(new GroupClockOutResponseItem(employeeGuid, true));
            }
            UpdateBadge();
            return Task.FromResult(response);
        }

        /// <summary>
        /// Stores the positions as one GPS event of the current shift.
        /// </summary>
        public Task UpdatePosition(Account account, UpdatePositionRequest request)
        {
            Logger.LogFunction();
            var currentState = account.OrgCon.CurrentState;
            StoreEvent(account.EmployeeGuid, NorriNo.Database.Models.OfflineEvent.TypeGpsUpdate, currentState?.RootId ?? 0,
                       account.GetLocalClockEventRootGuidForMainUser(), request.ToOfflineEventJsonString());
            return Task.CompletedTask;
        }
        #endregion
    }
}
