using System;
using System.Globalization;
using Xamarin.Forms;

namespace Zalraria.Converters
{
    /// <summary>
    /// True for text that is not empty or blank, and for any other non-null value.
    /// </summary>
    public class NotEmptyToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string text)
                return !string.IsNullOrWhiteSpace(text);
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
