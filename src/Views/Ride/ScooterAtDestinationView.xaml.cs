/*
 * A StackLayout view whose children come from its paired XAML markup.
 */
using Xamarin.Forms;

namespace Zalraria.Views
{
    public partial class ScooterAtDestinationView : StackLayout
    {
        public ScooterAtDestinationView()
        {
            // Builds the XAML-declared children; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
