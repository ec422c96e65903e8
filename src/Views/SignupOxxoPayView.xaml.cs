/*
 * Code-behind that only builds this page from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignupOxxoPayView : ContentPage
    {
        public SignupOxxoPayView()
        {
            InitializeComponent();
        }
    }
}
