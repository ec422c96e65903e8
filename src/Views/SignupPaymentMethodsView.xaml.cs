/*
 * A Xamarin.Forms content page whose layout comes entirely from its paired XAML markup.
 */
namespace Zalraria.Views {
    using System.Xml.Serialization;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    public partial class SignupPaymentMethodsView : global::Xamarin.Forms.ContentPage {
        
        public SignupPaymentMethodsView() {
            // Loads the XAML; named elements stay null until this call runs.
            this.InitializeComponent();
        }
    }
}
