/*
 * Sizes a grid row or column from an AvailableStatus. It returns 24 absolute units while the
 * status is Riding and zero for anything else, which collapses the ride timer's space.
 */
using System;
using System.Globalization;
using Zalraria.Models;
using Xamarin.Forms;

namespace Zalraria.Converters
{
    public class StatusToRideTimerVisibilityConverter : IValueConverter
    {


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null is checked first because the unboxing cast below would throw on it. Null also
            // maps to zero height.
            if (object.Equals(value, null))
                return new GridLength(0);

            var status = (AvailableStatus)value;
            if (status == AvailableStatus.Riding)
                return new GridLength(24, GridUnitType.Absolute);

            return new GridLength(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Only one way bindings are supported with this converter");
        }
    }


}
