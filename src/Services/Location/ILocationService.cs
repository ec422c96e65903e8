/*
 * Wraps device geolocation: availability checks, a current fix with an optional forced refresh,
 * reverse geocoding for a location or map feature, and starting and stopping continuous updates.
 */
using Zalraria.Models;
using Plugin.Geolocator.Abstractions;
using System;
using System.Threading.Tasks;

namespace Zalraria.Services.Location
{
    public interface ILocationService
    {
        /// <summary>
        /// Parameterless, settable callbacks for when listening starts and when the position
        /// changes.
        /// </summary>
        Action ActionOnStartListening { get; set; }
        Action ActionOnPositionChanged { get; set; }
        Task<bool> IsGeolocationEnabledAsync();
        Task<bool> IsGeolocationAvailableAsync();
        bool IsLocationSet();
        Task<Geolocation> GetCurrentLocation(bool forceUpdate = false);
        Task<string> GetAddressFromLocation(ILocation location);
        Task<string> GetAddressForMapFeature(MapFeature feature, bool force = false);
        Task StartListeningForLocationUpdates();
        void ClearSettings();
        Task StopListeningForLocationUpdates();
    }
}
