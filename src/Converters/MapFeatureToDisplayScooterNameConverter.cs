/*
 * Turns a bound MapFeature that carries a number into its display text through the
 * GetDisplayTelematics extension, and anything else into empty text, for one-way bindings.
 */
using System;
using System.Globalization;
using Zalraria.Extensions;
using Zalraria.Models;
using Xamarin.Forms;

namespace Zalraria.Converters
{
    /// <summary>
    /// Shows the scooter's model and number, e.g. "Duplo 12"; empty text when nothing is bound.
    /// </summary>
    public class MapFeatureToDisplayScooterNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var mapFeature = value as MapFeature;
            // A non-MapFeature value, missing Properties or a null Number all fall through to
            // empty text.
            if (mapFeature?.Properties?.Number != null)
            {
                return mapFeature.GetDisplayTelematics();
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back throws, so bindings must stay one-way.
            throw new NotImplementedException();
        }
    }
}
