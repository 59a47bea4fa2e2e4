using System;
using System.Collections.Generic;
using NorriNo.Models;

namespace NorriNo.Business
{
    /// <summary>
    /// Per-device storage of the app settings, the pending display alert and the geofence state.
    /// </summary>
    public interface IDeviceDataStore
    {
        PelbeRa.Core.Models.AppSettings LoadAppSettings();

        void SaveAppSettings(PelbeRa.Core.Models.AppSettings appSettings);

        void DeleteAppSettings();

        void SaveDisplayAlert(DisplayAlert displayAlert);

        DisplayAlert GetDisplayAlert();

        void SaveGeofenceState(Dictionary<Guid, List<Geofence>> activeGeofences, Dictionary<Guid, List<Geofence>> queuedGeofences);

        void LoadGeofenceState(out Dictionary<Guid, List<Geofence>> activeGeofences, out Dictionary<Guid, List<Geofence>> queuedGeofences);
    }
}
