using System;
using System.Collections.Generic;

namespace NorriNo.Droid.Models
{
    /// <summary>
    /// The active and queued geofences per employee, as DeviceDataStore keeps them on disk.
    /// </summary>
    public class GeofenceState
    {
        public Dictionary<Guid, List<NorriNo.Models.Geofence>> Active { get; set; }
        public Dictionary<Guid, List<NorriNo.Models.Geofence>> Queued { get; set; }
    }
}
