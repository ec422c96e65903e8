/*
 * Mutable ILocation implementation that holds coordinates plus an optional accuracy and timestamp.
 */
using System;

namespace Zalraria.Services.Location
{
    public class Geolocation : ILocation
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>
        /// Longitude comes first in the returned pair, the reverse of the constructor order.
        /// </summary>
        public double[] ToArray() => new double[2] { Longitude, Latitude };

        public double Accuracy { get; set; }
        public DateTimeOffset Timestamp { get; set; }

        /// <summary>
        /// Copies only latitude and longitude; Accuracy and Timestamp keep their defaults.
        /// </summary>
        public Geolocation(ILocation location)
        {
            Latitude = location.Latitude;
            Longitude = location.Longitude;
        }

        public Geolocation(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public Geolocation(double latitude, double longitude, double accuracy)
        {
            Latitude = latitude;
            Longitude = longitude;
            Accuracy = accuracy;
        }

        public Geolocation() { }
    }
}
