/*
 * Xamarin.Forms page whose constructor only loads the layout and elements declared in its XAML.
 */
using Zalraria.TriggerActions;
using Zalraria.Views.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views
{
    public partial class RewardsView : ContentPage
    {
        public RewardsView()
		{
			InitializeComponent();
        }
	}
}
