using Zalraria.Extensions;

namespace Zalraria.Converters
{
    /// <summary>
    /// Shows how many people the scooter carries ("Individual" or "2 Personas").
    /// </summary>
    public class MapFeatureToDisplayScooterCapacity : MapFeatureTextConverter
    {
        public MapFeatureToDisplayScooterCapacity() : base(MapFeatureExtensions.GetDisplayCapacity)
        {
        }
    }
}
