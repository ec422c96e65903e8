/*
 * Shows a web page inside a modal and exposes the page parameters and a header dictionary for the
 * view to bind. The constructor seeds the headers with the stored access token. InitializeAsync
 * then takes the parameters from the navigation data or falls back to defaults. For one
 * support-chat address, it also adds name and email headers before refreshing the bindings.
 */
using Zalraria.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Zalraria.ViewModels
{
    public class SyraRioViewModel : BaseViewModel
    {
        private WebViewParams _params;

        public WebViewParams Params
        {
            get { return _params; }
            set { SetProperty(ref _params, value); }
        }

        public Dictionary<string, string> Headers
        {
            get { return _headers; }
            set { SetProperty(ref _headers, value); }
        }

        private Dictionary<string, string> _headers = new Dictionary<string, string>();

        public SyraRioViewModel()
        {
            // The token value is read once, when the view model is constructed.
            _headers.Add("X-zalraria-token", AppSettings.AccessToken);
        }

        public override Task InitializeAsync(object navigationData)
        {  
            // Navigation data that is not a WebViewParams, including null, falls back to a default
            // title, URL and visible actions. The field is set directly, so the Params setter is
            // not used here.
            _params = navigationData is WebViewParams ? (WebViewParams)navigationData : new WebViewParams { Title = "Zalraria", Url = "https://site.example/", ActionsVisible = true };

            // This is an exact, case-sensitive comparison. Any variation, such as a trailing slash
            // or a query string, skips the extra headers.
            if (Params.Url.Equals("https://my.site.example/chat-de-soporte-desde-app"))
            {
                _headers.Add("help-scout-name", AppSettings.FirstName);
                _headers.Add("help-scout-email", AppSettings.Email);
            }
            ForceBindablePropsRefresh();
            
            return base.InitializeAsync(navigationData);
        }

        public ICommand CloseModalCommand => new Command(async () => await ExecuteCloseModalCommand());

        private async Task ExecuteCloseModalCommand()
        {
            await NavigationService.PopModalAsync();
        }
    }
}
