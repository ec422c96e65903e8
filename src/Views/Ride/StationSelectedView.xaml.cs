/*
 * Code-behind for a StackLayout view, with its XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StationSelectedView : StackLayout
    {
        public StationSelectedView()
        {
            // Builds the children declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
