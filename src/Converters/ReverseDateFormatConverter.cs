using System;
using System.Globalization;
using Xamarin.Forms;

namespace Zalraria.Converters
{
    /// <summary>
    /// Gives a DatePicker its date from a date or from text in the ConverterParameter format (or
    /// "yyyy-MM-dd", as the API sends it), and hands the picked date back as text when the source
    /// is text, or as a date otherwise. Missing or unreadable text gives today.
    /// </summary>
    public class ReverseDateFormatConverter : IValueConverter
    {
        const string DefaultFormat = "yyyy-MM-dd";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime date)
                return date;

            DateTime parsed;
            if (DateTime.TryParseExact(value as string, parameter as string ?? DefaultFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
                return parsed;
            return DateTime.Today;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime date && targetType == typeof(string))
                return date.ToString(parameter as string ?? DefaultFormat, CultureInfo.InvariantCulture);
            return value;
        }
    }
}
