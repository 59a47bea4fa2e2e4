/*
 * Tracks the last-seen high-precision mode and location authorization state. Each is cached in
 * memory and persisted as JSON in the app_telemetry_kv table. The update methods compare a new
 * state with the cache and report Inserted, Updated or NoChange, which a caller can use to decide
 * whether to send a change event. Event methods serialize the payload into an AppTelemetryEvent
 * row through AppTelemetryEventDatabase. Change events also prompt OfflineEventsManager to sync,
 * while the terminated event is only stored.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;
using NorriNo.Database;
using NorriNo.Database.Models;
using NorriNo.Toolkit;


namespace NorriNo.Business
{
    public class AppTelemetryManager
    {
        public enum StateUpdateResult
        {
            Inserted,
            Updated,
            NoChange
        }

        private static readonly AppTelemetryManager _instance = new AppTelemetryManager();

        private HighPrecisionState _lastSeenHighPrecisionState = null;

        private LocationAuthorizationState _lastSeenLocationAuthorizationState = null;

        private bool? _HaveWeShownTheNotificationRationaleYet = null;

        public static AppTelemetryManager Instance
        {
            get { return _instance; }
        }

        public bool IsSyncing
        {
            get; private set;
        } = false;

        /// <summary>
        /// A private constructor, so the only instance is Instance.
        /// </summary>
        private AppTelemetryManager()
        {
        }

        /// <summary>
        /// Deserializes the first matching row's JSON. With no row the result is default(T), which
        /// is null for the state classes used here.
        /// </summary>
        private T loadKv<T>(string keyToLoad)
        {
            AppTelemetryKv kv = NorriNoDatabase.Instance.Query<AppTelemetryKv>("SELECT * FROM app_telemetry_kv WHERE key=?", keyToLoad).FirstOrDefault();
            if( kv != null )
            {
                return JsonConvert.DeserializeObject<T>(kv.jsonData);
            }
            return default(T);
        }

        /// <summary>
        /// Works as an upsert: UPDATE first, and INSERT only when no row matched. Returns true when
        /// a row changed. Database exceptions are logged and give false, but serialization by
        /// JObject.FromObject happens outside the try and can still throw.
        /// </summary>
        private bool saveKv<T>(string key, T val )
        {
            JObject t = JObject.FromObject(val);
            string str = t.ToString();
            try
            {
                int rowsChanged = NorriNoDatabase.Instance.Execute("UPDATE app_telemetry_kv SET value=? WHERE key=?", str, key);
                if( rowsChanged == 0 )
                {
                    rowsChanged = NorriNoDatabase.Instance.Execute("INSERT INTO app_telemetry_kv (key,value) VALUES (?,?)", key, str);
                    return rowsChanged > 0;
                }
                return rowsChanged > 0;
            }
            catch( Exception ex)
            {
                Logger.LogException(ex);
            }
            return false;
        }


        private HighPrecisionState loadLastSeendHighPrecsionState()
        {
            var key = AppTelemetryKvKey.HighPrecisionMode.ToString();
            return loadKv<HighPrecisionState>(key);
        }

        public HighPrecisionState getLastSeenHighPrecisionState()
        {
            // A missing row leaves the cache null, so the database is queried again on every call
            // until a state is saved.
            if( _lastSeenHighPrecisionState == null )
            {
                _lastSeenHighPrecisionState = loadLastSeendHighPrecsionState();
            }
            return _lastSeenHighPrecisionState;
        }

        public StateUpdateResult updateLastSeenHighPrecisionState( OnOff newState )
        {
            // Inserted reflects only the in-memory cache. If no earlier get has loaded a stored
            // row, saveKv's UPDATE overwrites that row and the result is still Inserted. The
            // return value of saveKv is ignored, so the cache changes even when persisting fails.
            if( _lastSeenHighPrecisionState == null )
            {
                _lastSeenHighPrecisionState = new HighPrecisionState { state = newState };
                saveKv<HighPrecisionState>(AppTelemetryKvKey.HighPrecisionMode.ToString(), _lastSeenHighPrecisionState);
                return StateUpdateResult.Inserted;
            }
            else if(newState != _lastSeenHighPrecisionState.state )
            {
                // The cached object is changed in place, so a reference returned earlier by
                // getLastSeenHighPrecisionState also sees the new state.
                _lastSeenHighPrecisionState.state = newState;
                saveKv<HighPrecisionState>(AppTelemetryKvKey.HighPrecisionMode.ToString(), _lastSeenHighPrecisionState);
                return StateUpdateResult.Updated;
            }
            return StateUpdateResult.NoChange;
        }


        private LocationAuthorizationState loadLastSeendLocationAuthorizationState()
        {
            var key = AppTelemetryKvKey.LocationAuthorization.ToString();
            return loadKv<LocationAuthorizationState>(key);
        }

        public LocationAuthorizationState getLastSeenLocationAuthorizationState()
        {
            if (_lastSeenLocationAuthorizationState == null)
            {
                _lastSeenLocationAuthorizationState = loadLastSeendLocationAuthorizationState();
            }
            return _lastSeenLocationAuthorizationState;
        }

        public StateUpdateResult updateLastSeenLocationAuthorizationState( LocationAuthorization newState)
        {
            // Same cache-then-persist rules as updateLastSeenHighPrecisionState.
            if (_lastSeenLocationAuthorizationState == null)
            {
                _lastSeenLocationAuthorizationState = new LocationAuthorizationState { state = newState };
                saveKv<LocationAuthorizationState>(AppTelemetryKvKey.LocationAuthorization.ToString(), _lastSeenLocationAuthorizationState);
                return StateUpdateResult.Inserted;
            }
            else if (newState != _lastSeenLocationAuthorizationState.state)
            {
                _lastSeenLocationAuthorizationState.state = newState;
                saveKv<LocationAuthorizationState>(AppTelemetryKvKey.LocationAuthorization.ToString(), _lastSeenLocationAuthorizationState);
                return StateUpdateResult.Updated;
            }
            return StateUpdateResult.NoChange;
        }

        public async Task SendTelemetryLocationAuthorizationChangedEvent(Models.Account account, AppTelemetrLocationAuthorizationChanged changeEvent)
        {
            // The caller's event is serialized whole, so its Type must already be set; this method
            // does not set it. Its EventDate is copied onto the stored row.
            JObject obj = JObject.FromObject(changeEvent);
            string json = obj.ToString();

            AppTelemetryEvent evt = new AppTelemetryEvent
            {
                EmployeeGuid = account.EmployeeGuid,
                EventDate = changeEvent.EventDate,
                JsonData = json
            };
            await SendTelemetryEvent(evt);
        }

        public async Task SendTelemetryLocationSettingChangedEvent( Models.Account account, AppTelemetryHighPrecisionModeChanged changeEvent )
        {
            JObject obj = JObject.FromObject(changeEvent);
            string json = obj.ToString();

            AppTelemetryEvent evt = new AppTelemetryEvent
            {
                EmployeeGuid = account.EmployeeGuid,
                EventDate = changeEvent.EventDate,
                JsonData = json
            };
            await SendTelemetryEvent(evt);
        }

        /// <summary>
        /// Stored on the calling thread without signalling a sync, and the save result is ignored.
        /// The root GUID goes only into the JSON payload.
        /// </summary>
        public void SaveTelemetryAppTerminatedEvent( Models.Account account, Guid rootGuid )
        {
            AppTelemetryAppTerminated evt = new AppTelemetryAppTerminated
            {
                EventDate = DateTime.UtcNow,
                Type = AppTelemetryEventType.AppTerminated,
                RootGuid = rootGuid
            };
            JObject obj = JObject.FromObject(evt);
            string json = obj.ToString();

            AppTelemetryEvent finalEvent = new AppTelemetryEvent
            {
                EmployeeGuid = account.EmployeeGuid,
                EventDate = evt.EventDate,
                JsonData = json
            };
            AppTelemetryEventDatabase.SaveToSendTelemetryEvent(finalEvent);
        }

        private async Task SendTelemetryEvent( AppTelemetryEvent evt )
        {
            // Task.Run moves the database write off the caller's thread. The sync is only started
            // from inside the lambda and not awaited here.
            await Task.Run(() =>
            {
                if (AppTelemetryEventDatabase.SaveToSendTelemetryEvent(evt))
                {
                    Logger.LogInfo("AppTelemetry event stored - signalling SyncEventsAsync");
                    OfflineEventsManager.Instance.SyncEventsAsync(5);
                }
                else
                {
                    Logger.LogError("AppTelemetry - failed to insert telemetry event!");
                }
            });
        }

    }
}
