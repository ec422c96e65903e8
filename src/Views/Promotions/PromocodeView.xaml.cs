/*
 * Code-behind for a page that only loads its XAML-defined layout.
 */
using Xamarin.Forms;

namespace Zalraria.Views.Promotions
{
    public partial class PromocodeView : ContentPage
    {
        public PromocodeView()
        {
            InitializeComponent();
        }
    }
}
