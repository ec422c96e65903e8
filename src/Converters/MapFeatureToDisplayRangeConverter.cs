using Zalraria.Extensions;

namespace Zalraria.Converters
{
    /// <summary>
    /// Shows the feature's range, e.g. "12 km".
    /// </summary>
    public class MapFeatureToDisplayRangeConverter : MapFeatureTextConverter
    {
        public MapFeatureToDisplayRangeConverter() : base(MapFeatureExtensions.GetDisplayRange)
        {
        }
    }
}
