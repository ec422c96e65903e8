/*
 * Picks a battery icon name from a MapFeature's Power value, sorting it into four bands. When no
 * feature is bound at all, it returns a separate blue icon.
 */
using System;
using System.Globalization;
using Zalraria.Models;
using Xamarin.Forms;

namespace Zalraria.Converters
{
    public class MapFeatureToDisplayPowerIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var mapFeature = (MapFeature)value;
            if (mapFeature != null)
            {
                // A missing Power counts as 0, which falls through every band to the red icon.
                int power = mapFeature.Properties.Power != null ? mapFeature.Properties.Power.Value : 0;
                // Each limit is an exclusive lower bound, checked from the top down: 60 and up is
                // green, 30–59 is green with three bars, 16–29 is orange, and 15 or below
                // (negatives included) is red. For example, 30 gives "ic_battery_green_3bars".
                if (power > 59)
                {
                    return "ic_battery_green";
                }
                else if (power > 29)
                {
                    return "ic_battery_green_3bars";
                }
                else if (power > 15)
                {
                    return "ic_battery_orange";
                }
                else
                {
                    return "ic_battery_red";
                }

            }

            return "ic_battery_blue";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
