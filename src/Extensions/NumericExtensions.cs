/*
 * Converts angles between degrees and radians; for example, 180 degrees becomes π, and π radians
 * becomes 180.
 */
using System;

namespace Zalraria.Extensions
{
    public static class NumericExtensions
    {
        public static double ToRadians(this double val)
        {
            return Math.PI / 180 * val;
        }
        public static double ToDegree(this double val)
        {
            return val * 180 / Math.PI;
        }
    }
}
