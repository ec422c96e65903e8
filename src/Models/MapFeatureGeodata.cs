/*
 * Dataset metadata of a map feature, mapped from snake_case JSON keys; LastUpdated is nullable, so
 * a missing or null timestamp leaves it null.
 */
using System;
using Newtonsoft.Json;

namespace Zalraria.Models
{
    public class MapFeatureGeodata
    {
        [JsonProperty(PropertyName = "dataset_public_id")]
        public string DatasetPublicId { get; set; }
        
        [JsonProperty(PropertyName = "dataset_private_id")]
        public string DatasetPrivateId { get; set; }
        
        [JsonProperty(PropertyName = "last_updated")]
        public DateTime? LastUpdated { get; set; }
        
        [JsonProperty(PropertyName = "unified_polygon")]
        public bool UnifiedPolygon { get; set; }
    }
}
