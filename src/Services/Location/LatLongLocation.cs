/*
 * Holds a latitude and longitude pair as an ILocation. ToArray returns them longitude first, as
 * [lng, lat].
 */
namespace Zalraria.Services.Location
{
    public class LatLongLocation: ILocation
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public LatLongLocation(double lat, double lng){
            Latitude = lat;
            Longitude = lng;
        }
        public LatLongLocation(){}
        public double[] ToArray(){
            return new double[] { Longitude, Latitude };
        }
    }

}
