/*
 * StackLayout code-behind whose constructor loads its XAML-defined content through
 * InitializeComponent.
 */
using Xamarin.Forms;

namespace Zalraria.Views.Onboarding.Popup
{
    public partial class ImagePopupView : StackLayout
    {
        public ImagePopupView()
        {
            InitializeComponent();
        }
    }
}
