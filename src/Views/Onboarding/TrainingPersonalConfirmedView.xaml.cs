/*
 * Xamarin.Forms page that loads its XAML layout and ignores the hardware back button.
 */
using Xamarin.Forms;

namespace Zalraria.Views.Onboarding
{
    public partial class TrainingPersonalConfirmedView : ContentPage
    {
        public TrainingPersonalConfirmedView()
        {
            InitializeComponent();
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so navigation never pops this page.
            return true;
        }
    }
}
