/*
 * Turns a bound MapFeature into a bool that is true only when its ChargingEnabled flag is present
 * and set to true. A null feature or a missing flag gives false. Bind it one-way, because
 * ConvertBack throws NotImplementedException.
 */
using System;
using System.Globalization;
using System.Text;
using Zalraria.Models;
using Xamarin.Forms;

namespace Zalraria.Converters
{
    public class ChargingSystemToBoolConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var mapFeature = (MapFeature)value;
            if (mapFeature != null)
            {
                return mapFeature.Properties.ChargingEnabled != null && mapFeature.Properties.ChargingEnabled.Value;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
