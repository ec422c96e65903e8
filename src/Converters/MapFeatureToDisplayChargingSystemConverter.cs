using System;
using System.Globalization;
using Zalraria.Extensions;
using Zalraria.Models;
using Xamarin.Forms;

namespace Zalraria.Converters
{
    /// <summary>
    /// Shows "Sin cable de carga" when the feature reports no charging cable; empty text when nothing is bound.
    /// </summary>
    public class MapFeatureToDisplayChargingSystemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var mapFeature = value as MapFeature;
            if (mapFeature?.Properties != null)
            {
                return mapFeature.GetDisplayChargingSystem();
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
