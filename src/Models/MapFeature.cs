/*
 * Map item read from JSON, made of a type, a geometry and properties, plus a map Pin that exists
 * only at runtime.
 */
using Xamarin.Forms.GoogleMaps;

namespace Zalraria.Models
{
    public class MapFeature
    {
        /// <summary>
        /// Joins the properties' Id with the type, so features of different types that share an Id
        /// still get distinct keys; throws if Properties is null.
        /// </summary>
        public string UniqueId => $"{Properties.Id}-{Type}";
        
        /*******************************
         *      Attributes
        ******************************/
        public MapFeatureType Type { get; set; }
        public MapFeatureGeometry Geometry { get; set; }
        public MapFeatureProperties Properties { get; set; }
        
        [Newtonsoft.Json.JsonIgnore]
        public Pin Pin { get; set; }
    }
}
