using System;
using System.Globalization;
using Xamarin.Forms;

namespace Zalraria.Converters
{
    /// <summary>
    /// Formats a date in Spanish with the ConverterParameter as format, or "dd MMMM yyyy" (e.g.
    /// "05 marzo 2020"). An unset date (DateTime.MinValue) or a non-date shows as empty text.
    /// </summary>
    public class DateFormatConverter : IValueConverter
    {
        static readonly CultureInfo Spanish = new CultureInfo("es-MX");
        const string DefaultFormat = "dd MMMM yyyy";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTimeOffset offset)
                value = offset.LocalDateTime;
            if (value is DateTime date && date != default(DateTime))
                return date.ToString(parameter as string ?? DefaultFormat, Spanish);

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime date;
            if (DateTime.TryParseExact(value as string, parameter as string ?? DefaultFormat, Spanish, DateTimeStyles.None, out date))
                return date;
            return default(DateTime);
        }
    }
}
