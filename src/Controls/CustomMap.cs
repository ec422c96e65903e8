using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Zalraria.Models;
using Zalraria.Services.Location;

namespace Zalraria.Controls
{
    /// <summary>
    /// The app's map: the zone polygons and the route to the scooter are drawn here; pins, camera
    /// and the rest come from the base map.
    /// </summary>
    public class CustomMap : Map
    {
        Polyline _route;

        /// <summary>
        /// Replaces the zone polygons drawn before (those tagged with their MapFeature) with one
        /// polygon per feature. Colours are hex strings, e.g. "7FCCCCCC" (ARGB) or "C9CAE4" (RGB).
        /// Features with fewer than 3 coordinates are skipped.
        /// </summary>
        public void DrawMapPolygons(IEnumerable<MapFeature> polygons, string fillHex, string strokeHex, int strokeWidth)
        {
            foreach (var old in Polygons.Where(p => p.Tag is MapFeature).ToList())
                Polygons.Remove(old);

            foreach (var feature in polygons ?? Enumerable.Empty<MapFeature>())
            {
                var coords = feature?.Geometry?.Coordinates?.Where(c => c != null).ToList();
                if (coords == null || coords.Count < 3)
                    continue;

                var polygon = new Polygon
                {
                    FillColor = Color.FromHex(fillHex),
                    StrokeColor = Color.FromHex(strokeHex),
                    StrokeWidth = strokeWidth,
                    Tag = feature
                };
                foreach (var c in coords)
                    polygon.Positions.Add(new Position(c.Latitude, c.Longitude));
                Polygons.Add(polygon);
            }
        }

        /// <summary>
        /// Replaces the route line; an empty or one-point list only clears it.
        /// </summary>
        public void DrawRoutePolyline(IEnumerable<ILocation> points)
        {
            if (_route != null)
                Polylines.Remove(_route);
            _route = null;

            var positions = (points ?? Enumerable.Empty<ILocation>()).Where(p => p != null).ToList();
            if (positions.Count < 2)
                return;

            _route = new Polyline { StrokeColor = Color.FromHex("00A5C3"), StrokeWidth = 5 };
            foreach (var p in positions)
                _route.Positions.Add(new Position(p.Latitude, p.Longitude));
            Polylines.Add(_route);
        }
    }
}
