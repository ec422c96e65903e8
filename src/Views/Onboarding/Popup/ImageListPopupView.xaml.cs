/*
 * A carousel control whose content and layout come from its compiled XAML, loaded when the
 * constructor runs.
 */
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views.Onboarding.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageListPopupView : CarouselViewControl
    {
        public ImageListPopupView()
        {
            InitializeComponent();
        }
    }
}
