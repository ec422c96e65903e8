/*
 * Produces the feature's Number as a label string for display, or an empty string when no feature
 * is bound.
 */
using System;
using System.Globalization;
using Zalraria.Models;
using Xamarin.Forms;

namespace Zalraria.Converters
{

    public class MapFeatureToDisplayScooterNumberConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var mapFeature = (MapFeature)value;
            string label = "";
            if (mapFeature != null)
            {
                // The number is added to the empty string, which formats it with its default
                // ToString.
                label += mapFeature.Properties.Number.Value;
            }
            return label;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }


    }
}
