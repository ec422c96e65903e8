/*
 * Fetches map features: all of them, stations, station essentials, features parked under a parent,
 * the nearest to a point, and zones.
 */
using Zalraria.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalraria.Services.MapFeatures
{
    public interface IMapFeaturesService
    {
        Task<IEnumerable<MapFeature>> GetAll();
        /// <summary>
        /// The last-query dates are passed as strings, one for stations and one for polygons.
        /// </summary>
        Task<IEnumerable<MapFeature>> GetStations(string stationsDateLastQuery, string polygonsDateLastQuery);
        Task<IEnumerable<MapFeature>> GetStationsEssentials();
        Task<IEnumerable<MapFeature>> GetParked(int parentFeatureId);
        /// <summary>
        /// Unlike the other queries, this returns an indexable IList; onlyStations defaults to
        /// false.
        /// </summary>
        Task<IList<MapFeature>> GetNearest(double latitude, double longitude, bool onlyStations = false);
        Task<IEnumerable<MapFeature>> GetZones();
    }
}
