/*
 * Converts between millisecond counts since the 1970 UTC epoch and DateTime values, in both
 * directions.
 */
using System;

namespace Zalraria.Extensions
{
    public static class DateTimeExtensions
    {
	    private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	    public static DateTime FromUnixTime(this long unixTime)
	    {
	        return epoch.AddMilliseconds(unixTime);
	    }

		public static long ToUnixTime(this DateTime date)
		{
			// Convert.ToInt64 rounds fractional milliseconds to the nearest whole value instead of
			// truncating them.
			return Convert.ToInt64((date - epoch).TotalMilliseconds);
		}
    }
}
