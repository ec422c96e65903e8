/*
 * Builds Google Maps web service URLs for walking routes and distances, fetches the JSON through
 * the request service and deserializes it with Json.NET. Origin and destinations are written as
 * latitude,longitude pairs.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Zalraria.Services.Location;
using Zalraria.Services.Request;

namespace Zalraria.Services.GoogleMaps
{
    /// <summary>
    /// Walking routes and distances from the Google Directions and Distance Matrix APIs.
    /// </summary>
    public class GoogleMapsService : IGoogleMapsService
    {
        private IRequestService _requestService;

        public GoogleMapsService(IRequestService requestService)
        {
            _requestService = requestService;
        }

        public async Task<DirectionsResponse> GetDirections(ILocation origin, ILocation destination)
        {
            var url = $"{GoogleMapsAPIs.BaseUrl}/{GoogleMapsAPIs.DirectionsAPI}?origin={ToQuery(origin)}&destination={ToQuery(destination)}&mode=walking&key={GoogleMapsAPIs.ApiKey}";
            var json = await _requestService.GetJsonDataFromStream(url);

            // The API's Status field is passed through in the result without being checked here.
            return JsonConvert.DeserializeObject<DirectionsResponse>(json);
        }

        public async Task<DistanceMatrixResponse> GetDistances(ILocation origin, IList<ILocation> destinations)
        {
            // Destinations are separated by "|", as the Distance Matrix API expects.
            var url = $"{GoogleMapsAPIs.BaseUrl}/{GoogleMapsAPIs.DistanceMatrixAPI}?origins={ToQuery(origin)}&destinations={string.Join("|", destinations.Select(ToQuery))}&mode=walking&key={GoogleMapsAPIs.ApiKey}";
            var json = await _requestService.GetJsonDataFromStream(url);

            return JsonConvert.DeserializeObject<DistanceMatrixResponse>(json);
        }

        static string ToQuery(ILocation location)
        {
            // Invariant culture keeps the decimal point a dot; under a Spanish culture, 19.43
            // would print as 19,43, and the extra comma would break the pair.
            return string.Format(CultureInfo.InvariantCulture, "{0},{1}", location.Latitude, location.Longitude);
        }
    }
}
