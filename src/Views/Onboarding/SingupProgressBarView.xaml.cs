/*
 * Code-behind for a Xamarin.Forms view whose content is declared in XAML.
 */
namespace Zalraria.Views.Onboarding
{
    using Xamarin.Forms;

    public partial class SingupProgressBarView : ContentView
    {
        public SingupProgressBarView()
        {
            // Loads the XAML content; without this call the view stays empty.
            this.InitializeComponent();
        }
    }
}
