/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Zalraria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RideDetailsView : ContentPage
    {
        public RideDetailsView()
        {
            // Builds the XAML-declared content; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
