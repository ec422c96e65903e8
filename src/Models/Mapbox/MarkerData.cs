/*
 * Shapes for deserializing a JSON feature collection. FeaturesResponse holds features, and each
 * feature pairs a Properties record with a Geometry. The Geometry coordinates are read and written
 * through the converter named in its attribute.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Newtonsoft.Json;
using Zalraria.Services.JsonConverters;
using Zalraria.Services.Mapbox;
using Zalraria.Services.Location;

namespace Zalraria.Models.Mapbox
{
    public class Properties{
        public string type {get;set;}

        public string location {get;set;}

        public string street_1 {get;set;}

        public string street_2 {get;set;}

        public string place_description {get;set;}

        public bool parking_allowed {get;set;}

        public string title {get;set;}

        public string nombre_zona {get;set;}

    }
    public class Geometry
    {
        [JsonConverter(typeof(LatLongToLocationConverter<MapboxService>))]
        public List<ILocation> coordinates {get;set;}

        public GeometryType type {get;set;}
    }

    public class FeaturesResponse
    {
        public IList<Feature> features {get;set;}
    }

    public class Feature
    {
        public Properties properties {get;set;}

        public Geometry geometry {get;set;}

        /// <summary>
        /// Excluded from JSON, so this map pin exists only in memory alongside the feature.
        /// </summary>
        [JsonIgnore]
        public Xamarin.Forms.GoogleMaps.Pin Pin {get;set;}
    }
}
