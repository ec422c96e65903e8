/*
 * Code-behind for a Xamarin.Forms page whose layout is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views.Promotions
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WinEcocashView : ContentPage
    {
        public WinEcocashView()
        {
            // Loads the controls declared in the XAML, so they exist after construction.
            InitializeComponent();
        }
    }

}
