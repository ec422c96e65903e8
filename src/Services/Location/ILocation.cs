/*
 * A mutable latitude/longitude pair that can also be read out as a double array.
 */
namespace Zalraria.Services.Location
{
    public interface ILocation
    {
        double Latitude { get; set; }
        double Longitude { get; set; }
        double[] ToArray();
    }
}
