using System;
using System.Globalization;
using Xamarin.Forms;

namespace Zalraria.Converters
{
    /// <summary>
    /// Negates a bool both ways; a null or non-bool value counts as false, so it gives true.
    /// </summary>
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
