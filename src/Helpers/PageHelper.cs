/*
 * On iOS, moves page content clear of the safe area by raising the top and bottom of a layout's
 * margin or padding to at least the page's safe-area insets. On other platforms nothing changes.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Zalraria.Helpers
{
    public static class PageHelper
    {
        public enum SpacingType { Margin, Padding }

        static Thickness SetSafeInsetsInternal(Thickness safeInsets, Thickness originalMargin)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Top and bottom each take the larger value, so a safe top of 44 over a padding
                // top of 10 gives 44, while a padding top of 60 stays 60. Left and right are kept.
                return new Thickness(originalMargin.Left,
                                    safeInsets.Top > originalMargin.Top ? safeInsets.Top : originalMargin.Top,
                                    originalMargin.Right,
                                    safeInsets.Bottom > originalMargin.Bottom ? safeInsets.Bottom : originalMargin.Bottom);
            }

            return originalMargin;
        }

        public static void SetSafeInsets(ContentPage page, Layout<View> element, SpacingType spacingToModify = SpacingType.Padding)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                var safeInsets = page.On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets();
                // Only the spacing chosen by spacingToModify changes; the other one keeps its
                // value.
                if (spacingToModify == SpacingType.Margin)
                    element.Margin = SetSafeInsetsInternal(safeInsets, element.Margin);
                else if (spacingToModify == SpacingType.Padding)
                    element.Padding = SetSafeInsetsInternal(safeInsets, element.Padding);
            }
        }
    }
}
