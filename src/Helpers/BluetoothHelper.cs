/*
 * Builds a device name by left-padding a number with zeros to five digits and prefixing "SC", so
 * 42 becomes SC00042.
 */
namespace Zalraria.Helpers
{
    public static class BluetoothHelper
    {
        #region Additional methods

        public static string FormatDeviceName(int number)
        {
            var current = number.ToString();
            var newVal = number.ToString();

            for (int i = 0; i < (5 - current.Length); i++)
                newVal = string.Format("{0}{1}", "0", newVal);

            return $"SC{newVal}";
        }

        #endregion
    }
}
