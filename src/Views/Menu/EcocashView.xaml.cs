/*
 * Code-behind for the Ecocash menu page, which only loads its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EcocashView : ContentPage
    {
        public EcocashView()
        {
            InitializeComponent();
        }
    }
}
