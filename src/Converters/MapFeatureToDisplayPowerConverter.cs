using Zalraria.Extensions;

namespace Zalraria.Converters
{
    /// <summary>
    /// Shows the feature's battery level, e.g. "80%".
    /// </summary>
    public class MapFeatureToDisplayPowerConverter : MapFeatureTextConverter
    {
        public MapFeatureToDisplayPowerConverter() : base(MapFeatureExtensions.GetDisplayPower)
        {
        }
    }
}
