/*
 * Code-behind for a floating message bar view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FloatingMessageBarView : ContentView
    {
        public FloatingMessageBarView()
        {
            InitializeComponent();
        }
    }
}
