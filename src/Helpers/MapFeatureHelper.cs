/*
 * Geometry helpers for map features: a square bounds filter, an eight-point perimeter around a
 * position, a vertex-containment test between two regions and a nearest-station lookup. Meter
 * counts become degree offsets by multiplying by MapHelper.OneMeterLatLngConstant, and the same
 * offset is applied to both latitude and longitude. Each method reads a feature's
 * Geometry.Coordinates. The bounds check and the station check look only at the first coordinate.
 */
using System.Collections.Generic;
using System.Linq;
using Zalraria.Extensions;
using Zalraria.Models;
using Zalraria.Services.Location;

namespace Zalraria.Helpers
{
    /// <summary>
    /// Map feature helper.
    /// </summary>
    public static class MapFeatureHelper
    {
        /// <summary>
        /// Gets all the GroundOverlay elements that fit into a squared region given its center.
        /// </summary>
        public static IEnumerable<MapFeature> GetItemsWithinSquareRegion(IEnumerable<MapFeature> features, ILocation center, double distanceFromCenterToPerimeter)
        {
            // The same degree offset bounds both axes, so a distanceFromCenterToPerimeter of 500
            // gives a box of center ±(500 × constant) in latitude and in longitude.
            var metersDelta = MapHelper.OneMeterLatLngConstant * distanceFromCenterToPerimeter;

            var selectedFeatures = new List<MapFeature>();

            var leftLng = center.Longitude - metersDelta;
            var rightLng = center.Longitude + metersDelta;
            // topLat holds the smaller latitude and bottomLat the larger one, and the test below
            // uses them as the minimum and the maximum.
            var topLat = center.Latitude - metersDelta;
            var bottomLat = center.Latitude + metersDelta;

            foreach(var feature in features)
            {
                // Only the first coordinate decides; a feature with an empty coordinate list makes
                // First throw.
                var featureLatitude = feature.Geometry.Coordinates.First().Latitude;
                var featureLongitude = feature.Geometry.Coordinates.First().Longitude;

                // The bounds are inclusive, so a point lying exactly on an edge is kept.
                if (featureLongitude >= leftLng && featureLongitude <= rightLng && featureLatitude >= topLat && featureLatitude <= bottomLat)
                    selectedFeatures.Add(feature);
            }

            return selectedFeatures;
        }

        /// <summary>
        /// Creates a perimeter around the user location
        /// </summary>
        /// <returns>The perimeter.</returns>
        /// <param name="lat">Lat.</param>
        /// <param name="lng">Lng.</param>
        public static MapFeature CreatePerimeter(double lat, double lng)
        {
            // The perimeter reaches 350 meters out from the position, converted to degrees.
            var metersDelta = MapHelper.OneMeterLatLngConstant * 350;
            // The points run clockwise from north: north, north-east, east, south-east, south,
            // south-west, west, north-west. Together they form a square that includes the
            // midpoints of its sides.
            var userPerimeter = new MapFeature
            {
                Geometry = new MapFeatureGeometry
                {
                    Coordinates = new List<ILocation>
                    {
                        new Geolocation { Latitude = lat + metersDelta, Longitude = lng, Accuracy = 1 },
                        new Geolocation { Latitude = lat + metersDelta, Longitude = lng + metersDelta, Accuracy = 1 },
                        new Geolocation { Latitude = lat, Longitude = lng + metersDelta, Accuracy = 1 },
                        new Geolocation { Latitude = lat - metersDelta, Longitude = lng + metersDelta, Accuracy = 1 },
                        new Geolocation { Latitude = lat - metersDelta, Longitude = lng, Accuracy = 1 },
                        new Geolocation { Latitude = lat - metersDelta, Longitude = lng - metersDelta, Accuracy = 1 },
                        new Geolocation { Latitude = lat, Longitude = lng - metersDelta, Accuracy = 1 },
                        new Geolocation { Latitude = lat + metersDelta, Longitude = lng - metersDelta, Accuracy = 1 }
                    }
                },
                Type = MapFeatureType.FreeFloatPolygon,
                Properties = new MapFeatureProperties()
            };
            return userPerimeter;
        }

        /// <summary>
        /// Returns true as soon as any single vertex of region2 lies inside region1 according to
        /// ContainsPoint, not only when all of them do. An empty region2 gives false.
        /// </summary>
        public static bool IsRegionWithinRegion(MapFeature region1, MapFeature region2)
        {
            bool isRegion2InRegion1 = false;

            foreach (var locationInRegion2 in region2.Geometry.Coordinates)
            {
                if (isRegion2InRegion1)
                    break;

                isRegion2InRegion1 = region1.ContainsPoint(locationInRegion2.Latitude, locationInRegion2.Longitude);
            }

            return isRegion2InRegion1;
        }

		/// <summary>
		/// Get closest station to location
		/// </summary>
		/// <param name="MapFeatures">List of charging and virtual stations </param>
		/// <param name="location">The user location</param>
		/// <param name="virtualStationsOnly">Flag for virtual stations or charging pickup area only</param>
		/// <returns>The closest station to the location.</returns>
        public static MapFeature GetClosestStationToLocation(IEnumerable<MapFeature> MapFeatures, ILocation location, bool virtualStationsOnly=false)
        {
            // Keyed by Properties.Id, so a repeated Id among the matching stations makes Add throw
            // ArgumentException.
            var distanceDict = new Dictionary<int, double>();
            foreach (var item in MapFeatures)
            {
				// Each call considers exactly one type: virtual stations when the flag is set,
				// charging stations otherwise.
				if (virtualStationsOnly && item.Type != MapFeatureType.VirtualStation)
					continue;
				else if (!virtualStationsOnly && item.Type != MapFeatureType.ChargingStation)
					continue;

                var stationLocation = item.Geometry.Coordinates[0];
				var distance = MapHelper.CalculateDistance(stationLocation, location, MapHelper.DistanceUnit.Meters);
				// Stations farther than 100 meters are dropped; a station at exactly 100 meters
				// still counts.
				if (distance > 100)
					continue;
				
                distanceDict.Add(item.Properties.Id, distance);
            }

            // Null when no station of the chosen type is within range.
            if (distanceDict.Count == 0) return null;

            // OrderBy is stable, so among equal distances the first station seen wins. For
            // example, distances of 80 and 40 pick the station at 40.
            var stationId = distanceDict.OrderBy(x => x.Value).First().Key;
            // The chosen Id is looked up again in the full input, and the first feature carrying
            // that Id is returned.
            return MapFeatures.FirstOrDefault(station => station.Properties.Id == stationId);
        }
    }
}
