// Stand-in for Plugin.Geolocator.Abstractions (Xam.Plugin.Geolocator, in the extended build the app
// calls): the GPS interface and its value types, with only the members the app uses.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Geolocator.Abstractions
{
    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsListening { get; }
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        bool IsGeolocationPermitted { get; }
        bool IsWhenInUseEnabled { get; }
        bool IsAlwaysAvailableEnabled { get; }
        bool HasPermissionBeenRequested { get; }
        bool IsHighAccuracyAuthorized();

        event EventHandler<PositionEventArgs> PositionChanged;
        event EventHandler<PositionErrorEventArgs> PositionError;

        Task<Position> GetLastKnownLocationAsync();
        Task<Position> GetPositionAsync(TimeSpan timeout, CancellationToken token, bool includeHeading);
        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading, ListenerSettings listenerSettings);
        Task ChangeListenerSettingsAsync(TimeSpan minimumTime, double minimumDistance, double desiredAccuracy, bool includeHeading, ListenerSettings listenerSettings);
        Task StopListeningAsync();
        void DisallowDeferredLocationUpdates();
    }

    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Accuracy { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }

    public enum GeolocationError
    {
        PositionUnavailable,
        Unauthorized
    }

    public class PositionErrorEventArgs : EventArgs
    {
        public PositionErrorEventArgs(GeolocationError error)
        {
            Error = error;
        }

        public GeolocationError Error { get; }
    }

    public class GeolocationException : Exception
    {
        public GeolocationException(GeolocationError error)
            : base("A geolocation error occured: " + error)
        {
            Error = error;
        }

        public GeolocationError Error { get; }
    }

    public class ListenerSettings
    {
        public bool AllowBackgroundUpdates { get; set; }
        public bool PauseLocationUpdatesAutomatically { get; set; }
        public bool DeferLocationUpdates { get; set; }
    }
}
