// Stand-in for Plugin.Geolocator.CrossGeolocator (Xam.Plugin.Geolocator): the device's GPS. It reports
// the position set on the device (StandIn.Device.SetPosition, the screen's `gps` command); location
// permissions are the device's answers (Xamarin.Essentials.DeviceStandIn: LocationWhenInUse,
// LocationAlways, PreciseLocation), and so is the location switch (Location).
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using Xamarin.Essentials;

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        internal static readonly GeolocatorImplementation Implementation = new GeolocatorImplementation();

        public static IGeolocator Current => Implementation;
    }

    internal class GeolocatorImplementation : IGeolocator
    {
        const string WhenInUse = "LocationWhenInUse";
        const string Always = "LocationAlways";
        const string Precise = "PreciseLocation";

        readonly object gate = new object();
        Position lastFix;
        TaskCompletionSource<Position> nextFix = new TaskCompletionSource<Position>(TaskCreationOptions.RunContinuationsAsynchronously);
        ListenerSettings listenerSettings;

        public double DesiredAccuracy { get; set; } = 100;

        public bool IsListening { get; private set; }

        // The stand-in device has a GPS; its location switch is the device answer "Location"
        // (`permission deny Location` turns location off).
        public bool IsGeolocationAvailable => true;

        public bool IsGeolocationEnabled => DeviceStandIn.IsGranted("Location");

        public bool IsGeolocationPermitted => DeviceStandIn.IsGranted(WhenInUse);

        public bool IsWhenInUseEnabled => DeviceStandIn.IsGranted(WhenInUse);

        public bool IsAlwaysAvailableEnabled => DeviceStandIn.IsGranted(WhenInUse) && DeviceStandIn.IsGranted(Always);

        public bool HasPermissionBeenRequested => DeviceStandIn.WasRequested(WhenInUse) || DeviceStandIn.WasRequested(Always);

        public bool IsHighAccuracyAuthorized()
        {
            return DeviceStandIn.IsGranted(WhenInUse) && DeviceStandIn.IsGranted(Precise);
        }

        public event EventHandler<PositionEventArgs> PositionChanged;

        public event EventHandler<PositionErrorEventArgs> PositionError;

        public Task<Position> GetLastKnownLocationAsync()
        {
            lock (gate)
                return Task.FromResult(lastFix == null ? null : Copy(lastFix, lastFix.Timestamp));
        }

        public async Task<Position> GetPositionAsync(TimeSpan timeout, CancellationToken token, bool includeHeading)
        {
            if (!DeviceStandIn.Request(WhenInUse))
                throw new GeolocationException(GeolocationError.Unauthorized);

            Task<Position> waiting;
            lock (gate)
            {
                // A device that has a position gets a fresh fix at once.
                if (lastFix != null)
                    return Copy(lastFix, DateTimeOffset.UtcNow);
                waiting = nextFix.Task;
            }

            // Otherwise the first fix set on the device answers, unless time runs out first.
            var finished = await Task.WhenAny(waiting, Task.Delay(timeout, token)).ConfigureAwait(false);
            if (finished == waiting)
                return waiting.Result;
            if (token.IsCancellationRequested)
                throw new TaskCanceledException();
            return null;
        }

        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading, ListenerSettings listenerSettings)
        {
            if (!DeviceStandIn.Request(WhenInUse))
                throw new GeolocationException(GeolocationError.Unauthorized);
            lock (gate)
            {
                if (IsListening)
                    throw new InvalidOperationException("This Geolocator is already listening");
                // The device's fixes are few (one per `gps` command), so every fix is reported
                // whatever the minimum time and distance.
                this.listenerSettings = listenerSettings;
                IsListening = true;
            }
            return Task.FromResult(true);
        }

        public Task ChangeListenerSettingsAsync(TimeSpan minimumTime, double minimumDistance, double desiredAccuracy, bool includeHeading, ListenerSettings listenerSettings)
        {
            lock (gate)
            {
                if (!IsListening)
                    throw new InvalidOperationException("This Geolocator is not listening");
                DesiredAccuracy = desiredAccuracy;
                this.listenerSettings = listenerSettings;
            }
            return Task.CompletedTask;
        }

        public Task StopListeningAsync()
        {
            lock (gate)
                IsListening = false;
            return Task.CompletedTask;
        }

        public void DisallowDeferredLocationUpdates()
        {
            lock (gate)
            {
                if (listenerSettings != null)
                    listenerSettings.DeferLocationUpdates = false;
            }
        }

        /// <summary>The device is now at this place: the fix answers waiting position requests.</summary>
        internal Position SetPosition(double latitude, double longitude, double accuracy)
        {
            var fix = new Position { Latitude = latitude, Longitude = longitude, Accuracy = accuracy, Timestamp = DateTimeOffset.UtcNow };
            TaskCompletionSource<Position> waiting;
            lock (gate)
            {
                lastFix = fix;
                waiting = nextFix;
                nextFix = new TaskCompletionSource<Position>(TaskCreationOptions.RunContinuationsAsynchronously);
            }
            waiting.TrySetResult(Copy(fix, fix.Timestamp));
            return fix;
        }

        /// <summary>Reports the fix to the listeners, when listening.</summary>
        internal void Report(Position fix)
        {
            if (!IsListening)
                return;
            // A listener whose location permission was taken away gets an error instead of the fix.
            if (DeviceStandIn.IsGranted(WhenInUse))
                PositionChanged?.Invoke(this, new PositionEventArgs(Copy(fix, fix.Timestamp)));
            else
                PositionError?.Invoke(this, new PositionErrorEventArgs(GeolocationError.Unauthorized));
        }

        static Position Copy(Position p, DateTimeOffset timestamp)
        {
            return new Position { Latitude = p.Latitude, Longitude = p.Longitude, Altitude = p.Altitude, Accuracy = p.Accuracy, Timestamp = timestamp };
        }
    }
}
