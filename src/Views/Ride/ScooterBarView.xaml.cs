using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views
{
    /// <summary>
    /// The collapsed booking or ride panel of MainMapView: a handle that expands it again
    /// (ToggleSwipeBarCommand), the scooter's name and the booking or ride timer. It sets no
    /// BindingContext, so it binds the map page's MainMapViewModel.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScooterBarView : StackLayout
    {
        public ScooterBarView()
        {
            InitializeComponent();
        }
    }
}
