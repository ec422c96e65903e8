/*
 * Fetches map features from the server as GET requests through the injected request service. Each
 * method picks an endpoint and a query string, then chooses authentication the same way: with no
 * stored access token it sends the API key, otherwise it uses None, which adds no auth header.
 * Several queries read the last-query dates straight from AppSettings, so the results depend on
 * those stored values at call time.
 */
using System;
using System.Threading.Tasks;
using System.Globalization;
using System.Collections.Generic;
using Zalraria.Models;
using Zalraria.Services.Request;
using Zalraria.Services.Logger;

namespace Zalraria.Services.MapFeatures
{
    public class MapFeaturesService : IMapFeaturesService
    {
        private ILoggerService _loggerService;
        private IRequestService _requestService;

        public MapFeaturesService(ILoggerService loggerService, IRequestService requestService)
        {
            _loggerService = loggerService;
            _requestService = requestService;
        }

		public async Task<IEnumerable<MapFeature>> GetAll()
        {
            var endpoint = "estaciones/get_map_features.json";
			var query = "freeFloat=false";
			// IsNullOrEmpty treats an empty token like a missing one, so both cases fall back to
			// the API key.
			var method = string.IsNullOrEmpty(AppSettings.AccessToken) ? AuthMethodType.ApiKey : AuthMethodType.None;

			return await _requestService.GetAsync<IEnumerable<MapFeature>>(endpoint, query, method);
        }

        /// <summary>
        /// Uses the same get_stations endpoint as GetStations; the two are told apart only by the
        /// essentialsOnly flag.
        /// </summary>
        public async Task<IEnumerable<MapFeature>> GetStationsEssentials()
        {
            var endpoint = "estaciones/get_stations.json";
			var query = "essentialsOnly=true";
            var method = string.IsNullOrEmpty(AppSettings.AccessToken) ? AuthMethodType.ApiKey : AuthMethodType.None;

			return await _requestService.GetAsync<IEnumerable<MapFeature>>(endpoint, query, method);
        }

        public async Task<IList<MapFeature>> GetNearest(double latitude, double longitude, bool onlyStations = false)
        {   
            // Invariant culture keeps a dot as the decimal separator, and F6 rounds to six places.
            // So 19.4022224 becomes 19.402222 and -99.1808738 becomes -99.180874, whatever the
            // device locale.
            var latitudeQuery = string.Format(CultureInfo.InvariantCulture, "{0:F6}", latitude);
            var longitudeQuery = string.Format(CultureInfo.InvariantCulture, "{0:F6}", longitude);
            var endpoint = $"estaciones/get_nearest_map_features.json";
            // The stored dates are inserted as they are. An empty date yields a parameter with no
            // value, for example stationsDateLastUpdate=&polygonsDateLastQuery=.
            var query = $"latitude={latitudeQuery}&longitude={longitudeQuery}&stationsDateLastUpdate={AppSettings.StationsDateLastQuery}&polygonsDateLastQuery={AppSettings.PolygonsDateLastQuery}";
            if (onlyStations)
            {
                // The flag is appended last, so it only extends the query and leaves the
                // coordinates and dates in place.
                query += "&stationsOnly=true";
            }
            var method = string.IsNullOrEmpty(AppSettings.AccessToken) ? AuthMethodType.ApiKey : AuthMethodType.None;

            return await _requestService.GetAsync<IList<MapFeature>>(endpoint, query, method);
        }

        public async Task<IEnumerable<MapFeature>> GetParked(int parentFeatureId)
        {    
            var endpoint = "estaciones/get_parked.json";
            // For example, 166 gives parentFeatureId=166.
            var query = $"parentFeatureId={parentFeatureId}";
            var method = string.IsNullOrEmpty(AppSettings.AccessToken) ? AuthMethodType.ApiKey : AuthMethodType.None;

            return await _requestService.GetAsync<IEnumerable<MapFeature>>(endpoint, query, method);
        }

        public async Task<IEnumerable<MapFeature>> GetStations(string stationsDateLastQuery = "", string polygonsDateLastQuery = "")
        {
            var endpoint = "estaciones/get_stations.json";
            // Here the dates come from the arguments, which default to empty strings. A call with
            // no arguments therefore sends both dates with empty values.
            var query = $"essentialsOnly=false&stationsDateLastQuery={stationsDateLastQuery}&polygonsDateLastQuery={polygonsDateLastQuery}";
            var method = string.IsNullOrEmpty(AppSettings.AccessToken) ? AuthMethodType.ApiKey : AuthMethodType.None;

            return await _requestService.GetAsync<IEnumerable<MapFeature>>(endpoint, query, method);
        }


        public async Task<IEnumerable<MapFeature>> GetZones()
        {
            var endpoint = "estaciones/get_polygons.json";
            // Reads the polygons date from AppSettings rather than taking it as an argument.
            var query = $"polygonsDateLastQuery={AppSettings.PolygonsDateLastQuery}";
            var method = string.IsNullOrEmpty(AppSettings.AccessToken) ? AuthMethodType.ApiKey : AuthMethodType.None;

            return await _requestService.GetAsync<IEnumerable<MapFeature>>(endpoint, query, method);
        }
    }
}
