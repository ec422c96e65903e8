/*
 * StackLayout view whose content comes from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScooterBookedView : StackLayout
    {
        public ScooterBookedView()
        {
            // Builds the XAML-declared children; skipping it leaves the layout empty.
            InitializeComponent();
        }
    }
}
