/*
 * Code-behind for a XAML-compiled page whose constructor only loads the markup declared in its
 * XAML.
 */
using Zalraria.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OptionsView : ContentPage
    {
        public OptionsView()
        {
            InitializeComponent();
        }
    }
}
