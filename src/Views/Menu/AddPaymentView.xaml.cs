/*
 * Validates the card number, expiry month and expiry year entries on a payment page as each edit
 * arrives. Each TextChanged handler tests the new text against a length limit, a no-space rule and
 * a digit check, and on any failure writes the old text back to the sender, undoing the edit. At
 * two characters, the month and year handlers move focus forward, from month to year to
 * verification code.
 */
using Xamarin.Forms;

namespace Zalraria.Views.Menu
{
    public partial class AddPaymentView : ContentPage
    {
        public AddPaymentView()
        {
            InitializeComponent();
        }

        void Handle_CardNumber(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            // Null texts become empty, so the checks below never see null, and an emptied field
            // returns early, so clearing the input is always allowed.
            var text = e.NewTextValue ?? string.Empty;
            var oldText = e.OldTextValue ?? string.Empty;

            if (string.IsNullOrEmpty(text))
                return;

            if (text.Length > 16)
            {
                entry.Text = oldText;
                return;
            }

            if (text.Contains(" "))
            {
                entry.Text = oldText;
                return;
            }

            // Only the last character is parsed, so typing "4" after "123" gives "1234", whose "4"
            // parses and the change is kept.
            var newKey = text.Substring(text.Length - 1);

            if (int.TryParse(newKey, out int _) == false)
            {
                entry.Text = oldText;
                return;
            }
        }

        void Handle_CardMonth(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            var text = e.NewTextValue ?? string.Empty;
            var oldText = e.OldTextValue ?? string.Empty;

            if (string.IsNullOrEmpty(text))
                return;

            if (text.Length > 2)
            {
                entry.Text = oldText;
                return;
            }

            if (text.Contains(" "))
            {
                entry.Text = oldText;
                return;
            }

            // The whole text is parsed, so typing "3" after "1" gives "13", which exceeds 12 and
            // reverts to "1", while "0", "00" and "09" pass.
            if (int.TryParse(text, out int number) == false)
            {
                entry.Text = oldText;
                return;
            }

            if (number > 12)
            {
                entry.Text = oldText;
                return;
            }

            if (text.Length == 2)
            {
                CardExpDateYear.Focus();
            }
        }

        void Handle_CardYear(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            var text = e.NewTextValue ?? string.Empty;
            var oldText = e.OldTextValue ?? string.Empty;

            if (string.IsNullOrEmpty(text))
                return;

            if (text.Length > 2)
            {
                entry.Text = oldText;
                return;
            }

            if (text.Contains(" "))
            {
                entry.Text = oldText;
                return;
            }

            var newKey = text.Substring(text.Length - 1);

            if (int.TryParse(newKey, out int _) == false)
            {
                entry.Text = oldText;
                return;
            }

            if (text.Length == 2)
            {
                CardVerificationCode.Focus();
            }
        }

    }
}
