/*
 * A Xamarin.Forms page whose constructor only builds its XAML-declared layout.
 */
using Zalraria.ViewModels;
using Xamarin.Forms;

namespace Zalraria.Views
{
	public partial class PhoneVerificationView : global::Xamarin.Forms.ContentPage
	{	
		public PhoneVerificationView ()
		{
			InitializeComponent ();
		}
	}
}
