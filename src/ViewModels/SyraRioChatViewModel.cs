/*
 * Prepares the support web view: a title, an empty URL with actions shown, and request headers
 * filled from AppSettings. Because the headers are read in the constructor, they hold the token,
 * name and email values present when the view model was created.
 */
using System.Collections.Generic;
using Zalraria.Models;
using Zalraria.ViewModels.Base;

namespace Zalraria.ViewModels
{
    public class SyraRioChatViewModel : BaseViewModel
    {
        private WebViewParams _params;
        private Dictionary<string, string> _headers = new Dictionary<string, string>();
        public SyraRioChatViewModel()
        {
            Params = new WebViewParams()
            {
                Title = "Centro de soporte",
                Url = "",
                ActionsVisible = true,
            };
            // Dictionary.Add throws on a duplicate key, so each header name may be added only
            // once.
            _headers.Add("X-zalraria-token", AppSettings.AccessToken);
            _headers.Add("help-scout-name", AppSettings.FirstName);
            _headers.Add("help-scout-email", AppSettings.Email);
        }

        public WebViewParams Params
        {
            get => _params;
            set => SetProperty(ref _params, value);
        }

        public Dictionary<string, string> Headers
        {
            get => _headers;
            set => SetProperty(ref _headers, value);
        }
    }
}
