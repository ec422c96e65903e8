/*
 * Validates the card number, expiry month and expiry year as the user types: each TextChanged
 * handler puts back the previous text when the new value breaks a length, space or digit rule. A
 * complete month or year moves focus to the next field. The page also blocks going back and turns
 * status bar and navigation translucency off when it appears.
 */
using System;
using Zalraria.Helpers;
using Xamarin.Forms;

namespace Zalraria.Views.Onboarding
{
    public partial class AddCardView : ContentPage
    {
        public AddCardView()
        {
            InitializeComponent();

            // Together with OnBackButtonPressed returning true, neither the navigation bar nor the
            // hardware back button leaves this page.
            NavigationPage.SetHasBackButton(this, false);
        }

        #region EVENTS

        void Handle_CardNumber(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            Entry entry = (Entry)sender;
            string newText = e.NewTextValue ?? string.Empty;
            string oldText = e.OldTextValue ?? string.Empty;

            if (string.IsNullOrEmpty(newText))
            {
                return;
            }
            
            // Setting entry.Text back raises TextChanged again, with the old value as the new one.
            if (newText.Length > 16)
            {
                entry.Text = oldText;
                return;
            }

            if (newText.Contains(" "))
            {
                entry.Text = oldText;
                return;
            }

            // Only the newest character is parsed: for "4111x", the "x" fails int.TryParse and the
            // text reverts to "4111".
            string lastCharacter = newText.Substring(newText.Length - 1);

            bool isNumeric = int.TryParse(lastCharacter, out _);
            if (!isNumeric)
            {
                entry.Text = oldText;
                return;
            }
        }

        void Handle_CardMonth(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            Entry entry = (Entry)sender;
            string newText = e.NewTextValue ?? string.Empty;
            string oldText = e.OldTextValue ?? string.Empty;

            if (string.IsNullOrEmpty(newText))
            {
                return;
            }

            if (newText.Length > 2)
            {
                entry.Text = oldText;
                return;
            }

            if (newText.Contains(" "))
            {
                entry.Text = oldText;
                return;
            }

            // The whole month is parsed, so typing "1" then "3" gives 13, which exceeds 12 and
            // reverts to "1". A leading "0" passes, so "09" can be entered.
            bool isNumeric = int.TryParse(newText, out int number);
            if (!isNumeric)
            {
                entry.Text = oldText;
                return;
            }

            if (number > 12)
            {
                entry.Text = oldText;
                return;
            }

            // Focus stays after "1" because "10" to "12" may still follow.
            if (newText.Length == 2)
            {
                CardExpDateYear.Focus();
            }
        }

        void Handle_CardYear(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            Entry entry = (Entry)sender;
            string newText = e.NewTextValue ?? string.Empty;
            string oldText = e.OldTextValue ?? string.Empty;

            if (string.IsNullOrEmpty(newText))
            {
                return;
            }

            if (newText.Length > 2)
            {
                entry.Text = oldText;
                return;
            }

            if (newText.Contains(" "))
            {
                entry.Text = oldText;
                return;
            }

            string lastCharacter = newText.Substring(newText.Length - 1);

            bool isNumeric = int.TryParse(lastCharacter, out _);
            if (!isNumeric)
            {
                entry.Text = oldText;
                return;
            }

            // A two-digit year moves focus on to the verification code entry.
            if (newText.Length == 2)
            {
                CardVerificationCode.Focus();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The status bar change is queued onto the main thread, while the navigation change
            // below runs at once.
            Device.BeginInvokeOnMainThread(() =>
            {
                Zalraria.Helpers.StatusBarHelper.Instance.MakeTranslucentStatusBar(false);
            });
			Zalraria.Helpers.StatusBarHelper.Instance.MakeTraslucentNavigation(false);
          
		}

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the page is not popped.
            return true;
        }

        #endregion
    }
}
