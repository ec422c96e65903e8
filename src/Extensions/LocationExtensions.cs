/*
 * Adapts location types from the geolocator plugin, Xamarin.Essentials and the Google Maps control
 * into the app's Geolocation or ILocation forms, and measures great-circle distance between two
 * ILocation points. The Essentials and plugin conversions return null for null input, so callers
 * must null-check. Distances use the haversine formula with an earth radius scaled to the
 * requested unit.
 */
using System;

using Plugin.Geolocator.Abstractions;

using GMPosition= Xamarin.Forms.GoogleMaps.Position;
using GMCameraPosition = Xamarin.Forms.GoogleMaps.CameraPosition;

using Zalraria.Helpers;
using Zalraria.Services.Location;

using XLocation = Xamarin.Essentials.Location;

namespace Zalraria.Extensions
{
    public static class LocationExtensions
    {
        /// <summary>
        /// A location counts as empty when it is null or when either coordinate is exactly 0, so
        /// points lying on the equator or the prime meridian are reported as empty too.
        /// </summary>
        public static bool IsNullOrEmpty(this ILocation location)
        {
            if (location == null)
                return true;

            if (location.Latitude.Equals(0d) || location.Longitude.Equals(0d))
                return true;

            return false;
        }

        public static GMPosition ToGoogleMapsPosition(this ILocation location)
        {
            return new GMPosition(location.Latitude, location.Longitude) ;
        }

        public static Geolocation ToGeolocation(this XLocation location)
        {
            if (location == null)
                return null;

            // A missing Essentials accuracy becomes -1, and the timestamp is converted to local
            // time.
            return new Geolocation
            {
                Latitude = location.Latitude,
                Longitude = location.Longitude,
                Accuracy = location.Accuracy ?? -1,
                Timestamp = location.Timestamp.ToLocalTime()
            };
        }

        public static Geolocation ToGeolocation(this Position position)
        {
            if (position == null)
                return null;

            return new Geolocation
            {
                Latitude = position.Latitude,
                Longitude = position.Longitude,
                Accuracy = position.Accuracy,
                Timestamp = position.Timestamp.ToLocalTime()
            };
        }

        public static Geolocation ToGeolocation(this GMPosition position)
        {
            return new Geolocation(position.Latitude, position.Longitude);
        }

        public static Geolocation ToGeolocation(this GMCameraPosition position)
        {
            if (position == null)
                return null;

            return new Geolocation(position.Target.Latitude, position.Target.Longitude, position.Target.Longitude);
        }

        /// <summary>
        /// Haversine distance. For example, two points one degree of latitude apart on the same
        /// meridian give lat = 0.0174533 rad, a = 7.615e-5 and c = 0.0174533, so the result is 6371
        /// × 0.0174533 ≈ 111.19 km.
        /// </summary>
        public static double DistanceTo(this ILocation origin, ILocation destination, MapHelper.DistanceUnit unit)
        {
            // A null endpoint yields 0 rather than an error.
            if (origin == null || destination == null)
                return 0;

            double R = 6371; // Radius of the earth in km

            // Kilometers, and any other unit value, keep the radius of 6371.
            switch (unit)
            {
                case MapHelper.DistanceUnit.Miles:
                    R = R / 1.609; // Radius of the earth in miles
                    break;
                case MapHelper.DistanceUnit.Meters:
                    R = R * 1000; // Radius of the earth in meters
                    break;
            }

            var lat = (destination.Latitude - origin.Latitude).ToRadians();
            var lon = (destination.Longitude - origin.Longitude).ToRadians();

            var a = Math.Sin(lat / 2) * Math.Sin(lat / 2) +
                    Math.Cos(origin.Latitude.ToRadians()) * Math.Cos(destination.Latitude.ToRadians()) *
                    Math.Sin(lon / 2) * Math.Sin(lon / 2);

            // Math.Min caps the value at 1 so rounding cannot push the Asin argument past 1, which
            // would give NaN.
            var c = 2 * Math.Asin(Math.Min(1, Math.Sqrt(a)));

            var d = R * c;

            return d;
        }
    }
}
