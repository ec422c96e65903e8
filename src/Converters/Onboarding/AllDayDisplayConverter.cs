/*
 * Renders a bound Membership as its all-day display text through the GetDisplayAllDay extension,
 * for one-way bindings. Bad input and failures both show as an empty string.
 */
using System;
using System.Globalization;
using Zalraria.Extensions.Onboarding;
using Zalraria.Models;
using Xamarin.Forms;

namespace Zalraria.Converters.Onboarding
{
    public class AllDayDisplayConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The as-cast sends any value that is not a Membership, not only null, to the
                // empty-string branch instead of throwing.
                var membership = value as Membership;

                if (membership == null)
                {
                    return string.Empty;
                }

                return membership.GetDisplayAllDay();
            }
            catch (Exception e)
            {
                // Exceptions from the extension are logged to the console and swallowed. Control
                // then reaches the empty-string return below.
                Console.WriteLine("Unable to convert: {0}", e);
            }

            return string.Empty;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
