/*
 * Read-only Newtonsoft.Json converter that turns several JSON shapes of coordinates into a
 * List<ILocation> of LatLongLocation points. The type argument T matters only when it is
 * MapboxService. In that case each numeric pair is passed to LatLongLocation with its two values
 * swapped. Writing is not supported.
 */
using Zalraria.Services.Location;
using Zalraria.Services.Mapbox;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Zalraria.Services.JsonConverters
{
    public class LatLongToLocationConverter<T> : JsonConverter
    {
        /// <summary>
        /// Applies only to properties declared exactly as List&lt;ILocation&gt;.
        /// </summary>
        public override bool CanConvert(Type objectType) => objectType == typeof(List<ILocation>);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);

            var locationList = new List<ILocation>();

            if (token.Type == JTokenType.Array)
            {
                var jArray = JArray.FromObject(token);

                for (int i = 0; i < jArray.Count; i++)
                {
                    // An array with a numeric element is taken as one pair such as [a, b]. The
                    // first numeric element adds a single point built from indices 0 and 1 and
                    // ends the loop. For MapboxService, [-3.7, 40.4] becomes LatLongLocation(40.4,
                    // -3.7).
                    if (Equals(JTokenType.Float, token[i].Type) || Equals(JTokenType.Integer, token[i].Type))
                    {
                        if (typeof(T) == typeof(MapboxService))
                        {
                            locationList.Add(new LatLongLocation((double)token[1], (double)token[0]));
                            break;
                        }

                        locationList.Add(new LatLongLocation((double)token[0], (double)token[1]));
                        break;
                    }

                    // A nested array is read as a list of pairs, and each element j supplies
                    // indices 0 and 1.
                    if (token[i] is JArray)
                    {
                        var jArrayPosition = JArray.FromObject(token[i]);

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
                    else if (token[i] is JObject)
                    {
                        // An object element must carry Latitude and Longitude properties. Elements
                        // of any other token type are skipped.
                        locationList.Add(new LatLongLocation((double)token[i]["Latitude"], (double)token[i]["Longitude"]));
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
                // single LatLongLocation.
                return new List<ILocation>()
                {
                    token.ToObject<LatLongLocation>()
                };
            }
        }

        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
