/*
 * Holds a feature's coordinates; the custom converter turns the JSON "coordinates" array into
 * ILocation objects in place of default deserialization.
 */
using System.Collections.Generic;
using Zalraria.Services.JsonConverters;
using Zalraria.Services.Location;
using Newtonsoft.Json;

namespace Zalraria.Models
{
    public class MapFeatureGeometry
    {
        /*******************************
         *      Attributes
        ******************************/
        [JsonProperty("coordinates")]
        [JsonConverter(typeof(LatLongToLocationConverter<MapFeature>))]
        public List<ILocation> Coordinates { get; set; }
    }
}
