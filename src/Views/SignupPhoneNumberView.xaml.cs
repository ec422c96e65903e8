/*
 * Code-behind that only loads this page's compiled XAML; the layout lives in the markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignupPhoneNumberView : ContentPage
    {
        public SignupPhoneNumberView()
        {
            InitializeComponent();
        }
    }
}
