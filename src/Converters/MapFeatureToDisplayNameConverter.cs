using System;
using System.Globalization;
using Zalraria.Extensions;
using Zalraria.Models;
using Xamarin.Forms;

namespace Zalraria.Converters
{
    /// <summary>
    /// Shows the feature's name (station name and status, or scooter model and number); empty text when nothing is bound.
    /// </summary>
    public class MapFeatureToDisplayNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var mapFeature = value as MapFeature;
            if (mapFeature?.Properties != null)
            {
                return mapFeature.GetDisplayName();
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
