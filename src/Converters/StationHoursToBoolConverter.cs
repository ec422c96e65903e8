/*
 * Yields true only when a bound MapFeature has an Open flag that is present and true. A null
 * feature or a missing flag gives false, and ConvertBack throws NotImplementedException.
 */
using System;
using System.Globalization;
using Zalraria.Models;
using Xamarin.Forms;

namespace Zalraria.Converters
{
    public class StationHoursToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var mapFeature = (MapFeature)value;
            if (mapFeature != null)
            {
                return mapFeature.Properties.Open != null && mapFeature.Properties.Open.Value;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
