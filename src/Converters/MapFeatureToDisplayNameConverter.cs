using Zalraria.Extensions;

namespace Zalraria.Converters
{
    /// <summary>
    /// Shows the feature's name (station name and status, or scooter model and number).
    /// </summary>
    public class MapFeatureToDisplayNameConverter : MapFeatureTextConverter
    {
        public MapFeatureToDisplayNameConverter() : base(MapFeatureExtensions.GetDisplayName)
        {
        }
    }
}
