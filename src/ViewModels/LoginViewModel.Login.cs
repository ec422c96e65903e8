/*
 * Email sign-in for the login screen. It checks that both fields are filled and that the address
 * passes the format check, then calls the authentication service. The returned token, client id
 * and profile are copied into both UserEssentialInfo and AppSettings before navigating to
 * MainViewModel. Every failure ends in an alert, and thrown errors are also reported to the
 * logger.
 */
using System;
using System.Net.Http;
using Zalraria.Helpers;
using System.Threading.Tasks;
using Zalraria.Models.Signup;

namespace Zalraria.ViewModels
{
    public partial class LoginViewModel
    {
        /// <summary>
        /// Pattern handed to EmailHelper.HasEmailFormat; changing it changes which addresses reach
        /// the server.
        /// </summary>
        const string _mailValidationRegex = @"^(?(\"")(\""[^\""]+?\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z]_*)@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9]{2,17}))$";

        /// <summary>
        /// Signs in with e-mail and password, stores the session like a phone sign-in does and
        /// goes to the main screen.
        /// </summary>
        private async Task ExecuteLoginAsync()
        {
            // CanExecute is awaited first and can stop the login before any field is checked.
            if (!await CanExecute())
                return;

            if (string.IsNullOrEmpty(Email) || string.IsNullOrEmpty(Password))
            {
                await DialogService.ShowAlertAsync("Por favor introduce tu correo y contraseña antes de continuar.", "¡Ups!", "OK");
                return;
            }

            if (!EmailHelper.HasEmailFormat(Email, _mailValidationRegex))
            {
                await DialogService.ShowAlertAsync("Por favor introduce un correo válido.", "¡Ups!", "OK");
                return;
            }

            try
            {
                // IsBusy is set inside try so finally clears it on every path, including the early
                // return for a failed account.
                IsBusy = true;
                FirebaseAnalyticsService.TrackLogin();

                var account = await _authenticationService.LoginAsync(Email, Password);
                // A null account and one with Success false both stop here, showing the server's
                // Error text when there is one.
                if (account == null || !account.Success)
                {
                    await DialogService.ShowAlertAsync(account?.Error ?? "No pudimos completar esa petición.", "¡Ups!", "OK");
                    return;
                }

                var user = account.UserProfile;
                UserEssentialInfo.AccessToken = account.AccessToken;
                UserEssentialInfo.ClientId = account.ClientId;
                UserEssentialInfo.PersonalData = new PersonalInfo
                {
                    FirstName = user?.FirstName,
                    LastName = user?.LastName,
                    Email = user?.Email,
                    InviteCode = user?.Profile?.InviteCode
                };
                UserEssentialInfo.Membership = user?.Profile?.Membership;

                AppSettings.AccessToken = account.AccessToken;
                AppSettings.ClientId = account.ClientId;
                AppSettings.FirstName = user?.FirstName;
                AppSettings.LastName = user?.LastName;
                AppSettings.Email = user?.Email;
                // Without a membership, the limit falls back to AppSettings.DefaultBookingLimit,
                // so a user with no plan still gets a limit.
                AppSettings.BookingLimit = user?.Profile?.Membership != null ? user.Profile.Membership.BookingLimit : AppSettings.DefaultBookingLimit;
                AppSettings.InviteCode = user?.Profile?.InviteCode ?? string.Empty;

                // Runs last, so the whole session is stored before MainViewModel appears.
                await NavigationService.NavigateToAsync<MainViewModel>(new object());
            }
            catch (HttpRequestException httpEx)
            {
                // HTTP failures show the exception's own message, while other exceptions show a
                // generic text; both are logged and reported.
                Console.WriteLine(httpEx);
                await DialogService.ShowAlertAsync(httpEx.Message, "¡Ups!", "OK");
                await LoggerService.SendReport(httpEx, "LoginViewModel");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
                await LoggerService.SendReport(ex, "LoginViewModel");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
