/*
 * Declares the login contract: credential login and token refresh both yield an AccountResponse,
 * and app-wide settings are fetched by a separate call.
 */
using Zalraria.Models;
using Zalraria.Services.Models;
using System.Threading.Tasks;

namespace Zalraria.Services.Authentication
{
    public interface IAuthenticationService
    {
        Task<AccountResponse> LoginAsync(string username, string password);
        Task<AccountResponse> TokenRefreshAsync();
        Task<AppGlobalSettings> GetAppSettings();
    }
}
