using System;
using System.Globalization;
using Xamarin.Forms;

namespace Zalraria.Converters
{
    /// <summary>
    /// Turns a list's tap or selection event arguments into the item concerned, for commands
    /// that take the item.
    /// </summary>
    public class SelectedItemEventArgsToSelectedItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case ItemTappedEventArgs tapped: return tapped.Item;
                case SelectedItemChangedEventArgs selected: return selected.SelectedItem;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
