/*
 * Renders a bound Membership as its booking fee text through the GetDisplayBookingFee extension.
 * Null input, input of the wrong type and thrown exceptions all produce an empty string.
 */
using System;
using System.Globalization;
using Zalraria.Extensions.Onboarding;
using Xamarin.Forms;
using Zalraria.Models;

namespace Zalraria.Converters.Onboarding
{
    public class BookingFeeDisplayConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Using as instead of a cast means a value of the wrong type yields an empty
                // string rather than an InvalidCastException.
                var membership = value as Membership;

                if (membership == null)
                {
                    return string.Empty;
                }

                return membership.GetDisplayBookingFee();
            }
            catch (Exception e)
            {
                // The exception is only written to the console. Execution continues to the
                // empty-string return, so the view never gets null.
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
