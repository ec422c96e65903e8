/*
 * Returns canned authentication results without making any network request.
 */
using System;
using System.Threading.Tasks;
using Zalraria.Models;
using Zalraria.Services.Models;

namespace Zalraria.Services.Authentication
{
    public class FakeAuthtenticationService : IAuthenticationService
    {
        public FakeAuthtenticationService()
        {
        }

        /// <summary>
        /// Both arguments are ignored. After a half-second delay it reports success with a fixed
        /// token, client id and profile. The profile's ClientId reuses the same variable, so it
        /// always matches the response's ClientId.
        /// </summary>
        public async Task<AccountResponse> LoginAsync(string username, string password)
        {
            await Task.Delay(TimeSpan.FromMilliseconds(500));
            var clientId = "55fb1fee-00d8-4991-97a5-1acf6bb2df2d";
            var resp = new AccountResponse
            {
                Success = true,
                AccessToken = "abcdefghijklmnopqrztuvwxyz",
                ClientId = clientId,
                UserProfile = new User
                {
                    ClientId = clientId,
                    FirstName = "Fulanito",
                    LastName = "Mengano",
                    Email = "usuario@mail.example"
                }
            };

            return resp;
        }

        /// <summary>
        /// Completes at once with a null result, so callers get no account data and must cope with
        /// null.
        /// </summary>
        public Task<AccountResponse> TokenRefreshAsync()
        {
            return Task.FromResult<AccountResponse>(null);
        }

        /// <summary>
        /// Like TokenRefreshAsync, this completes immediately with null.
        /// </summary>
        public Task<AppGlobalSettings> GetAppSettings()
        {
            return Task.FromResult<AppGlobalSettings>(null);
        }
    }
}
