using CarouselView.FormsPlugin.Abstractions;
using Zalraria.ViewModels;
using Xamarin.Forms;
using Zalraria.Common;

namespace Zalraria.Views
{
	[global::Xamarin.Forms.Xaml.XamlFilePath("Views/PhoneVerificationView.xaml")]
	public partial class PhoneVerificationView : global::Xamarin.Forms.ContentPage
	{	
		public PhoneVerificationView ()
		{
			// Loads the XAML; InverseBoolConverter must already exist as an application resource,
			// or loading fails.
			InitializeComponent ();
		}
	}
}
