/*
 * Signup page code-behind that focuses the first-name entry when shown, then moves focus to last
 * name and then email as each entry is completed.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignupBasicDataView : ContentPage
    {
        public SignupBasicDataView()
        {
            InitializeComponent();

            // Completed fires when the user finishes an entry, chaining focus forward.
            Entry_FirstName.Completed += Entry_FirstName_Completed;
            Entry_LastName.Completed += Entry_LastName_Completed;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on each appearance, so focus returns to the first field every time the page is
            // shown.
            Entry_FirstName.Focus();
        }

        void Entry_FirstName_Completed (object sender, EventArgs e)
        {
            Entry_LastName.Focus();
        }

        void Entry_LastName_Completed (object sender, EventArgs e)
        {
            // Email has no Completed handler, so the chain ends here.
            Entry_Email.Focus();
        }
    }
}
