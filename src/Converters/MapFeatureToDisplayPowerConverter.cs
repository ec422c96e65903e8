using System;
using System.Globalization;
using Zalraria.Extensions;
using Zalraria.Models;
using Xamarin.Forms;

namespace Zalraria.Converters
{
    /// <summary>
    /// Shows the feature's battery level, e.g. "80%"; empty text when nothing is bound.
    /// </summary>
    public class MapFeatureToDisplayPowerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var mapFeature = value as MapFeature;
            if (mapFeature?.Properties != null)
            {
                return mapFeature.GetDisplayPower();
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
