/*
 * Code-behind for a XAML-compiled AbsoluteLayout whose click handler only writes a message to the
 * console.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views.Renderers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RewardView : AbsoluteLayout
    {
        public RewardView()
        {
            // Builds the layout from its compiled XAML markup; this has to run before any element
            // declared there is used.
            InitializeComponent();
        }

        private void ShowReward_ClickedAsync(object sender, EventArgs e)
        {
            Console.WriteLine("Reward was clicked");

        }

    }
}
