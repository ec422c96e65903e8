/*
 * Code-behind for a XAML-compiled page that, each time it appears, asks the status bar helper to
 * turn translucent navigation off.
 */
using Zalraria.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyraRioView : ContentPage
    {
        public SyraRioView()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            StatusBarHelper.Instance.MakeTraslucentNavigation(false);
        }
    }
}
