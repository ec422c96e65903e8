/*
 * Maps a PaymentMethodBrand to an image name for one-way binding to an Image source.
 */
using System;
using System.Globalization;
using Zalraria.Models;
using Xamarin.Forms;

namespace Zalraria.Converters
{
    /// <summary>
    /// Picks the card brand's image; an unknown brand shows the generic card image.
    /// </summary>
    public class PaymentIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Constant patterns also handle a null or non-brand value, which falls through to the
            // generic image instead of throwing.
            switch (value)
            {
                case PaymentMethodBrand.Visa: return "ic_visa";
                case PaymentMethodBrand.MasterCard: return "ic_mastercard";
                case PaymentMethodBrand.AmEx: return "ic_amex";
            }
            return "ic_card_rounded";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
