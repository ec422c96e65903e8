/*
 * Code-behind for a XAML-compiled page whose constructor does nothing beyond loading its XAML
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZalrariaWebViewPage : ContentPage
    {

        public ZalrariaWebViewPage()
        {
            InitializeComponent();
        }
     
    }
}
