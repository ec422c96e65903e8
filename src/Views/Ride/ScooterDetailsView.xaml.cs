/*
 * Code-behind for a XAML content view whose constructor only builds the compiled markup.
 */
using Zalraria.Services;
using Zalraria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScooterDetailsView : ContentView
    {
        public ScooterDetailsView()
        {
            // Creates the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
