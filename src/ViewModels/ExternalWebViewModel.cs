/*
 * Picks the parameters that a web page view binds to from whatever navigation passed in. It relays
 * back and forward requests as MessagingCenter messages instead of touching a web view itself.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Zalraria.Models;
using Xamarin.Forms;
using MenuItem = Zalraria.Models.MenuItem;

namespace Zalraria.ViewModels
{
	public class ExternalWebViewModel : BaseViewModel
	{
		private WebViewParams _params;

		public WebViewParams Params
		{
			get => _params;
			set => SetProperty(ref _params, value);
		}

		public override Task InitializeAsync(object navigationData)
		{

			// If a MenuItem's Params is not a WebViewParams, the as cast yields null and _params
			// is left null.
			if (navigationData is MenuItem)
				_params = ((MenuItem)navigationData).Params as WebViewParams;

			else if (navigationData is WebViewParams)
				_params = (WebViewParams)navigationData;

			// Navigation from default
			else _params = new WebViewParams { Title = "Zalraria", Url = "https://scooter-share.example/", ActionsVisible = true };

			// The branches above assign the field directly, so SetProperty raises no change
			// notification for Params at that point. This refresh call comes after them.
			ForceBindablePropsRefresh();

			return base.InitializeAsync(navigationData);
		}

		private ICommand _goBackCommand;
		public ICommand GoBackCommand => _goBackCommand ?? (_goBackCommand = new Command(ExecuteNavigateBack));

		public void ExecuteNavigateBack()
		{
			// Sender and message name are the same string, so a subscriber must listen for
			// "WebViewGoBack" with sender type string. Forward works the same way with its own
			// name.
			MessagingCenter.Send<string>("WebViewGoBack", "WebViewGoBack");
		}

		private ICommand _goForwardCommand;
		public ICommand GoForwardCommand => _goForwardCommand ?? (_goForwardCommand = new Command(ExecuteNavigateForward));

		public void ExecuteNavigateForward()
		{
			MessagingCenter.Send<string>("WebViewGoForward", "WebViewGoForward");
		}
	}
}
