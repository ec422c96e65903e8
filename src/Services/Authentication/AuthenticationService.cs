/*
 * Sends authentication calls through the injected request service: a login carrying the
 * credentials plus device details, a token refresh keyed by the stored client id, and a fetch of
 * app-wide settings keyed by the stored access token. Every call is a POST authenticated with the
 * API key. Each one awaits with ConfigureAwait(false), so the code after the await may run off the
 * caller's context.
 */
using System;
using PCLStorage;
using Plugin.Settings;
using Zalraria.Services.Request;
using Zalraria.Services.DeviceInfo;
using Zalraria.Services.Models;
using System.Threading.Tasks;
using Zalraria.Helpers.Signup;
using Zalraria.Models;
using Newtonsoft.Json.Linq;

namespace Zalraria.Services.Authentication
{
    public class AuthenticationService : IAuthenticationService
    {
        private IRequestService _requestService;
        private IDeviceInfoService _deviceInfoService;

        public AuthenticationService(IRequestService requestService, IDeviceInfoService deviceInfoService)
        {
            _requestService = requestService;
            _deviceInfoService = deviceInfoService;
        }

        public async Task<AccountResponse> LoginAsync(string email, string password)
        {
            var endpoint = "usuarios/login.json";
            // Device details are read anew on every login rather than cached by this class.
            var data = new LoginRequest 
            {
                Email = email,
                Password = password,
                DeviceInfo = _deviceInfoService.GetUserDeviceInfo()
            };
            return await _requestService.PostAsync<LoginRequest, AccountResponse>(endpoint, data, AuthMethodType.ApiKey)
                                        .ConfigureAwait(continueOnCapturedContext: false);
        }

        public async Task<AccountResponse> TokenRefreshAsync()
        {
            var endpoint = "usuarios/token_refresh.json";
            // The client id comes from AppSettings rather than from a parameter, so the request
            // carries whatever id is stored when the method is called.
            var data = new JObject { { "clientId", AppSettings.ClientId } }; 

            return await _requestService.PostAsync<JObject, AccountResponse>(endpoint, data, AuthMethodType.ApiKey)
                                        .ConfigureAwait(continueOnCapturedContext: false);
        }

        public async Task<AppGlobalSettings> GetAppSettings()
        {
            var endpoint = "clientes/get_app_settings.json";
            var data = new JObject { { "token", AppSettings.AccessToken } };

            var response = await _requestService.PostAsync<JObject, AppGlobalSettings>(endpoint, data, AuthMethodType.ApiKey)
                                        .ConfigureAwait(continueOnCapturedContext: false);

            // The response is handed to SignupHelper before it is returned, so signup code and the
            // caller get the same object; a null response is passed along as is.
            SignupHelper.SetAppGlobalSettings(response);

            return response;
        }
    }
}
