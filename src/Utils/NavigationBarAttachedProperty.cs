/*
 * Defines two attached bindable properties, TextColor and BackgroundColor, both defaulting to
 * Color.Default. Each static setter stores the value and then asks a CustomNavigationPage to
 * reapply it for the page. It looks for that page first at the page's Parent and then at the page
 * itself.
 */
using Xamarin.Forms;
using Zalraria.Views;
namespace Zalraria.Utils
{
    public static class NavigationBarAttachedProperty
    {
        public static readonly BindableProperty TextColorProperty = BindableProperty.CreateAttached("TextColor", typeof(Color), typeof(NavigationBarAttachedProperty), Color.Default, BindingMode.TwoWay, null, null, null, null, null);

        public static Color GetTextColor(this BindableObject view)
        {
            return (Color)view.GetValue(TextColorProperty);
        }

        public static void SetTextColor(BindableObject view, Color value)
        {
            view.SetValue(TextColorProperty, value);

            // Callers must pass a Page: for any other object, page is null and the Parent access
            // just after this throws.
            Page page = view as Page;
            CustomNavigationPage pageNavigationApplied = page.Parent as CustomNavigationPage;

            if(pageNavigationApplied == null)
                pageNavigationApplied = page as CustomNavigationPage;

            // If neither the parent nor the page is a CustomNavigationPage, the value is stored
            // but the navigation bar is not updated.
            if(pageNavigationApplied != null)
                pageNavigationApplied.ApplyNavigationTextColor(page);
        }

        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.CreateAttached("BackgroundColor", typeof(Color), typeof(NavigationBarAttachedProperty), Color.Default, BindingMode.TwoWay, null, null, null, null, null);

        public static Color GetBackgroundColor(this BindableObject view)
        {
            return (Color)view.GetValue(BackgroundColorProperty);
        }

        public static void SetBackgroundColor(BindableObject view, Color value)
        {
            view.SetValue(BackgroundColorProperty, value);

            // Same lookup as in SetTextColor, but this one reapplies the background color.
            Page page = view as Page;
            CustomNavigationPage pageNavigationApplied = page.Parent as CustomNavigationPage;

            if(pageNavigationApplied == null)
                pageNavigationApplied = page as CustomNavigationPage;

            if(pageNavigationApplied != null)
                pageNavigationApplied.ApplyNavigationBackgroundColor(page);
        }
    }
}
