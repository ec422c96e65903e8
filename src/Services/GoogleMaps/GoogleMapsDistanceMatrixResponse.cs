/*
 * Models the JSON of a Google Maps Distance Matrix reply for Newtonsoft.Json. It holds a top-level
 * status, the resolved address lists and a grid of rows. Each element in a row carries its own
 * status plus a distance and a duration.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zalraria.Services.GoogleMaps
{
    /// <summary>
    /// The distances and durations from one origin to each destination, in request order.
    /// </summary>
    public class DistanceMatrixResponse
    {
        /// <summary>
        /// Status enums parse from their member names; if the status field is missing, the value
        /// stays at its default, OK.
        /// </summary>
        public StatusDistanceTopLevel Status { get; set; }
        /// <summary>
        /// Snake_case keys need explicit names. Rows and Status match their lowercase JSON keys
        /// because Newtonsoft matches property names case-insensitively.
        /// </summary>
        [JsonProperty("destination_addresses")]
        public IList<string> DestinationAddresses { get; set; }
        [JsonProperty("origin_addresses")]
        public IList<string> OriginAddresses { get; set; }
        public IList<DistanceMatrixRow> Rows { get; set; }
    }

    public class DistanceMatrixRow
    {
        public IList<DistanceMatrixElement> Elements { get; set; }
    }

    public class DistanceMatrixElement
    {
        /// <summary>
        /// Checked per element: the top-level status can be OK while an element is NOT_FOUND or
        /// ZERO_RESULTS.
        /// </summary>
        public StatusDistanceElementLevel Status { get; set; }
        public TextValue Distance { get; set; }
        public TextValue Duration { get; set; }
    }

    public class TextValue
    {
        public string Text { get; set; }
        /// <summary>
        /// Numeric form of the quantity, stored as a double; Text holds its string form.
        /// </summary>
        public double Value { get; set; }
    }

    public enum StatusDistanceTopLevel
    {
        OK, INVALID_REQUEST, MAX_ELEMENTS_EXCEEDED, OVER_DAILY_LIMIT, OVER_QUERY_LIMIT, REQUEST_DENIED, UNKNOWN_ERROR
    }

    public enum StatusDistanceElementLevel
    {
        OK, NOT_FOUND, ZERO_RESULTS, MAX_ROUTE_LENGTH_EXCEEDED
    }
}
