/*
 * Defines a Xamarin.Forms page whose constructor only builds the layout from its XAML.
 */
namespace Zalraria.Views {
    
    
    /// <summary>
    /// SignupBirthdateView
    /// </summary>
    public partial class SignupBirthdateView : global::Xamarin.Forms.ContentPage {
        
        private global::Zalraria.Services.Popup.IPopupService _popupService;
        public SignupBirthdateView() {
            // Controls declared in the XAML exist only after this call returns.
            this.InitializeComponent();
        }
    }
}
