/*
 * Turns a Mapbox feature whose type is "spot" into a Google Maps parking-dock pin and stores the
 * pin on the feature. Null features and any other type give null.
 */
using Xamarin.Forms.GoogleMaps;

using Zalraria.Models;
using Zalraria.Models.Mapbox;
using Zalraria.Helpers;

namespace Zalraria.Extensions
{
    public static class MapboxFeatureExtensions
    {
        public static Pin AsPin(this Feature feature)
        {
            if (feature == null)
                return null;

            if (feature.properties.type != "spot")
                return null;

            var pin = new Pin();

            // Only the first coordinate is used, and a null coordinate gives a default Position.
            var coord = feature.geometry.coordinates[0];
            var positionPin = coord != null ? new Position(coord.Latitude, coord.Longitude) : new Position();

            pin.Position = positionPin;
            pin.Icon = BitmapDescriptorFactory.FromBundle($"Pins/ic_parking_dock{MapHelper.GetPinIconScaleSuffix()}.png");
            pin.Tag = MapFeatureType.ParkingDock;
            // The pin label is the feature's location text.
            pin.Label = feature.properties.location;
            feature.Pin = pin;

            return pin;
       }
    }
}
