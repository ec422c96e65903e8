/*
 * Loads the free-float map polygons stored as JSON in AppSettings and finds which one contains a
 * position.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Zalraria.Models;
using Zalraria.Extensions;
using Zalraria.Services.Location;
using Zalraria.Services.JsonConverters;

namespace Zalraria.Helpers
{
    public class PolygonHelper
    {
        #region Additional methods

        public static List<MapFeature> GetFreeFloatPolygons()
        {
            var jsonFreeFloats = AppSettings.AllFreeFloatPolygons;
            // The custom converter turns the JSON coordinates into location objects while
            // deserializing.
            var polygons = JsonConvert.DeserializeObject<List<MapFeature>>(jsonFreeFloats, new LatLongToLocationConverter<MapFeature>());

            // A null deserialization result becomes an empty list, so callers can iterate without
            // a null check.
            return polygons ?? new List<MapFeature>();
        }

        public static List<MapFeature> GetFreeFloatOverlay()
        {
            var jsonFreeFloats = AppSettings.FreeFloatOverlay;
            var polygons = JsonConvert.DeserializeObject<List<MapFeature>>(jsonFreeFloats, new LatLongToLocationConverter<MapFeature>());

            return polygons ?? new List<MapFeature>();
        }

        /// <summary>
        /// Returns the Id of the first containing polygon in enumeration order, 0 when none
        /// contains the point, and -1 for a null position; a polygon whose Id is 0 is
        /// indistinguishable from no match.
        /// </summary>
        public static int GetContainingPolygonId(ILocation UserPosition, IEnumerable<MapFeature> polygons)
        {
            if (UserPosition == null)
                return -1; // -1 In Case of Null Found!

            foreach (var poly in polygons)
            {
                var withInBool = poly.ContainsPoint(UserPosition.Latitude, UserPosition.Longitude);

                if (withInBool)
                {
                    return poly.Properties.Id;
                }
            }

            return 0;
        }

        #endregion
    }
}
