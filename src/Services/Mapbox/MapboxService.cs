/*
 * Calls Mapbox web APIs over one HttpClient per service instance and turns the JSON replies into
 * model objects. GetDatasetFeatures and GetAddressFromLocation only build request URLs, and both
 * go through GetAsync. GetAsync sends the GET, lets HandleResponse throw on a non-success status,
 * and deserializes the body with Newtonsoft.Json. ReverseGeocodingResponse and FeatureGeocoding
 * mirror the reverse-geocoding reply fields by their JSON names.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Zalraria.Models.Mapbox;
using Zalraria.Services;
using Zalraria.Services.Location;

namespace Zalraria.Services.Mapbox
{
    public class MapboxService: IMapboxService
    {
        /// <summary>
        /// Built once in the constructor with the handler from RequestHelper.CreateHandler and
        /// reused for every request this instance sends.
        /// </summary>
        HttpClient Client { get; set; }
        string endpoint_datasets = "https://api.mapbox.com/datasets/v1/zalraria";


        public MapboxService() {
            Client = new HttpClient(Request.RequestHelper.CreateHandler());
            // A request running past 60 seconds is cancelled by HttpClient, and GetAsync then
            // fails with a TaskCanceledException.
            Client.Timeout = TimeSpan.FromSeconds(60);
        }

        public async Task<FeaturesResponse> GetDatasetFeatures(string datasetId) {
            var url = $"{endpoint_datasets}/{datasetId}/features?access_token=YOUR_MAPBOX_ACCESS_TOKEN";
            // ConfigureAwait(false) lets this method resume without the captured context; the
            // caller's own await is unaffected.
            var response = await GetAsync<FeaturesResponse>(url).ConfigureAwait(false);
            return response;
        }

        public async Task<ReverseGeocodingResponse> GetAddressFromLocation(ILocation location) {
            var url = "https://api.mapbox.com/";
            // The coordinates go in longitude-then-latitude order, for example
            // "-99.13,19.43.json". Doubles are formatted with the invariant culture, so the
            // decimal separator is always a period.
            url += $"geocoding/v5/mapbox.places/{location.Longitude.ToString(CultureInfo.InvariantCulture)},{location.Latitude.ToString(CultureInfo.InvariantCulture)}.json?";
            // Restricts the reply to features of type address.
            url += $"types=address";
            url += "&access_token=YOUR_MAPBOX_ACCESS_TOKEN";
            ReverseGeocodingResponse response = await GetAsync<ReverseGeocodingResponse>(url);
            return response; 

        }

        public async Task<TResult> GetAsync<TResult>(string uri) {

            var response = await Client.GetAsync(uri);
            await HandleResponse(response);
            string data = await response.Content.ReadAsStringAsync();
            // Deserialization is handed to the thread pool, so parsing a large reply does not run
            // on the calling thread.
            return await Task.Run(() => { return JsonConvert.DeserializeObject<TResult>(data); });
        }

        /// <summary>
        /// For any non-2xx status the response body becomes the exception message, so callers see
        /// the server's error text. Successful responses pass through without their content being
        /// read here.
        /// </summary>
        public async Task HandleResponse(HttpResponseMessage response) {
            if (!response.IsSuccessStatusCode) {
                var content = await response.Content.ReadAsStringAsync();
                throw new HttpRequestException(content);
            }
        }
    }
    public class ReverseGeocodingResponse {

        [JsonProperty("type")]
        public string type { get; set; }

        [JsonProperty("query")]
        public System.Collections.Generic.IList<double> query { get; set; }

        [JsonProperty("features")]
        public System.Collections.Generic.IList<FeatureGeocoding> features { get; set; }

        [JsonProperty("attribution")]
        public string attribution { get; set; }
    }
    public class FeatureGeocoding {

        [JsonProperty("id")]
        public string id { get; set; }

        [JsonProperty("address")]
        public string address { get; set; }

        [JsonProperty("text")]
        public string text { get; set; }
    }

}
