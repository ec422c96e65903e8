/*
 * Xamarin.Forms view whose layout is declared in its paired XAML.
 */
using System.Resources;
using Xamarin.Forms;

namespace Zalraria.Views
{
    public partial class ConnectionTroubleTelematicsView : ContentView
    {
        public ConnectionTroubleTelematicsView()
        {
            // Loads the XAML-declared controls; without it the view stays empty.
            InitializeComponent();
        }
    }
}
