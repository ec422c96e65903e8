// Stand-in for the Xam.Plugin.Geolocator package (not served here): it follows the one device
// position kept by the Xamarin.Essentials stand-in (DevicePosition) and, while listening, reports
// each change as PositionChanged, on the thread (synchronisation context) that started listening.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using Xamarin.Essentials;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position() { }
        public Position(double latitude, double longitude) => (Latitude, Longitude) = (latitude, longitude);

        public DateTimeOffset Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Accuracy { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position) => Position = position;
        public Position Position { get; }
    }

    public enum GeolocationError { PositionUnavailable, Unauthorized }

    public class PositionErrorEventArgs : EventArgs
    {
        public PositionErrorEventArgs(GeolocationError error) => Error = error;
        public GeolocationError Error { get; }
    }

    public interface IGeolocator
    {
        bool IsGeolocationEnabled { get; }
        bool IsListening { get; }
        event EventHandler<PositionEventArgs> PositionChanged;
        event EventHandler<PositionErrorEventArgs> PositionError;
        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false);
        Task<bool> StopListeningAsync();
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; set; } = new GeolocatorImplementation();
    }

    public class GeolocatorImplementation : IGeolocator
    {
        SynchronizationContext _context;

        /// <summary>
        /// Here enabled means only that a device position is set, while the plugin asks whether the
        /// phone's location services are on.
        /// </summary>
        public bool IsGeolocationEnabled => DevicePosition.Current != null;
        public bool IsListening { get; private set; }

        public event EventHandler<PositionEventArgs> PositionChanged;
#pragma warning disable CS0067 // the device never loses its fix here
        public event EventHandler<PositionErrorEventArgs> PositionError;
#pragma warning restore CS0067

        /// <summary>
        /// This stub ignores minimumTime, minimumDistance and includeHeading and reports every move
        /// of the device position, while the plugin skips updates that come sooner or nearer than
        /// asked.
        /// </summary>
        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false)
        {
            if (IsListening)
                throw new InvalidOperationException("This Geolocator is already listening");
            IsListening = true;
            _context = SynchronizationContext.Current;
            DevicePosition.Changed += OnDeviceMoved;
            // The first fix arrives after the caller has subscribed, as the platform's does.
            if (_context != null)
                _context.Post(_ => Report(DevicePosition.Current), null);
            else
                Task.Delay(100).ContinueWith(_ => Report(DevicePosition.Current));
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            DevicePosition.Changed -= OnDeviceMoved;
            IsListening = false;
            return Task.FromResult(true);
        }

        void OnDeviceMoved(Location location)
        {
            if (_context != null && _context != SynchronizationContext.Current)
                _context.Post(_ => Report(location), null);
            else
                Report(location);
        }

        void Report(Location location)
        {
            // With no fix (position unset) nothing is reported, as a receiver that hears no satellite.
            if (!IsListening || location == null) return;
            PositionChanged?.Invoke(this, new PositionEventArgs(new Position(location.Latitude, location.Longitude)
            {
                Accuracy = location.Accuracy ?? 0,
                Timestamp = location.Timestamp
            }));
        }
    }
}
