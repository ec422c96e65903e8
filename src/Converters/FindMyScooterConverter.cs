using System;
using System.Globalization;
using Zalraria.Models;
using Zalraria.ViewModels;
using Xamarin.Forms;

namespace Zalraria.Converters
{
    /// <summary>
    /// Icon of the map's find button, from the rider's status: with a booked or ridden scooter the
    /// button finds that scooter, otherwise it looks for the recommended one nearby.
    /// </summary>
    public class FindMyScooterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var status = (value as MainMapViewModel)?.Status;
            if (status == AvailableStatus.Booking || status == AvailableStatus.Riding)
                return "IcMyScooter";

            return "IcFindScooter";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
