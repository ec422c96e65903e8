/*
 * ContentView code-behind; InitializeComponent in the constructor loads the XAML layout that
 * GroupHeader hosts.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views.Templates.Onboarding
{
    public partial class GroupHeaderView : ContentView
    {
        public GroupHeaderView()
        {
            InitializeComponent();
        }
    }
}
