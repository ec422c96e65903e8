/*
 * Static map utilities: a fixed default viewport given by south-west and north-east corners,
 * great-circle distance and midpoint on a spherical Earth, distance text formatting, and pin image
 * suffixes chosen from screen density. GetDefaultGoogleMapsBounds and GetDefaultMapCenter both
 * come from the same two corner fields, so moving a corner changes both. The density helpers read
 * DeviceDisplay each time they are called and only handle Android and iOS.
 */
using Zalraria.Extensions;
using Zalraria.Services.Location;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace Zalraria.Helpers
{
    public static class MapHelper
    {
        /// <summary>
        /// One meter is equal to 6.542306e-06 Latitude-Longitude. This constant will help develoepers to calculate it easily https://stackoverflow.com/
        /// </summary>
        public static readonly double OneMeterLatLngConstant = 0.000006542306;

        /// <summary>
        /// Center location is a SouthWest location translated from a zero pixel offset on the Southwest corner of the map
        /// </summary>
        private static ILocation _defaultSouthWestBound = new LatLongLocation(19.419242, -99.22054); //Ugly Waypoint South West Corner

        /// <summary>
        /// Center location is a NorthEast location translated from a zero pixel offset on the Northeast corner of the map 
        /// </summary>
        private static ILocation _defaultNorthEastBound = new LatLongLocation(19.434247, -99.143429); //Ugly Waypoint North East Corner

        /// <summary>
        /// Chooses the Earth radius that CalculateDistance multiplies by, so the unit of its
        /// returned number follows this choice.
        /// </summary>
        public enum DistanceUnit
        {
            Miles,
            Kilometers,
            Meters
        }

        public static Bounds GetDefaultGoogleMapsBounds()
        {
            // The corners are passed south-west first and north-east second, which matches the
            // Bounds constructor's order.
            return new Bounds(_defaultSouthWestBound.ToGoogleMapsPosition(), _defaultNorthEastBound.ToGoogleMapsPosition());
        }

        public static ILocation GetDefaultMapCenter()
        {
            // The center is the spherical midpoint of the two default corners, not their
            // arithmetic average.
            ILocation center = MidPoint(_defaultSouthWestBound, _defaultNorthEastBound);
            return new LatLongLocation(center.Latitude, center.Longitude);
        }

        /// <summary>
        /// Treats the input as meters and checks the bands in order. Above 1000 gives km with one
        /// decimal (1500 gives "1.5 km"). Below 50 is clamped to "50 m". From 50 to 199 gives whole
        /// meters (120 gives "120 m"). From 200 to 999 gives km (720 gives "0.7 km"). Exactly 1000
        /// matches no band and returns an empty string. N0 and N1 format with the current culture.
        /// </summary>
        public static string FormatDistance(double distance)
        {
            if (distance > 1000)
                return string.Format("{0} km", (distance / 1000).ToString("N1"));
            if(distance < 50)
                return "50 m";
            if (distance < 200)
                return string.Format("{0} m", distance.ToString("N0"));
            if (distance < 1000)
                return string.Format("{0} km", (distance / 1000).ToString("N1"));
            return string.Empty;
        }

        /// <summary>
        /// Haversine distance between two points, in the unit chosen by DistanceUnit. It returns 0
        /// if either point is null. Example: two points 0.01° of latitude apart on one meridian
        /// give dlat ≈ 0.0001745 rad, a2 ≈ 7.6e-9 and c ≈ 0.0001745, so the result is 6371 × c ≈
        /// 1.11 km.
        /// </summary>
        public static double CalculateDistance(ILocation pos1, ILocation pos2, DistanceUnit unit)
        {
            if (pos1 == null || pos2 == null)
                return 0;

            double radius = 6371; // Radius of earth in km
            // Kilometers matches no case and keeps the 6371 km radius unchanged.
            switch (unit)
            {
                case DistanceUnit.Miles: 
                    radius /= 1.609; // Radius of earth in miles
                    break;
                case DistanceUnit.Meters:
                    radius *= 1000; // radius of earth in meters
                    break;
            }

            double dlat = (pos2.Latitude - pos1.Latitude).ToRadians();
            double dlng = (pos2.Longitude - pos1.Longitude).ToRadians();
            double a2 = (Math.Sin(dlat / 2) * Math.Sin(dlat / 2)) + (Math.Cos(pos1.Latitude.ToRadians()) *
                            Math.Cos(pos2.Latitude.ToRadians()) * Math.Sin(dlng / 2) * Math.Sin(dlng / 2));
            // Clamping to 1 keeps Asin within its domain when rounding pushes the square root just
            // above 1 for nearly antipodal points.
            double c = 2 * Math.Asin(Math.Min(1, Math.Sqrt(a2)));
            var distance = radius * c; // Distance in km/miles
            return distance;
        }

        /// <summary>
        /// Great-circle midpoint of two points, computed in radians and converted back to degrees.
        /// The inputs are copied into new locations first.
        /// </summary>
        public static ILocation MidPoint(ILocation pos1, ILocation pos2)
        {
            var firstPoint = new LatLongLocation() { Latitude = pos1.Latitude, Longitude = pos1.Longitude };
            var secondPoint = new LatLongLocation() { Latitude = pos2.Latitude, Longitude = pos2.Longitude };

            if (firstPoint == null || secondPoint == null)
                return new LatLongLocation(0, 0);

            var dLon = (secondPoint.Longitude - firstPoint.Longitude).ToRadians();
            // The copy's fields are overwritten with radians in place. Because of the copy, the
            // caller's locations stay in degrees.
            firstPoint.Latitude = firstPoint.Latitude.ToRadians();
            firstPoint.Longitude = firstPoint.Longitude.ToRadians();
            var lat2 = secondPoint.Latitude.ToRadians();

            var Bx = Math.Cos(lat2) * Math.Cos(dLon);
            var By = Math.Cos(lat2) * Math.Sin(dLon);
            var lat3 = Math.Atan2(Math.Sin(firstPoint.Latitude) + Math.Sin(lat2), Math.Sqrt(((Math.Cos(firstPoint.Latitude) + Bx) * (Math.Cos(firstPoint.Latitude) + Bx) + By * By)));
            var lon3 = firstPoint.Longitude + Math.Atan2(By, Math.Cos(firstPoint.Latitude) + Bx);

            return new LatLongLocation() { Latitude = lat3.ToDegree(), Longitude = lon3.ToDegree() };
        }

        /// <summary>
        /// Sorts the screen into three density buckets. On Android the bucket comes from pixel
        /// height: below 240 is ldpi, 240–979 is mdpi, and 980 or more is hdpi. On iOS it comes
        /// from the scale factor: exactly 2.0 is mdpi, exactly 3.0 is hdpi, and any other value is
        /// ldpi. Other platforms throw NotImplementedException, which passes up through both suffix
        /// methods.
        /// </summary>
        private static DensityValues GetDisplayDensity()
        {
            var height = DeviceDisplay.MainDisplayInfo.Height;
            var density = DeviceDisplay.MainDisplayInfo.Density;
            if (Device.RuntimePlatform == Device.Android)
            {
                if (height >= 240 && height < 980)
                {
                    return DensityValues.mdpi;
                }
                else if (height >= 980)
                {
                    return DensityValues.hdpi;
                }
                else
                {
                    return DensityValues.ldpi;
                }
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                if (density == 2.0)
                {
                    return DensityValues.mdpi;
                }
                if (density == 3.0)
                {
                    return DensityValues.hdpi;
                }
                else
                {
                    return DensityValues.ldpi;
                }
            }
            throw new NotImplementedException();
        }

        public static string GetPinIconScaleSuffix()
        {
            var val = GetDisplayDensity();
            if (val == DensityValues.mdpi)
            {
                return "@2x";
            }
            else if( val == DensityValues.hdpi)
            {
                return "@3x";
            }
            return "";
        }

        public static string GetPinIconZoomSuffix()
        {
            
            var val = GetDisplayDensity();
            if (val == DensityValues.hdpi)
            {
                return "@2x";
            }
            return "";
        }

        public enum DensityValues
        {
            ldpi = 0,
            mdpi = 1,
            hdpi = 2
        }
    }
}
