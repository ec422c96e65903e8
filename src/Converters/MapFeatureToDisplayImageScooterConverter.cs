/*
 * Maps a MapFeature to its telematics image name through the GetDisplayImageTelematics extension,
 * for one-way binding of an image source.
 */
using System;
using System.Globalization;
using Zalraria.Extensions;
using Zalraria.Models;
using Xamarin.Forms;

namespace Zalraria.Converters
{

    public class MapFeatureToDisplayImageScooterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var mapFeature = (MapFeature)value;
            if (mapFeature != null)
            {
                return mapFeature.GetDisplayImageTelematics();
            }

            // With no feature bound, "ic_default" is returned instead of null, which keeps the
            // image source a valid string.
            return "ic_default";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
