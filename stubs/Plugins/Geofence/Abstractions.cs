// Stand-in for Plugin.Geofence.Abstractions (CrossGeofence plugin, in the extended build the app calls):
// the monitoring interface, the listener the app implements and their value types, with only the members
// the app uses.
using System;
using System.Collections.Generic;

namespace Plugin.Geofence.Abstractions
{
    public interface IGeofence
    {
        IReadOnlyDictionary<string, GeofenceCircularRegion> Regions { get; }
        IReadOnlyDictionary<string, GeofenceResult> GeofenceResults { get; }
        void StartMonitoring(GeofenceCircularRegion region);
        void StopMonitoring(string regionIdentifier);
        void StopMonitoringAllRegions();
    }

    public interface IGeofenceListener
    {
        void OnMonitoringStarted(string identifier);
        void OnMonitoringStopped();
        void OnMonitoringStopped(string identifier);
        void OnRegionStateChanged(GeofenceResult result);
        void OnError(string error);
        void OnAppStarted();
        void OnLocationChanged(GeofenceLocation location);
    }

    public enum GeofenceTransition
    {
        Entered,
        Exited,
        Stayed
    }

    public class GeofenceResult
    {
        public string RegionId { get; set; }
        public GeofenceTransition Transition { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Accuracy { get; set; }
        public DateTime? LastEnterTime { get; set; }
        public DateTime? LastExitTime { get; set; }
        /// <summary>Set by the app for an exit it forces; the device's own results leave it false.</summary>
        public bool ForceExit { get; set; }
    }

    public class GeofenceLocation
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Accuracy { get; set; }
        public DateTime Date { get; set; }
    }

    /// <summary>
    /// A monitored circle. The parameter names match the property names, so a region saved as JSON
    /// (the app's geofence state) is read back through this constructor. The stand-in device shows no
    /// notifications of its own, keeps no regions across restarts and reports no dwelling, so the
    /// stay, show and persistent flags are not kept.
    /// </summary>
    public class GeofenceCircularRegion
    {
        public GeofenceCircularRegion(string id, double latitude, double longitude, double radius,
            bool notifyOnEntry, bool notifyOnExit, bool notifyOnStay, bool showNotification, bool persistent,
            bool showEntryNotification, bool showExitNotification, bool showStayNotification)
        {
            Id = id;
            Latitude = latitude;
            Longitude = longitude;
            Radius = radius;
            NotifyOnEntry = notifyOnEntry;
            NotifyOnExit = notifyOnExit;
        }

        public string Id { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>Metres.</summary>
        public double Radius { get; set; }
        public bool NotifyOnEntry { get; set; }
        public bool NotifyOnExit { get; set; }
    }
}
