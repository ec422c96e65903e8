using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zalraria.Services.GoogleMaps
{
    /// <summary>
    /// The parts of a Google Directions answer that the app reads.
    /// </summary>
    public class DirectionsResponse
    {
        public string Status { get; set; }
        public IList<DirectionsRoute> Routes { get; set; } = new List<DirectionsRoute>();
    }

    public class DirectionsRoute
    {
        public Bounds Bounds { get; set; }
        [JsonProperty("overview_polyline")]
        public OverviewPolyline OverviewPolyline { get; set; }
    }

    public class OverviewPolyline
    {
        /// <summary>
        /// Google's encoded polyline; GoogleMapsHelper.DecodePolyline turns it into locations.
        /// </summary>
        public string Points { get; set; }
    }

    public class Bounds
    {
        public GoogleLatLng Southwest { get; set; }
        public GoogleLatLng Northeast { get; set; }
    }

    public class GoogleLatLng
    {
        public double Lat { get; set; }
        public double Lng { get; set; }
    }
}
