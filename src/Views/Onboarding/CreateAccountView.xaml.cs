/*
 * Code-behind for the account-creation page: it forwards the radio-group selection to the view
 * model, filters phone-number typing, and on appearing sets status bar, navigation bar and
 * safe-area margins.
 */
using System;
using Zalraria.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views.Onboarding
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CreateAccountView : ContentPage
    {
		public CreateAccountView ()
		{
			InitializeComponent ();	

            RadioGenre.CheckedChanged += (sender, e) =>
            {
                // The cast throws if BindingContext is not a CreateAccountViewModel, and the event
                // argument is stored as the index unchanged.
                var baseContext = (ViewModels.Onboarding.CreateAccountViewModel)BindingContext;
                baseContext.SexSelectedIndex = e;
            };
		}

        void Handle_ValidatePhone(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            var newText = e.NewTextValue ?? string.Empty;
            var oldText = e.OldTextValue ?? string.Empty;

            if (string.IsNullOrEmpty(newText))
                return;

            // Each rejected edit resets the text to the old value, so typing "a" after "123"
            // restores "123".
            if (newText.Length > 10)
                entry.Text = oldText;

            if (newText.Contains(" "))
                entry.Text = oldText;

            // Only the final character is checked for being a digit.
            var onlyLastChar = newText.Substring(newText.Length - 1);
            int val;
            if (!int.TryParse(onlyLastChar, out val))
                entry.Text = oldText;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Device.BeginInvokeOnMainThread(() =>
            {
                #pragma warning disable CS0618
                StatusBarHelper.Instance.MakeTranslucentStatusBar(false);
                #pragma warning restore CS0618 
            });
            StatusBarHelper.Instance.MakeTraslucentNavigation(false);

            // Safe-area insets are applied as margin on SafeLayout.
            PageHelper.SetSafeInsets(this, SafeLayout, PageHelper.SpacingType.Margin);
        }
	}
}
