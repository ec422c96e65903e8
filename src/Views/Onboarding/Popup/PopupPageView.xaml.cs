/*
 * A popup page built from compiled XAML, whose container callers fill with views after
 * construction.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views.Onboarding.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupPageView : PopupPage
    {
        public PopupPageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Appends after any views added earlier, so call order sets their order.
        /// </summary>
        public void AddView(View view) => MainViewPopup.Children.Add(view);
    }
}
