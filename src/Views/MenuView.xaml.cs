using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views
{
    /// <summary>
    /// Master page of MainView. Its BindingContext (MenuViewModel) is set by MainView.xaml.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuView : ContentPage
    {
        public MenuView()
        {
            InitializeComponent();
        }
    }
}
