/*
 * Adds a ToJson extension for RaygunRequest that serializes through one shared settings object.
 */
namespace Zalraria.Services.Models
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System.Globalization;

    public static class Serialize
    {
        /// <summary>
        /// Uses Converter.Settings, so every call follows the same date and metadata rules.
        /// </summary>
        public static string ToJson(this RaygunRequest self) => JsonConvert.SerializeObject(self, Converter.Settings);
    }

    internal class Converter
    {
        /// <summary>
        /// Keys such as $id, $ref and $type are read as ordinary properties. Date-like strings stay
        /// strings when parsed. Dates handled by the converter use ISO form, and a date string
        /// without a zone is read as UTC.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                new IsoDateTimeConverter { DateTimeStyles = DateTimeStyles.AssumeUniversal }
            },
        };
    }
}
