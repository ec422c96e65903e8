/*
 * Code-behind for a XAML-compiled page that switches status bar translucency off while the page is
 * shown and back on when it leaves, queuing each change on the main thread.
 */
using Zalraria.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordView : ContentPage
    {
        public ForgotPasswordView()
        {
            InitializeComponent();
        }
        protected override void OnAppearing() 
        {
            base.OnAppearing();
            Device.BeginInvokeOnMainThread(() =>
            {
                StatusBarHelper.Instance.MakeTranslucentStatusBar(false);
            });
        }
        protected override void OnDisappearing()
        {

            // Translucency is restored before the base handler runs, the reverse of the order used
            // in OnAppearing.
            Device.BeginInvokeOnMainThread(() =>
            {
                StatusBarHelper.Instance.MakeTranslucentStatusBar(true);
            });

            base.OnDisappearing();
        }
    }
}
