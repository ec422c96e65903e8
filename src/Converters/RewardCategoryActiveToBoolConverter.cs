/*
 * Returns true when the bound active category name matches the category given as
 * ConverterParameter, ignoring case. It returns false if either one is not a string.
 */
using System;
using System.Globalization;
using Zalraria.Models;
using Xamarin.Forms;

namespace Zalraria.Converters
{
    public class RewardCategoryActiveToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var activeCategory = value as string;
            var category = parameter as string;
            if (activeCategory != null && category != null)
                return activeCategory.ToLower().Equals(category.ToLower());

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
