using System;
using System.Globalization;
using Zalraria.Extensions;
using Zalraria.Models;
using Xamarin.Forms;

namespace Zalraria.Converters
{
    /// <summary>
    /// Shows how many people the scooter carries ("Individual" or "2 Personas"); empty text when nothing is bound.
    /// </summary>
    public class MapFeatureToDisplayScooterCapacity : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var mapFeature = value as MapFeature;
            if (mapFeature?.Properties != null)
            {
                return mapFeature.GetDisplayCapacity();
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
