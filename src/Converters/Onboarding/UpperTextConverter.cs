/*
 * Upper-cases bound text for display and lower-cases it when converting back. In both directions,
 * null or non-string input becomes an empty string, and any exception is logged and also turns
 * into an empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Zalraria.Converters.Onboarding
{
    public class UpperTextConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var text = value as string;
                if (text == null)
                {
                    return string.Empty;
                }

                // ToUpper uses the current culture, while ConvertBack uses the invariant culture.
                // Original casing is not preserved: for example, "Hello" is shown as "HELLO" and
                // comes back as "hello".
                return text.ToUpper();
            }
            catch (Exception e)
            {
                Console.WriteLine("Unable to convert: {0}", e);
            }

            return string.Empty;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var text = value as string;
                if (text == null)
                {
                    return string.Empty;
                }

                // Lower-casing is invariant, so the value written back does not depend on the
                // device culture.
                return text.ToLowerInvariant();
            }
            catch (Exception e)
            {
                Console.WriteLine("Unable to convert: {0}", e);
            }

            return string.Empty;
        }
    }
}
