/*
 * Converts a service Bounds, given as southwest and northeast corners, into the Google Maps
 * control's Bounds by copying each corner's latitude and longitude.
 */
using GMBounds = Xamarin.Forms.GoogleMaps.Bounds;
using Zalraria.Services.GoogleMaps;
using GMPosition = Xamarin.Forms.GoogleMaps.Position;

namespace Zalraria.Extensions
{
    public static class GoogleMapsExtensions
    {
		public static GMBounds ToGoogleMapsBounds(this Bounds value)
        {
			return new GMBounds(new GMPosition(value.Southwest.Lat, value.Southwest.Lng), new GMPosition(value.Northeast.Lat, value.Northeast.Lng));
        }
    }
}
