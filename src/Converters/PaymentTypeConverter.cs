/*
 * Translates PaymentMethodType values into Spanish display labels and back again. Only CreditCard
 * and DebitCard have labels; every other value is shown through its ToString.
 */
using System;
using System.Globalization;
using Zalraria.Models;
using Xamarin.Forms;

namespace Zalraria.Converters
{
    public class PaymentTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case PaymentMethodType paymentMethodType:
                    switch (paymentMethodType)
                    {
                        case PaymentMethodType.CreditCard: return "Crédito";
                        case PaymentMethodType.DebitCard: return "Débito";
                    }
                    break;
            }
            // Other enum members, and values that are not PaymentMethodType, fall through to
            // ToString. An unlisted enum member therefore shows its member name.
            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case "Crédito": return PaymentMethodType.CreditCard;
                case "Débito": return PaymentMethodType.DebitCard;
            }
            // ConvertBack maps only the two exact labels "Crédito" and "Débito". Any other string,
            // including a ToString fallback, throws NotImplementedException.
            throw new NotImplementedException();
        }
    }
}
