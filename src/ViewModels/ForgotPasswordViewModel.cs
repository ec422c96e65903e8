/*
 * Collects an email address, validates it and asks the profile service to send a recovery mail,
 * then closes the modal. The send command is gated by the base class's CanExecute and sets the
 * shared IsBusy flag while it runs. The close command also checks that flag, so the modal cannot
 * be dismissed in the middle of a request. Validation failures and service errors are reported
 * through alerts rather than thrown.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Zalraria.Services.Profile;
using Xamarin.Forms;
using Zalraria.Services.Request.Exceptions;

namespace Zalraria.ViewModels
{
    public class ForgotPasswordViewModel : BaseViewModel
    {
        readonly IProfileService _profileService;

        string _email;
        /// <summary>
        /// The pattern is matched case-insensitively with a 250 ms timeout. If the match times out,
        /// a RegexMatchTimeoutException is thrown and lands in the general catch.
        /// </summary>
        const string _mailValidationRegex = @"^(?(\"")(\""[^\""]+?\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z]_*)@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9]{2,17}))$";
        public string Email
        {
            get { return _email; }
            set { SetProperty(ref _email, value); }
        }

        public ForgotPasswordViewModel(IProfileService profileService)
        {
            _profileService = profileService;
        }

        /// <summary>
        /// Each read of these properties builds a new Command. Because the async lambda is
        /// fire-and-forget, errors have to be handled inside the Execute methods.
        /// </summary>
        public ICommand CloseModalCommand            => new Command(async () => await ExecuteCloseModalCommand());
        public ICommand SendInstructionsCommand      => new Command(async () => await ExecuteSendInstructionsCommand());

        private async Task ExecuteCloseModalCommand()
        {
            // Ignoring close while a send is in progress keeps the modal open until the request
            // finishes.
            if (IsBusy)
            {
                return;
            }

            await NavigationService.PopModalAsync();
        }

        private async Task ExecuteSendInstructionsCommand()
        {
            // When CanExecute returns false, nothing is shown or sent.
            bool canExecute = await CanExecute();
            if (!canExecute)
            {
                return;
            }

            try
            { 
                IsBusy = true;
                // Returning here still runs the finally block, so IsBusy is cleared.
                if (string.IsNullOrEmpty(Email))
                {
                    await DialogService.ShowAlertAsync("Por favor introduce un correo antes de continuar.", "¡Ups!", "OK");
                    return;
                }

                var isValidEmail = Regex.IsMatch(Email ?? string.Empty, _mailValidationRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                if (!isValidEmail)
                {
                    await DialogService.ShowAlertAsync("Por favor introduce un correo válido.", "¡Ups!", "OK");
                    return;
                }

                // The confirmation alert and the pop only happen after this call succeeds. A
                // thrown error skips both, and the modal stays open.
                await _profileService.SendRecoverMail(Email);

                await DialogService.ShowAlertAsync("Sigue las instrucciones que se enviaron a tu correo :).", "Correo enviado", "OK");
                await NavigationService.PopModalAsync();
            }
            catch (ResourceNotFoundException e)
            { 
                // A not-found error shows the exception's own message. Any other exception gets a
                // generic alert and is sent to the logger.
                await DialogService.ShowAlertAsync(e.Message, "¡Ups!", "OK");
            }
            catch (Exception e)
            {
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
                await LoggerService.SendReport(e);
            }
            finally
            {   
                IsBusy = false;        
            }
        }
    }
}
