/*
 * Payments page which, each time it appears, turns off the translucent status and navigation bars
 * and then lets its view model run its appearing logic with this page.
 */
using Zalraria.Helpers;
using Zalraria.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views.Menu
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentsView : ContentPage
    {
        public PaymentsView()
        {
            InitializeComponent();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            StatusBarHelper.Instance.MakeTranslucentStatusBar(false);
            StatusBarHelper.Instance.MakeTraslucentNavigation(false);
            // Skipped when the binding context is null or doesn't implement IHandleViewAppearing;
            // since the override is async void, the framework doesn't await this call.
            if(this.BindingContext is IHandleViewAppearing viewModel)
                await viewModel.OnViewAppearingAsync(this);
        }
    }
}
