/*
 * Handles device location for the app in three ways: one-shot position reads through
 * Xamarin.Essentials, continuous updates through the Plugin.Geolocator singleton, and reverse
 * geocoding of coordinates into a short street address. Continuous updates are the only thing that
 * fills _lastKnownGeolocation. GetCurrentLocation falls back to that cached fix when a fresh read
 * fails or is not forced. Callers are notified through the ActionOnStartListening and
 * ActionOnPositionChanged callbacks, which ClearSettings removes. Addresses for map features are
 * cached in Akavache's LocalMachine store for five minutes, and the _isBusy flag lets only one
 * feature lookup geocode at a time.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator;
using Xamarin.Essentials;
using Zalraria.Helpers;
using Zalraria.Models;
using Zalraria.Extensions;
using Zalraria.Services.Logger;
using System.Linq;
using System.Reactive.Linq;
using Akavache;
using Polly.Registry;
using Xamarin.Forms.Internals;
using Zalraria.Services.Dialog;

namespace Zalraria.Services.Location
{
    public class LocationService : ILocationService
    {
        /// <summary>
        /// Read from CrossGeolocator.Current again on every access rather than stored.
        /// </summary>
        private static Plugin.Geolocator.Abstractions.IGeolocator GeolocatorInstance => CrossGeolocator.Current;

        /// <summary>
        /// Written only by Geolocator_PositionChanged. It serves both as the fallback position and
        /// as the reference for the duplicate-timestamp check.
        /// </summary>
        private Geolocation _lastKnownGeolocation;
        private ILoggerService _loggerService;
        private IDialogService _dialogService;
        /// <summary>
        /// Set while GetAddressForMapFeature is geocoding. A call that arrives meanwhile returns an
        /// empty string instead of waiting.
        /// </summary>
        private bool _isBusy;

        private IReadOnlyPolicyRegistry<string> _policyLocator;

        public Action ActionOnStartListening { get; set; }
        public Action ActionOnPositionChanged { get; set; }

        public LocationService(ILoggerService loggerService, IReadOnlyPolicyRegistry<string> policyLocator, IDialogService dialogService)
        {
            _loggerService = loggerService;
            _policyLocator = policyLocator;
            _dialogService = dialogService;
        }

        /// <summary>
        /// Checks only the app's location permission, not whether location is switched on.
        /// </summary>
        public async Task<bool> IsGeolocationEnabledAsync()
        {
            var locationPermission = await PermissionsHelper.CheckPermissions(Plugin.Permissions.Abstractions.Permission.Location);

            return locationPermission;
        }

        /// <summary>
        /// Requires both the permission and the device's geolocation setting. If either check
        /// throws, the exception is written to the console and the method returns true.
        /// </summary>
        public async Task<bool> IsGeolocationAvailableAsync()
        {
            try
            {
                var enabledLocation = await IsGeolocationEnabledAsync();
                if (!enabledLocation)
                {
                    return false;
                }

                if (!GeolocatorInstance.IsGeolocationEnabled)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return true;
        }

        /// <summary>
        /// A zero in either coordinate counts as no location, the same as a null fix.
        /// </summary>
        public bool IsLocationSet()
        {
            if (_lastKnownGeolocation == null)
            {
                return false;
            }

            if (_lastKnownGeolocation.Latitude.Equals(0) || _lastKnownGeolocation.Longitude.Equals(0))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The token source gives the fresh read 5 seconds. Feature-disabled, permission and
        /// cancellation errors fall back to _lastKnownGeolocation when forceUpdate is false, and to
        /// null when it is true. Any other exception leaves the result null.
        /// </summary>
        public async Task<Geolocation> GetCurrentLocation(bool forceUpdate = false)
        {
            _loggerService.Trace($"Get current location: force={forceUpdate}", new LoggerData { Level = "info", Type = "manual" }, false);

            Geolocation geolocation = null;

            var cts = new CancellationTokenSource();
            var locationExceptionThrown = false;

            try
            {
                cts.CancelAfter(5000);

                geolocation = await GetCurrentLocationInternal(forceUpdate, cts);

                if (geolocation != null)
                {
                    _loggerService.Trace($"Location accuracy: {geolocation.Accuracy} m", new LoggerData { Level = "info", Type = "manual" }, false);
                }
            }
            catch (FeatureNotEnabledException featureNotEnabledException)
            {
                Console.WriteLine(featureNotEnabledException);
                locationExceptionThrown = true;
            }
            catch (PermissionException permissionException)
            {
                Console.WriteLine(permissionException);
                locationExceptionThrown = true;
            }
            catch (OperationCanceledException)
            {
                locationExceptionThrown = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                cts.Dispose();
                cts = null;
            }

            if (locationExceptionThrown)
            {
                geolocation = forceUpdate ? null : _lastKnownGeolocation;

                _loggerService.Trace("Location error", new LoggerData { Level = "info", Type = "manual" }, false);
            }

            return geolocation;
        }

        /// <summary>
        /// Performs a live Best-accuracy read only when the call is forced and location is
        /// available. Otherwise, or when that read yields null, it returns the cached fix, or asks
        /// the platform for its last known location when nothing is cached. The token is passed
        /// only to the live read.
        /// </summary>
        private async Task<Geolocation> GetCurrentLocationInternal(bool force, CancellationTokenSource cts)
        {
            if (force && await IsGeolocationAvailableAsync())
            {
                var request = new GeolocationRequest(GeolocationAccuracy.Best);
                var locationToSet = await Xamarin.Essentials.Geolocation.GetLocationAsync(request, cts.Token);

                if (locationToSet != null)
                {
                    string logData = "+- NEW LOCATION";
                    logData += $"\n" + $"+- Coordinates: {locationToSet.Latitude}, {locationToSet.Longitude}";
                    logData += $"\n" + $"+- Accuracy: {locationToSet.Accuracy}";
                    logData += $"\n" + $"+- Timestamp: {locationToSet.Timestamp.ToLocalTime()}";
                    logData += $"\n" + "+-––––––––––––––––\n";

                    return locationToSet.ToGeolocation();
                }
            }

            if (_lastKnownGeolocation == null)
            {
                var lastKnownLocation = await Xamarin.Essentials.Geolocation.GetLastKnownLocationAsync();

                return lastKnownLocation.ToGeolocation();
            }

            return _lastKnownGeolocation;
        }

        /// <summary>
        /// Unless the call is forced, a cached MapFeature stored under the feature's UniqueId
        /// supplies the address. Catch replaces a missing entry with a new MapFeature, and if that
        /// object's Properties are null the call goes on to geocoding.
        /// </summary>
        public async Task<string> GetAddressForMapFeature(MapFeature feature, bool force = false)
        {
            _loggerService.Trace("Get Address For Map Feature", new LoggerData { Level = "info", Type = "manual" }, false);

            if (feature == null)
            {
                return string.Empty;
            }

            if (!force)
            {
                try
                {
                    var feat = await BlobCache.LocalMachine.GetObject<MapFeature>(feature.UniqueId)
                                .Catch(Observable.Return(new MapFeature()));

                    if (feat.Properties != null)
                    {
                        return feat.Properties.Address;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    return string.Empty;
                }
            }

            if (_isBusy)
            {
                return string.Empty;
            }

            _isBusy = true;

            var address = string.Empty;

            try
            {
                // Geocodes the first coordinate of the feature's geometry. A non-blank result is
                // written back into the feature and cached for five minutes under its UniqueId.
                address = await GetAddressFromLocation(feature.Geometry.Coordinates[0]);

                if (!string.IsNullOrWhiteSpace(address))
                {
                    feature.Properties.Address = address;

                    await BlobCache.LocalMachine.InsertObject(feature.UniqueId, feature, DateTimeOffset.Now.AddMinutes(5));
                }
            }
            finally
            {
                // Cleared in finally, so a failed lookup does not leave later calls returning
                // empty.
                _isBusy = false;
            }

            return address;
        }

        /// <summary>
        /// Tries up to five positions, moving north-east after each blank address. The offset grows
        /// by 2, 4, 6 and 8 units of MapHelper.OneMeterLatLngConstant, so the positions tried lie
        /// 0, 2, 6, 12 and 20 units from the original. Any exception ends the search with an empty
        /// string, including the one GetAddressAsync throws when there is no placemark.
        /// </summary>
        public async Task<string> GetAddressFromLocation(ILocation location)
        {
            if (!await IsGeolocationAvailableAsync())
            {
                return string.Empty;
            }

            if (location == null)
            {
                return string.Empty;
            }

            var address = string.Empty;
            // Copied into a new LatLongLocation so the offsets below do not alter the caller's
            // location.
            var locationToTry = new LatLongLocation(location.Latitude, location.Longitude);

            for (int metersIncrement = 2; metersIncrement <= 10; metersIncrement += 2)
            {
                try
                {
                    address = await GetAddressAsync(locationToTry);
                }
                catch (Exception)
                {
                    address = string.Empty;
                    break;
                }

                if (!string.IsNullOrEmpty(address))
                {
                    break;
                }

                var offset = metersIncrement * MapHelper.OneMeterLatLngConstant;
                locationToTry.Latitude += offset;
                locationToTry.Longitude += offset;
            }

            return address;
        }

        /// <summary>
        /// Runs the platform geocoder under the Polly policy registered as "LocationErrorPolicy"
        /// and builds "thoroughfare subthoroughfare" from the first placemark.
        /// </summary>
        private async Task<string> GetAddressAsync(ILocation location)
        {
            var policy = _policyLocator.Get<Polly.AsyncPolicy>("LocationErrorPolicy");
            var placemarks = await policy.ExecuteAsync(() => Xamarin.Essentials.Geocoding.GetPlacemarksAsync(location.Latitude, location.Longitude));

            Xamarin.Essentials.Placemark placemark = placemarks?.FirstOrDefault() ?? placemarks as Xamarin.Essentials.Placemark;

            if (placemark == null)
            {
                throw new Exception("Resultado vacío.");
            }

            var address = $"{(placemark.Thoroughfare ?? string.Empty)} {(placemark.SubThoroughfare ?? string.Empty)}";

            // Removes every occurrence of "Calle " and "Avenida ", so "Calle Mayor 5" becomes
            // "Mayor 5".
            address = Regex.Replace(address, @"(Calle )*(Avenida )*", "");

            // When both parts are missing the string is a single space, which this check turns
            // into an empty result.
            if (!string.IsNullOrWhiteSpace(address))
            {
                return address;
            }

            return string.Empty;
        }

        /// <summary>
        /// ActionOnStartListening runs on every call that passes the availability check, even when
        /// the geolocator is already listening. In that case the handlers are not attached a second
        /// time.
        /// </summary>
        public async Task StartListeningForLocationUpdates()
        {
            Console.WriteLine("Start listening for location");

            if (!await IsGeolocationAvailableAsync())
            {
                return;
            }

            try
            {
                ActionOnStartListening?.Invoke();

                if (GeolocatorInstance.IsListening)
                {
                    return;
                }

                // Listens with a minimum interval of 5000 ms and a minimum distance of 10. The
                // handlers are attached only after listening has started, so an exception while
                // starting is swallowed and leaves them detached.
                await GeolocatorInstance.StartListeningAsync(TimeSpan.FromMilliseconds(5000), 10, false);

                GeolocatorInstance.PositionChanged += Geolocator_PositionChanged;
                GeolocatorInstance.PositionError += Geolocator_PositionError;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Ignores null positions and any position whose timestamp equals the cached fix's, so
        /// repeated reports of the same fix do not raise ActionOnPositionChanged.
        /// </summary>
        private void Geolocator_PositionChanged(object sender, Plugin.Geolocator.Abstractions.PositionEventArgs e)
        {
            Console.WriteLine("Location changed");

            if (e.Position == null)
            {
                return;
            }

            if (_lastKnownGeolocation?.Timestamp.CompareTo(e.Position.Timestamp) == 0)
            {
                return;
            }

            var position = e.Position;
            string logData = "|- LOCATION CHANGED";
            logData += $"\n" + $"|- Coordinates: {position.Latitude}, {position.Longitude}";
            logData += $"\n" + $"|- Accuracy: {position.Accuracy}";
            logData += $"\n" + $"|- Timestamp: {position.Timestamp.ToLocalTime()}";
            logData += $"\n" + "|––––––––––––––––\n";

            _lastKnownGeolocation = position.ToGeolocation();

            ActionOnPositionChanged?.Invoke();
        }

        /// <summary>
        /// Restarts listening after an error by stopping and then starting again. It is async void,
        /// so the event source does not wait for the restart.
        /// </summary>
        private async void Geolocator_PositionError(object sender, Plugin.Geolocator.Abstractions.PositionErrorEventArgs e)
        {
            Console.WriteLine("Error On location");
            await StopListeningForLocationUpdates();
            await StartListeningForLocationUpdates();
        }

        public async Task StopListeningForLocationUpdates()
        {
            Console.WriteLine("Stop listening for location");

            // The availability result is not used; the listening state alone decides the path
            // below.
            await IsGeolocationAvailableAsync();

            // Handlers are detached whether or not the geolocator is still listening.
            if (!GeolocatorInstance.IsListening)
            {
                GeolocatorInstance.PositionChanged -= Geolocator_PositionChanged;
                GeolocatorInstance.PositionError -= Geolocator_PositionError;
                return;
            }

            try
            {
                // A failure to stop is written to the console, and the handlers are still detached
                // below.
                await GeolocatorInstance.StopListeningAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            GeolocatorInstance.PositionChanged -= Geolocator_PositionChanged;
            GeolocatorInstance.PositionError -= Geolocator_PositionError;
        }

        /// <summary>
        /// Drops both callbacks, so the service stops notifying earlier subscribers.
        /// </summary>
        public void ClearSettings()
        {
            ActionOnStartListening = null;
            ActionOnPositionChanged = null;
        }
    }
}
