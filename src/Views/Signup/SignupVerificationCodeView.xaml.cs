/*
 * Signup page for entering a verification code. It resolves a logger when built, keeps its binding
 * context as a BaseViewModel, and blocks hardware back navigation while that view model's task
 * notifier reports work in progress.
 */
using Zalraria.Controls;
using Zalraria.Services.Logger;
using Zalraria.ViewModels;
using Zalraria.ViewModels.Base;
using Xamarin.Forms;

namespace Zalraria.Views.Signup
{
    public partial class SignupVerificationCodeView : ContentPage
    {
        ILoggerService _loggerService;
        BaseViewModel model;
        bool _digitHandleTextChanged;

        public SignupVerificationCodeView()
        {
            InitializeComponent();
            _loggerService = Locator.Instance.Resolve<ILoggerService>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext != null)
            {
                model = BindingContext as BaseViewModel;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            _loggerService.TraceAndDebug($"++++++ OnBackButtonPressed Ocupado=>{model.TaskNotifier.IsRunning}");
            // Returning true marks the back press as handled, so the page stays open while a task
            // runs; false lets the default back navigation proceed.
            return model.TaskNotifier.IsRunning;
        }
    }
}
