/*
 * Frame subclass whose content comes from its paired XAML file.
 */
using Xamarin.Forms;

namespace Zalraria.Views.Onboarding.Popup
{
    public partial class MessagePopupView : Frame
    {
        
        public MessagePopupView()
        {
            // Without this call the frame has no XAML-declared children.
            InitializeComponent();
        }
    }
}
