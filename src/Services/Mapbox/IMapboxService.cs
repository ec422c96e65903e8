/*
 * Declares the Mapbox calls: dataset features, reverse geocoding of a location, a generic typed
 * GET and response handling.
 */
using Zalraria.Models.Mapbox;
using Zalraria.Services.Location;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Net.Http;
using System.Threading.Tasks;

namespace Zalraria.Services.Mapbox
{
    /// <summary>
    /// Serialized as the member names "Point" and "Polygon".
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum GeometryType
    {
        Point, Polygon
    }

    public interface IMapboxService
    {
        Task<FeaturesResponse> GetDatasetFeatures(string datasetId);
        Task<ReverseGeocodingResponse> GetAddressFromLocation(ILocation location);
        Task<TResult> GetAsync<TResult>(string uri);
        Task HandleResponse(HttpResponseMessage response);
    }
}
