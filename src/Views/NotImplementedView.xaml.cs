/*
 * A bare page whose content comes entirely from its XAML markup, with no behaviour of its own.
 */
#pragma warning disable 1591
#pragma warning disable 0414
#pragma warning disable 0169

using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
namespace Zalraria.Views {
    public partial class NotImplementedView : global::Xamarin.Forms.ContentPage {
        
        public NotImplementedView() {
            // Builds the page's elements from that markup.
            this.InitializeComponent();
        }
    }
}
