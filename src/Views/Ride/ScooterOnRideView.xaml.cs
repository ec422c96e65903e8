/*
 * Grid view whose XAML is compiled at build time, exposing its inner StackLayout to code outside
 * the view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScooterOnRideView : Grid
    {
        public ScooterOnRideView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns null until InitializeComponent has run in the constructor.
        /// </summary>
        public StackLayout ViewScooterOnRide
        {
            get
            {
                return MainElementScooterOnRide;
            }
        }
    }
}
