using System;
using System.Collections.Generic;
using System.IO;

using Newtonsoft.Json;
using NorriNo.Business;
using NorriNo.Droid.Models;
using NorriNo.Models;
using NorriNo.Toolkit;
using PelbeRa.Core.Models;

namespace NorriNo.Droid.Business
{
    /// <summary>
    /// Device-wide data kept as JSON files in the app's files folder: the current app settings,
    /// an alert saved while in the background, and the geofence state.
    /// </summary>
    public class DeviceDataStore : IDeviceDataStore
    {
        static string appSettingsFilename = "appsettings.json";
        static string displayAlertFilename = "displayalert.json";
        static string geofenceStateFilename = "geofencestate.json";

        object _lock = new object();

        private string GetPath(string filename)
        {
            return Path.Combine(Android.App.Application.Context.FilesDir.Path, filename);
        }

        private T Load<T>(string filename) where T : class
        {
            lock (_lock)
            {
                try
                {
                    string path = GetPath(filename);
                    if (File.Exists(path))
                    {
                        return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                return null;
            }
        }

        private void Save(string filename, object value)
        {
            lock (_lock)
            {
                try
                {
                    File.WriteAllText(GetPath(filename), JsonConvert.SerializeObject(value));
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }
        }

        private void Delete(string filename)
        {
            lock (_lock)
            {
                File.Delete(GetPath(filename));
            }
        }

        /// <summary>
        /// Never null: without saved settings the defaults are returned.
        /// </summary>
        public AppSettings LoadAppSettings()
        {
            return Load<AppSettings>(appSettingsFilename) ?? new AppSettings();
        }

        public void SaveAppSettings(AppSettings appSettings)
        {
            Save(appSettingsFilename, appSettings);
        }

        public void DeleteAppSettings()
        {
            Delete(appSettingsFilename);
        }

        public void SaveDisplayAlert(DisplayAlert displayAlert)
        {
            Save(displayAlertFilename, displayAlert);
        }

        /// <summary>
        /// Returns the saved alert once and forgets it; null when none is pending.
        /// </summary>
        public DisplayAlert GetDisplayAlert()
        {
            lock (_lock)
            {
                DisplayAlert displayAlert = Load<DisplayAlert>(displayAlertFilename);
                Delete(displayAlertFilename);
                return displayAlert;
            }
        }

        public void SaveGeofenceState(Dictionary<Guid, List<Geofence>> activeGeofences, Dictionary<Guid, List<Geofence>> queuedGeofences)
        {
            Save(geofenceStateFilename, new GeofenceState { Active = activeGeofences, Queued = queuedGeofences });
        }

        /// <summary>
        /// Both dictionaries are never null; they are empty when nothing was saved.
        /// </summary>
        public void LoadGeofenceState(out Dictionary<Guid, List<Geofence>> activeGeofences, out Dictionary<Guid, List<Geofence>> queuedGeofences)
        {
            GeofenceState state = Load<GeofenceState>(geofenceStateFilename);
            activeGeofences = state?.Active ?? new Dictionary<Guid, List<Geofence>>();
            queuedGeofences = state?.Queued ?? new Dictionary<Guid, List<Geofence>>();
        }
    }
}
