/*
 * Holds the Google Maps endpoint settings and the contract for directions between two points and
 * for distances from one origin to many destinations.
 */
using Zalraria.Services.Location;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalraria.Services.GoogleMaps
{
    /// <summary>
    /// The API paths are relative to BaseUrl. BaseUrl has no trailing slash and the paths have no
    /// leading one, so whatever joins them must add the separator.
    /// </summary>
    public static class GoogleMapsAPIs
    {
        public const string ApiKey = "YOUR_GOOGLE_MAPS_API_KEY";
        public const string BaseUrl = "https://maps.googleapis.com/maps/api";
        public const string DirectionsAPI = "directions/json";
        public const string DistanceMatrixAPI = "distancematrix/json";
    }

    public interface IGoogleMapsService
    {
        Task<DirectionsResponse> GetDirections(ILocation origin, ILocation destination);
        Task<DistanceMatrixResponse> GetDistances(ILocation origin, IList<ILocation> destinations);
    }
}
