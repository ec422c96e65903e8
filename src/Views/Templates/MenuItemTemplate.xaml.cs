/*
 * ContentView code-behind; its constructor builds the XAML-declared layout through
 * InitializeComponent.
 */
using Xamarin.Forms;

namespace Zalraria.Views.Templates
{
    public partial class MenuItemTemplate : ContentView
    {
        public MenuItemTemplate()
        {
            InitializeComponent();
        }
    }
}
