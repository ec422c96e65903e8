/*
 * Code-behind for a XAML-compiled view that only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NoIgnitionStateConfirmationView : ContentView
	{
		public NoIgnitionStateConfirmationView()
		{
			// Creates the controls declared in the XAML.
			InitializeComponent();
		}
	}
}
