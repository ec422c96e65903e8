/*
 * Holds the email and password that a login screen binds to. It also offers commands to open the
 * forgot-password modal or to close the page. The injected authentication, location and profile
 * services are only stored in fields here.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Zalraria.Models;
using Zalraria.Models.Onboarding;
using Zalraria.Services.Authentication;
using Zalraria.Services.Location;
using Zalraria.Services.Profile;
using Xamarin.Forms;

namespace Zalraria.ViewModels
{
    public partial class LoginViewModel : BaseViewModel
    {
        private IAuthenticationService _authenticationService;
        private ILocationService _locationService;
        private IProfileService _profileService;

        private string email;
        private string password;

        public LoginViewModel(
            IAuthenticationService authenticationService,
            ILocationService locationService,
            IProfileService profileService)
        {
            _authenticationService = authenticationService;
            _locationService = locationService;
            _profileService = profileService;
        }

        public string Email
        {
            get => email;
            set => SetProperty(ref email, value);
        }

        public string Password
        {
            get => password;
            set => SetProperty(ref password, value);
        }

        /// <summary>
        /// Each read of this property builds a new Command instead of reusing a cached one. The
        /// same holds for the other two commands in this class.
        /// </summary>
        public ICommand LoginCommand => new Command(async () => await ExecuteLoginAsync());

        public ICommand ForgotPasswordCommand => new Command(async () => await ExecuteForgotPasswordCommandAsync());

        private async Task ExecuteForgotPasswordCommandAsync()
        {
            // IsBusy blocks a second tap while the modal opens. It is cleared only after the
            // awaited navigation finishes, so the flag stays set for the whole transition.
            if (IsBusy)
                return;

            IsBusy = true;

            await NavigationService.NavigateToModalAsync<ForgotPasswordViewModel>();

            IsBusy = false;
        }

        public ICommand ClosePageCommand => new Command(async () => await ExecuteClosePageCommand());

        private async Task ExecuteClosePageCommand()
        {
            // Closing is skipped while any busy operation is running. This method never sets
            // IsBusy itself.
            if (IsBusy)
                return;

            await NavigationService.NavigateBackAsync();
        }

    }
}
