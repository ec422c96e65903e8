/*
 * Base for one-way converters that pull one string out of a MapFeature; each subclass passes its
 * selector to the constructor.
 */
using System;
using System.Globalization;
using Zalraria.Models;
using Xamarin.Forms;

namespace Zalraria.Converters
{
    /// <summary>
    /// Shows one text of the bound map feature; empty text when nothing is bound.
    /// </summary>
    public abstract class MapFeatureTextConverter : IValueConverter
    {
        private readonly Func<MapFeature, string> _text;

        protected MapFeatureTextConverter(Func<MapFeature, string> text)
        {
            _text = text;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var mapFeature = value as MapFeature;
            // The selector runs only for a MapFeature with Properties set, so it need not check
            // them for null.
            return mapFeature?.Properties != null ? _text(mapFeature) : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
