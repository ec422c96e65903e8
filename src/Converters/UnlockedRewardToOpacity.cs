using System;
using System.Globalization;
using Zalraria.Models;
using Xamarin.Forms;

namespace Zalraria.Converters
{
    /// <summary>
    /// Full opacity for an unlocked reward (or a true IsUnlocked), half for a locked one.
    /// </summary>
    public class UnlockedRewardToOpacity : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var unlocked = value is bool b ? b : (value as Reward)?.IsUnlocked == true;
            return unlocked ? 1.0 : 0.5;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
