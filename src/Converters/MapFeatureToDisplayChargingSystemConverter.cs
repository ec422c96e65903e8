using Zalraria.Extensions;

namespace Zalraria.Converters
{
    /// <summary>
    /// Shows "Sin cable de carga" when the feature reports no charging cable.
    /// </summary>
    public class MapFeatureToDisplayChargingSystemConverter : MapFeatureTextConverter
    {
        public MapFeatureToDisplayChargingSystemConverter() : base(MapFeatureExtensions.GetDisplayChargingSystem)
        {
        }
    }
}
