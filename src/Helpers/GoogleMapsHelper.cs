/*
 * Converts between location sequences and encoded polyline strings. Each coordinate is scaled by
 * 1e5 to an integer and stored as a difference from the previous point. The sign goes into the low
 * bit, and the value is split into 5-bit chunks, each offset by 63, with 0x20 marking that more
 * chunks follow. DecodePolyline is an iterator, so its empty-input check and exception happen only
 * when enumeration begins.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zalraria.Services.Location;

namespace Zalraria.Helpers
{
    public static class GoogleMapsHelper
    {
        public static IEnumerable<ILocation> DecodePolyline(string encodedPoints)
        {
            if (string.IsNullOrEmpty(encodedPoints))
                throw new ArgumentNullException("encodedPoints");
            char[] polylineChars = encodedPoints.ToCharArray();
            int index = 0;

            int currentLat = 0;
            int currentLng = 0;
            int next5bits;

            while (index < polylineChars.Length)
            {
                int sum = 0;
                int shifter = 0;

                do
                {
                    // Subtracting 63 recovers the chunk; a value of 32 or more means another chunk
                    // follows.
                    next5bits = (int)polylineChars[index++] - 63;
                    sum |= (next5bits & 31) << shifter;
                    shifter += 5;
                } while (next5bits >= 32 && index < polylineChars.Length);

                // If the latitude used up the last character, no longitude remains, so the
                // incomplete pair is dropped.
                if (index >= polylineChars.Length)
                    break;

                // An odd sum encodes a negative value: sum 3 gives ~(3>>1) = ~1 = -2.
                currentLat += (sum & 1) == 1 ? ~(sum >> 1) : (sum >> 1);

                sum = 0;
                shifter = 0;

                do
                {
                    next5bits = (int)polylineChars[index++] - 63;
                    sum |= (next5bits & 31) << shifter;
                    shifter += 5;
                } while (next5bits >= 32 && index < polylineChars.Length);

                // The longitude may legitimately end on the final character, so it only stops when
                // a continuation bit was still expected.
                if (index >= polylineChars.Length && next5bits >= 32)
                    break;

                currentLng += (sum & 1) == 1 ? ~(sum >> 1) : (sum >> 1);

                var latLong = new LatLongLocation { Latitude = Convert.ToDouble(currentLat) / 100000.0, Longitude = Convert.ToDouble(currentLng) / 100000.0 };

                yield return latLong;
            }
        }

        public static string EncodePolyline(IEnumerable<ILocation> points)
        {
            var str = new StringBuilder();

            Action<int> encodeDiff = (diff) =>
            {
                // Example: diff -2 shifts to -4, is inverted to 3 and is written as a single char
                // 3+63 = 'B'.
                int shifted = diff << 1;
                if (diff < 0)
                    shifted = ~shifted;
                int rem = shifted;
                while (rem >= 0x20)
                {
                    str.Append((char)((0x20 | (rem & 0x1f)) + 63));

                    rem >>= 5;
                }

                str.Append((char)(rem + 63));
            };

            int lastLat = 0;
            int lastLng = 0;

            foreach (var point in points)
            {
                // Deltas come from the rounded values, so rounding errors do not accumulate along
                // the line.
                int lat = (int)Math.Round(point.Latitude * 1E5);
                int lng = (int)Math.Round(point.Longitude * 1E5);

                encodeDiff(lat - lastLat);
                encodeDiff(lng - lastLng);

                lastLat = lat;
                lastLng = lng;
            }

            return str.ToString();
        }
    }
}
