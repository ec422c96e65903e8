/*
 * Carries a map target position and an optional radius, with RadiusDefault acting as a floor on
 * that radius.
 */
using Zalraria.Services.Location;

namespace Zalraria.Helpers
{
    public class MoveMapRequest
    {
        public readonly double RadiusDefault = 1000d;

        public MoveMapRequest(ILocation location, double radius, bool useRadiusDefaultAsMinimum = true)
        {
            Location = location;
            // With the flag on, a radius below 1000 is raised to 1000: 300 becomes 1000, while
            // 1500 stays 1500. The one-argument constructor leaves Radius null.
            Radius = useRadiusDefaultAsMinimum && radius < RadiusDefault ? RadiusDefault : radius;
        }

        public MoveMapRequest(ILocation location)
        {
            Location = location;
        }

        public ILocation Location { get; set; }

        public double? Radius { get; set; }
    }
}
