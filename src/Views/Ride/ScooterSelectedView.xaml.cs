/*
 * Code-behind for a stack layout whose child views are declared in XAML compiled at build time.
 */
using System.Runtime.CompilerServices;
using Zalraria.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScooterSelectedView : StackLayout
    {
        public ScooterSelectedView()
        {
            // Builds the XAML-declared children, so named elements are set only after this call.
            InitializeComponent();
        }
    }
}
