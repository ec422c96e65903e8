/*
 * Shows a bound TrainingEvent's time text through the GetDisplayTime extension. Null input, input
 * of any other type and thrown exceptions all come out as an empty string.
 */
using System;
using System.Globalization;
using Zalraria.Extensions.Onboarding;
using Xamarin.Forms;
using Zalraria.Models;

namespace Zalraria.Converters.Onboarding
{
    public class TrainingEventTimeDisplayConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The as-cast sends input that is not a TrainingEvent down the same empty-string
                // path as null.
                var trainingEvent = value as TrainingEvent;

                if (trainingEvent == null)
                {
                    return string.Empty;
                }

                return trainingEvent.GetDisplayTime();
            }
            catch (Exception e)
            {
                // The exception is only logged. The method then falls through to the empty-string
                // return, so the bound label receives text and not null.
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
