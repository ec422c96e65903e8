/*
 * Rounds a duration up to the next multiple of n minutes; 7.5 minutes with n = 5 gives 10 minutes.
 */
using System;

namespace Zalraria.Extensions
{
    public static class TimeSpanExtensions
    {
        public static TimeSpan Ceiling(this TimeSpan timeSpan, int n)
        {
            return TimeSpan.FromMinutes(n * Math.Ceiling(timeSpan.TotalMinutes / n));
        }
    }
}
