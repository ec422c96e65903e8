// Stand-in for the Xamarin.Essentials package, whose netstandard build throws for every platform
// call: the members the app calls, answered by this machine (main thread through Xamarin.Forms'
// Device, version history in the app's data folder, one device position the host can move).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static bool IsMainThread => !Device.IsInvokeRequired;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
                action();
            else
                Device.BeginInvokeOnMainThread(action);
        }
    }

    public static class VersionTracking
    {
        static VersionTracking()
        {
            // Version and build come from environment variables with fixed fallbacks, whereas the
            // package reads them from the installed app.
            CurrentVersion = Environment.GetEnvironmentVariable("ZALRARIA_APP_VERSION") is string v && v.Length > 0 ? v : "1.0.0";
            CurrentBuild = Environment.GetEnvironmentVariable("ZALRARIA_APP_BUILD") is string b && b.Length > 0 ? b : "1";
            var dir = Environment.GetEnvironmentVariable("ZALRARIA_DATA");
            if (string.IsNullOrEmpty(dir))
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zalraria");
            Directory.CreateDirectory(dir);
            var file = Path.Combine(dir, "versions.txt");
            var seen = File.Exists(file) ? File.ReadAllLines(file) : new string[0];
            var current = CurrentVersion + " " + CurrentBuild;
            IsFirstLaunchForCurrentBuild = !seen.Contains(current);
            if (IsFirstLaunchForCurrentBuild)
                File.AppendAllLines(file, new[] { current });
        }

        /// <summary>The history is read and recorded once per process, on first use.</summary>
        public static void Track() { }

        public static string CurrentVersion { get; }
        public static string CurrentBuild { get; }
        public static bool IsFirstLaunchForCurrentBuild { get; }
    }

    public enum DeviceType { Unknown, Physical, Virtual }

    public readonly struct DevicePlatform
    {
        readonly string _name;
        DevicePlatform(string name) => _name = name;
        public static DevicePlatform Android => new DevicePlatform("Android");
        public override string ToString() => _name;
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// The values are fixed or taken from the host machine: always a physical Android device,
        /// the machine name as Model and Name, and the OS platform enum name as Manufacturer. The
        /// package reports the real handset and marks emulators as Virtual.
        /// </summary>
        public static DeviceType DeviceType => DeviceType.Physical;
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static string Model => Environment.MachineName;
        public static string Name => Environment.MachineName;
        public static string Manufacturer => Environment.OSVersion.Platform.ToString();
        public static string VersionString => Environment.OSVersion.Version.ToString();
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density) => (Width, Height, Density) = (width, height, density);

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>A 1080 x 2340 pixel phone screen at 2.75 pixels per dp.</summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2340, 2.75);
    }

    public enum DistanceUnits { Kilometers, Miles }

    public class Location
    {
        public Location() => Timestamp = DateTimeOffset.UtcNow;
        public Location(double latitude, double longitude) : this() => (Latitude, Longitude) = (latitude, longitude);
        public Location(Location point) => (Latitude, Longitude, Accuracy, Timestamp) = (point.Latitude, point.Longitude, point.Accuracy, point.Timestamp);

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Accuracy { get; set; }
        public DateTimeOffset Timestamp { get; set; }

        /// <summary>Great-circle distance (haversine, mean Earth radius).</summary>
        public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units)
        {
            double Rad(double d) => d * Math.PI / 180.0;
            var dLat = Rad(locationEnd.Latitude - locationStart.Latitude);
            var dLon = Rad(locationEnd.Longitude - locationStart.Longitude);
            var a = Math.Pow(Math.Sin(dLat / 2), 2)
                + Math.Cos(Rad(locationStart.Latitude)) * Math.Cos(Rad(locationEnd.Latitude)) * Math.Pow(Math.Sin(dLon / 2), 2);
            var km = 6371.0 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return units == DistanceUnits.Miles ? km / 1.609344 : km;
        }

        public override string ToString() => FormattableString.Invariant($"Latitude: {Latitude}, Longitude: {Longitude}, Accuracy: {Accuracy}");
    }

    /// <summary>
    /// This stand-in's own hook (not in the package): the ONE position of the device, shared with
    /// the Plugin.Geolocator stand-in. The host moves it (null: location off); Changed tells the
    /// listeners. Default: ZALRARIA_GPS ("lat,lng" or "lat,lng,accuracy in m"), else Mexico City.
    /// </summary>
    public static class DevicePosition
    {
        static Location _current = FromSetting(Environment.GetEnvironmentVariable("ZALRARIA_GPS"));

        public static event Action<Location> Changed;

        public static Location Current
        {
            get => _current;
            set
            {
                _current = value;
                Changed?.Invoke(value);
            }
        }

        static Location FromSetting(string setting)
        {
            var parts = (setting ?? string.Empty).Split(',').Select(p => double.TryParse(p.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : (double?)null).ToArray();
            return parts.Length >= 2 && parts[0] != null && parts[1] != null
                ? new Location(parts[0].Value, parts[1].Value) { Accuracy = parts.Length > 2 ? parts[2] ?? 5 : 5 }
                : new Location(19.4326, -99.1332) { Accuracy = 5 };
        }
    }

    public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }

    public class GeolocationRequest
    {
        public GeolocationRequest() { }
        public GeolocationRequest(GeolocationAccuracy accuracy) => DesiredAccuracy = accuracy;

        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public static class Geolocation
    {
        /// <summary>The device's last fix, as it was taken.</summary>
        public static Task<Location> GetLastKnownLocationAsync()
        {
            var current = DevicePosition.Current;
            return Task.FromResult(current == null ? null : new Location(current));
        }

        /// <summary>A fresh fix of the device's position, taken now.</summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            // The requested accuracy is ignored and no permission is asked, so PermissionException
            // is never thrown here, unlike the package, which asks for location permission first.
            cancelToken.ThrowIfCancellationRequested();
            var current = DevicePosition.Current
                ?? throw new FeatureNotEnabledException("Location services are not enabled on device.");
            return Task.FromResult(new Location(current) { Timestamp = DateTimeOffset.UtcNow });
        }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message) : base(message) { }
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message) { }
    }

    public class Placemark
    {
        public Location Location { get; set; }
        public string FeatureName { get; set; }
        public string Thoroughfare { get; set; }
        public string SubThoroughfare { get; set; }
        public string Locality { get; set; }
    }

    public static class Geocoding
    {
        /// <summary>No address book here: the place is named by its own coordinates.</summary>
        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude)
        {
            var name = FormattableString.Invariant($"{latitude:0.00000}, {longitude:0.00000}");
            IEnumerable<Placemark> found = new[]
            {
                new Placemark { Location = new Location(latitude, longitude), FeatureName = name, Thoroughfare = name }
            };
            return Task.FromResult(found);
        }
    }

    public static class Clipboard
    {
        /// <summary>
        /// The text lives only in this static field, not on the system clipboard, so other programs
        /// neither see it nor fill it.
        /// </summary>
        static string _text;

        public static Task SetTextAsync(string text)
        {
            _text = text;
            return Task.CompletedTask;
        }

        public static Task<string> GetTextAsync() => Task.FromResult(_text);
    }

    public enum BrowserLaunchMode { SystemPreferred, External }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }
    }

    public static class Browser
    {
        /// <summary>This stand-in's own record of the last address opened.</summary>
        public static Uri LastOpened { get; private set; }

        public static Task<bool> OpenAsync(string uri) => OpenAsync(new Uri(uri), new BrowserLaunchOptions());

        public static Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
        {
            // The launch mode is ignored and nothing is opened, yet the result is always true.
            LastOpened = uri;
            Console.WriteLine($"Navegador: {uri}");
            return Task.FromResult(true);
        }
    }

    public class ShareTextRequest
    {
        public ShareTextRequest() { }
        public ShareTextRequest(string text, string title = null) => (Text, Title) = (text, title);

        public string Title { get; set; }
        public string Text { get; set; }
        public string Uri { get; set; }
    }

    public static class Share
    {
        /// <summary>This stand-in's own record of the last share sheet shown.</summary>
        public static ShareTextRequest LastRequest { get; private set; }

        public static Task RequestAsync(string text) => RequestAsync(new ShareTextRequest(text));

        public static Task RequestAsync(string text, string title) => RequestAsync(new ShareTextRequest(text, title));

        public static Task RequestAsync(ShareTextRequest request)
        {
            // No share sheet is shown; the request is only kept and printed.
            LastRequest = request;
            Console.WriteLine($"Compartir: {request.Text}{(request.Uri == null ? "" : " " + request.Uri)}");
            return Task.CompletedTask;
        }
    }
}
