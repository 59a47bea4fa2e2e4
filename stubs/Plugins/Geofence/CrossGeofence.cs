// Stand-in for Plugin.Geofence.CrossGeofence (CrossGeofence plugin): the device's geofencing. From each
// position set on the device (StandIn.Device.SetPosition) it computes whether the device is inside each
// monitored circle and calls the registered IGeofenceListener on entering and leaving (Entered/Exited,
// with the fix that triggered it). Dwelling (Stayed) is not reported.
using System;
using System.Collections.Generic;
using Plugin.Geofence.Abstractions;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geofence
{
    public static class CrossGeofence
    {
        internal static readonly GeofenceImplementation Implementation = new GeofenceImplementation();

        public static IGeofence Current => Implementation;

        /// <summary>Registers the app's listener; it gets the monitoring callbacks from now on.</summary>
        public static void Initialize<T>() where T : IGeofenceListener, new()
        {
            var listener = new T();
            Implementation.Listener = listener;
            listener.OnAppStarted();
        }
    }

    internal class GeofenceImplementation : IGeofence
    {
        const double EarthRadiusMeters = 6371000;

        readonly object gate = new object();
        readonly Dictionary<string, GeofenceCircularRegion> regions = new Dictionary<string, GeofenceCircularRegion>();
        readonly Dictionary<string, GeofenceResult> results = new Dictionary<string, GeofenceResult>();
        Position lastFix;

        public IGeofenceListener Listener { get; set; }

        public IReadOnlyDictionary<string, GeofenceCircularRegion> Regions
        {
            get { lock (gate) return new Dictionary<string, GeofenceCircularRegion>(regions); }
        }

        public IReadOnlyDictionary<string, GeofenceResult> GeofenceResults
        {
            get { lock (gate) return new Dictionary<string, GeofenceResult>(results); }
        }

        public void StartMonitoring(GeofenceCircularRegion region)
        {
            bool added;
            Position fix;
            lock (gate)
            {
                added = !regions.ContainsKey(region.Id);
                regions[region.Id] = region;
                fix = lastFix;
            }
            if (added)
                Listener?.OnMonitoringStarted(region.Id);
            // A device already inside a newly monitored circle reports Entered at once.
            if (fix != null)
                Evaluate(fix);
        }

        public void StopMonitoring(string regionIdentifier)
        {
            bool removed;
            lock (gate)
            {
                removed = regions.Remove(regionIdentifier);
                results.Remove(regionIdentifier);
            }
            if (removed)
                Listener?.OnMonitoringStopped(regionIdentifier);
        }

        public void StopMonitoringAllRegions()
        {
            lock (gate)
            {
                regions.Clear();
                results.Clear();
            }
            Listener?.OnMonitoringStopped();
        }

        /// <summary>A new device position: transitions of the monitored circles are computed from it.</summary>
        internal void OnDevicePosition(Position fix)
        {
            lock (gate)
                lastFix = fix;
            Evaluate(fix);
        }

        void Evaluate(Position fix)
        {
            // Geofencing needs the location permission; without it the device reports nothing.
            if (!Xamarin.Essentials.DeviceStandIn.IsGranted("LocationWhenInUse"))
                return;
            var changed = new List<GeofenceResult>();
            var now = DateTime.Now;
            lock (gate)
            {
                foreach (var region in regions.Values)
                {
                    bool inside = Distance(region.Latitude, region.Longitude, fix.Latitude, fix.Longitude) <= region.Radius;
                    results.TryGetValue(region.Id, out var previous);
                    bool wasInside = previous != null && previous.Transition != GeofenceTransition.Exited;
                    // A circle the device has never been in has no result yet: only entering changes it.
                    if (inside == wasInside || (!inside && previous == null))
                        continue;

                    var result = new GeofenceResult
                    {
                        RegionId = region.Id,
                        Transition = inside ? GeofenceTransition.Entered : GeofenceTransition.Exited,
                        Latitude = fix.Latitude,
                        Longitude = fix.Longitude,
                        Accuracy = fix.Accuracy,
                        LastEnterTime = inside ? now : previous.LastEnterTime,
                        LastExitTime = inside ? previous?.LastExitTime : now
                    };
                    results[region.Id] = result;
                    if (inside ? region.NotifyOnEntry : region.NotifyOnExit)
                        changed.Add(result);
                }
            }

            var listener = Listener;
            if (listener == null || changed.Count == 0)
                return;
            // The transitions go first, then the fix that caused them.
            foreach (var result in changed)
                listener.OnRegionStateChanged(result);
            listener.OnLocationChanged(new GeofenceLocation { Latitude = fix.Latitude, Longitude = fix.Longitude, Accuracy = fix.Accuracy, Date = fix.Timestamp.UtcDateTime });
        }

        static double Distance(double lat1, double lon1, double lat2, double lon2)
        {
            // Great-circle distance in metres (haversine).
            double dLat = ToRadians(lat2 - lat1);
            double dLon = ToRadians(lon2 - lon1);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(ToRadians(lat1)) * Math.Cos(ToRadians(lat2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * EarthRadiusMeters * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }

        static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180;
        }
    }
}
