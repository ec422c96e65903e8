/*
 * Json.NET converter for bool and bool? members whose server values may arrive as strings or
 * numbers; it reads loosely and writes the value back unchanged.
 */
using System;
using Newtonsoft.Json;

namespace Zalraria.Converters
{
    /// <summary>
    /// Reads booleans that the server may send as strings ("true", "1", "false", "0") or numbers.
    /// </summary>
    public class StringToBooleanConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(bool) || objectType == typeof(bool?);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                    // A JSON null becomes false for a plain bool, which cannot hold null, and
                    // stays null for bool?.
                    return objectType == typeof(bool) ? (object)false : null;
                case JsonToken.Boolean:
                    return reader.Value;
                case JsonToken.Integer:
                    return Convert.ToInt64(reader.Value) != 0;
                default:
                    // Strings and any other token: " 1 " or "TRUE" read as true, while "yes" or
                    // "2" read as false.
                    var text = reader.Value?.ToString().Trim();
                    return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value);
        }
    }
}
