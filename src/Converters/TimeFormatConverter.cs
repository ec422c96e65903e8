using System;
using System.Globalization;
using Xamarin.Forms;

namespace Zalraria.Converters
{
    /// <summary>
    /// Formats the time of a date, or a duration, with the ConverterParameter as format, or
    /// "HH:mm" for a date and "hh\:mm" for a duration. Anything else shows as empty text.
    /// </summary>
    public class TimeFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var format = parameter as string;
            if (value is DateTime date)
                return date.ToString(format ?? "HH:mm");
            if (value is TimeSpan time)
                return time.ToString(format ?? "hh\\:mm");

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
