using Zalraria.Services.Location;
using Zalraria.Services.Mapbox;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Zalraria.Services.JsonConverters
{
    /// <summary>
    /// Reads coordinate JSON into a List&lt;ILocation&gt;. When T is MapboxService, pairs are read
    /// as [longitude, latitude]; otherwise as [latitude, longitude]. Accepts a flat pair, an array
    /// of pairs, or objects with Latitude and Longitude.
    /// </summary>
    public class LatLongToLocationConverter<T> : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(List<ILocation>);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jObject = JToken.Load(reader);

            var locationList = new List<ILocation>();

            if (jObject.Type == JTokenType.Array)
            {
                var jArray = JArray.FromObject(jObject);

                for (int i = 0; i < jArray.Count; i++)
                {
                    // A number element means the token is one flat pair. Only its first two
                    // numbers are read, then the loop stops.
                    if (Equals(JTokenType.Float, jObject[i].Type) || Equals(JTokenType.Integer, jObject[i].Type))
                    {
                        if (typeof(T) == typeof(MapboxService))
                        {
                            // [-3.7, 40.4] becomes latitude 40.4, longitude -3.7 for
                            // MapboxService.
                            locationList.Add(new LatLongLocation((double)jObject[1], (double)jObject[0]));
                            break;
                        }

                        locationList.Add(new LatLongLocation((double)jObject[0], (double)jObject[1]));
                        break;
                    }

                    if (jObject[i] is JArray)
                    {
                        var jArrayPosition = JArray.FromObject(jObject[i]);

                        for (int j = 0; j < jArrayPosition.Count; j++)
                        {
                            if (typeof(T) == typeof(MapboxService))
                            {
                                locationList.Add(new LatLongLocation((double)jArrayPosition[j][1], (double)jArrayPosition[j][0]));
                            }
                            else
                            {
                                locationList.Add(new LatLongLocation((double)jArrayPosition[j][0], (double)jArrayPosition[j][1]));
                            }
                        }
                    }
                    else if (jObject[i] is JObject)
                    {
                        locationList.Add(new LatLongLocation((double)jObject[i]["Latitude"], (double)jObject[i]["Longitude"]));
                    }
                }
            }

            if (locationList.Count > 0)
            {
                return locationList;
            }
            else
            {
                // A non-array token, or an array that produced no points, is deserialized as a
                // single ILocation.
                return new List<ILocation>()
                {
                    jObject.ToObject<ILocation>()
                };
            }
        }

        /// <summary>
        /// Read-only converter: writing is left to the default serializer.
        /// </summary>
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
