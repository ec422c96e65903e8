/*
 * Code-behind that only loads this page's compiled XAML; all content comes from the markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views.Signup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CountriesListView : ContentPage
    {
        public CountriesListView()
        {
            InitializeComponent();
        }
    }
}
