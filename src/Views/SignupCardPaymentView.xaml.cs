/*
 * Card payment signup page that walks keyboard focus from card number to due date to CVC. Focus
 * starts on the card number when the page appears. It then moves on when an entry's text length
 * reaches its MaxLength, or when the user completes that entry.
 */
using System;
using Zalraria.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignupCardPaymentView : ContentPage
    {
        public SignupCardPaymentView ()
        {
            InitializeComponent ();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Entry_CardNumber.Focus();
        }

        void Handle_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            // Focus moves only when the length exactly equals MaxLength. The CVC entry has no
            // successor, so it keeps focus.
            if (entry.MaxLength == entry.Text.Length)
            {
                if (sender.Equals(Entry_CardNumber))
                    Entry_CardDueDate.Focus();
                else if (sender.Equals(Entry_CardDueDate))
                    Entry_CardCVC.Focus();
            }
        }
        /// <summary>
        /// Uses the same chain as the length check, for users who submit before filling the field.
        /// </summary>
        void Handle_Completed(object sender, EventArgs e)
        {
            if (sender.Equals(Entry_CardNumber))
                Entry_CardDueDate.Focus();
            else if (sender.Equals(Entry_CardDueDate))
                Entry_CardCVC.Focus();
        }
    }
}
