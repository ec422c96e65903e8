/*
 * Code-behind that builds a XAML-compiled resource dictionary when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views.Onboarding {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SignupResourceDictionary {
		public SignupResourceDictionary() {
			// Loads the entries declared in the matching XAML.
			InitializeComponent();
		}
	}
}
