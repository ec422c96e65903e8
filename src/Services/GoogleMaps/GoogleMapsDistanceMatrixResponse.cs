namespace Zalraria.Services.GoogleMaps
{
    /// <summary>
    /// Top-level status of the whole distance matrix response.
    /// </summary>
    public enum StatusDistanceTopLevel
    {
        OK, INVALID_REQUEST, MAX_ELEMENTS_EXCEEDED, OVER_DAILY_LIMIT, OVER_QUERY_LIMIT, REQUEST_DENIED, UNKNOWN_ERROR
    }

    /// <summary>
    /// Status of each single origin-destination element within the response.
    /// </summary>
    public enum StatusDistanceElementLevel
    {
        OK, NOT_FOUND, ZERO_RESULTS, MAX_ROUTE_LENGTH_EXCEEDED
    }
}
