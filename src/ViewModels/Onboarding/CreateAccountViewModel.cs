/*
 * Collects the sign-up form for a new account, checks it one field at a time and, once it passes,
 * submits it to the profile service and moves onboarding to its next step. InitializeAsync loads
 * the onboarding step list when none is stored yet, and it sets the allowed birth-date range and
 * the default calling code. The bound properties fill a lazily created SignupAccount, which
 * ExecuteCreateAccountAsync validates and sends. The returned client id and access token go into
 * AppSettings before the later profile calls, and the fetched profile is copied into AppSettings.
 * The country picker is a modal whose CountrySelected event is subscribed for a single pick.
 */
using Zalraria.Helpers;
using Zalraria.Models.Onboarding;
using Zalraria.Services.Models;
using Zalraria.ViewModels.Base;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Zalraria.Models;
using Zalraria.Services.Facebook;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Onboarding
{
    public class CreateAccountViewModel : OnboardingBaseViewModel
    {
        /// <summary>
        /// This is the pattern handed to EmailHelper.HasEmailFormat when the create command checks
        /// NewUser.Email. No other member of this class reads it.
        /// </summary>
        const string _mailValidationRegex = @"^(?(\"")(\""[^\""]+?\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z]_*)@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9]{2,17}))$";

        #region Backing Fields

        private string _statusMessage;

        private DateTime _maxDate;
        private DateTime _minDate;
        private DateTime _birthdDate;
        private bool _termsAccepted;
        private int _sexSelectedIndex;
        private string _countryCallingCode;

        /// <summary>
        /// The keys are the picker indexes. SexSelectedIndex writes NewUser.Sex from the index
        /// itself, not from these display texts.
        /// </summary>
        private Dictionary<int, string> _sexOptions;

        /// <summary>
        /// This field is created on the first read of NewUser, so bindings and the SexSelectedIndex
        /// setter always find an instance to write into.
        /// </summary>
        private SignupAccount _newUser;

        #endregion

        public CreateAccountViewModel()
        {
            _sexOptions = new Dictionary<int, string>
            {
                { 0, " H" },
                { 1, " M" }
            };
        }

        #region Methods

        public override async Task InitializeAsync(object navigationData)
        {
            // The step list is fetched only when no original list is stored. The fetch falls back
            // to the default list if the remote one comes back null.
            if (string.IsNullOrWhiteSpace(AppSettings.OnboardingStepsOriginal))
            {
                await GetCurrentOnboardingStepsList();
                OnboardingHelper.GetStepsListOriginal();
            }

            // "datos" is the same tag this class later uses to mark the step completed and to look
            // up the account's OnboardingStep.
            await Locator.Instance.Resolve<SignupProgressBarViewModel>().InitializeAsync("datos");
            // MaxDate is the latest birth date that passes the age check. If today is D, MaxDate
            // is D minus 18 years, and a BirthDate even one day later is rejected.
            MaxDate = DateTime.Now.AddYears(-18);
            MinDate = DateTime.Now.AddYears(-70);
            // BirthDate starts at today, which is later than MaxDate. Unless the user picks an
            // earlier date, the age check fails.
            BirthDate = DateTime.Now;
            CountryCallingCode = "+52";

            // Facebook signup event
            Locator.Instance.Resolve<IFacebookService>().TrackEvent("CompletedRegistrationEvent");

            await base.InitializeAsync(true);
        }

        #endregion

        #region Behaviors

        public string StatusMessage
        {
            get { return _statusMessage; }
            set { SetProperty(ref _statusMessage, value); }
        }

        public DateTime MaxDate
        {
            get { return _maxDate; }
            set { SetProperty(ref _maxDate, value); }
        }

        public DateTime MinDate
        {
            get { return _minDate; }
            set { SetProperty(ref _minDate, value); }
        }

        public DateTime BirthDate
        {
            get { return _birthdDate; }
            set { SetProperty(ref _birthdDate, value); }
        }

        public bool TermsAccepted
        {
            get { return _termsAccepted; }
            set { SetProperty(ref _termsAccepted, value); }
        }

        public int SexSelectedIndex
        {
            get { return _sexSelectedIndex; }
            set
            {
                // The index is mirrored into NewUser.Sex: 0 becomes "M" and any other value
                // becomes "F". Once this setter has run, Sex is never empty, so the later Sex
                // check can only fail if the setter never ran.
                SetProperty(ref _sexSelectedIndex, value);

                NewUser.Sex = value == 0 ? "M" : "F";
            }
        }

        public string CountryCallingCode
        {
            get { return _countryCallingCode; }
            set { SetProperty(ref _countryCallingCode, value); }
        }

        public Dictionary<int, string> SexOptions => _sexOptions;

        public SignupAccount NewUser => _newUser ?? (_newUser = new SignupAccount());

        #endregion

        #region Command Definition

        // Create Account (button)
        public ICommand CreateAccountCommand => _createAccountCommand ?? (_createAccountCommand = new Command(async () => await ExecuteCreateAccountAsync()));
        ICommand _createAccountCommand;

        /// <summary>
        /// The method validates the form, then runs sign-up, marks the step, stores credentials,
        /// fetches the profile and navigates, in that order. Every failure ends in an alert, and
        /// IsBusy is always reset.
        /// </summary>
        private async Task ExecuteCreateAccountAsync()
        {
            // CanExecute comes from the base view model. When it returns false, nothing is
            // validated or sent.
            var canExecute = await CanExecute();

            if (!canExecute)
            {
                return;
            }

            // A null email is matched as empty text so the match never receives null.
            var isValidEmail = EmailHelper.HasEmailFormat(NewUser.Email ?? string.Empty, _mailValidationRegex);
            // The checks form an else-if chain, so only the first failing rule sets a message. For
            // example, a missing name together with a bad email shows only the name message.
            var errorMesage = string.Empty;
            var errorMesageBody = string.Empty;
            if (string.IsNullOrEmpty(NewUser.Name))
            {
                errorMesage = "Ups... te faltan datos";
                errorMesageBody = "Olvidaste dejarnos tu nombre.";
            }
            else if (string.IsNullOrEmpty(NewUser.LastName))
            {
                errorMesage = "Ups... te faltan datos";
                errorMesageBody = "Olvidaste dejarnos tus apellidos.";
            }
            else if (!isValidEmail || string.IsNullOrEmpty(NewUser.Email))
            {
                errorMesage = "Correo inválido";
                errorMesageBody = "Por favor ingresa un correo electrónico válido.";
            }
            else if (string.IsNullOrEmpty(NewUser.Password) || NewUser.Password.Length < 6)
            {
                errorMesage = "Ups... te faltan datos";
                errorMesageBody = "La contraseña debe tener al menos 6 caracteres.";
            }
            else if (BirthDate.CompareTo(MaxDate) == 1)
            {
                errorMesage = "Edad";
                errorMesageBody = "Para usar Zalraria debes ser mayor de edad.";
            }
            else if (string.IsNullOrEmpty(NewUser.Phone) || NewUser.Phone.Length <= 9)
            {
                errorMesage = "Ups... te faltan datos";
                errorMesageBody = "El teléfono debe contener 10 dígitos.";
            }
            else if (string.IsNullOrEmpty(NewUser.Sex))
            {
                errorMesage = "Ups... te faltan datos";
                errorMesageBody = "Por favor elige un sexo.";
            }
            else if (!TermsAccepted)
            {
                errorMesage = "Ups...";
                errorMesageBody = "Para usar Zalraria debes aceptar los términos y condiciones, reglas de operación y aviso de privacidad.";
            }

            // Each failing branch sets both strings together, so either one being non-empty means
            // validation failed.
            if (!string.IsNullOrEmpty(errorMesage) && !string.IsNullOrEmpty(errorMesageBody))
            {
                await DialogService.ShowAlertAsync(errorMesageBody, errorMesage, "OK");
                return;
            }

            try
            {
                // IsBusy is raised before any service call and is lowered in finally, whether the
                // calls succeed or not.
                IsBusy = true;
                StatusMessage = "Validando datos...";

                // The account records the id of the current step list and the entry tagged
                // "datos". Find returns null when no entry carries that tag.
                var allSteps = OnboardingHelper.GetAllSignupSteps();
                NewUser.OnboardingListId = allSteps.Id;
                NewUser.OnboardingStep = allSteps.Sequence.Find(x => x.Tag == "datos");
                NewUser.CallingCode = CountryCallingCode;
                // The birth date is sent as text: a four-digit year, then a two-digit month and a
                // two-digit day, joined by hyphens.
                NewUser.BirthDate = BirthDate.ToString("yyyy-MM-dd");
                FirebaseAnalyticsService.TrackSignUp();
                var account = await ProfileService.SignUp(NewUser);
                // The step is marked completed only after SignUp returns. If SignUp throws, the
                // step stays open and the user can retry.
                OnboardingHelper.MarkStepAsCompleted("datos");

                // The new id and token are saved before the remaining service calls are made.
                AppSettings.ClientId = account.ClientId;
                AppSettings.AccessToken = account.AccessToken;
                
                await CheckSignupCompleteness("datos");
                await ProfileService.UpdateDeviceInfo();

                StatusMessage = "Creando tu cuenta...";
                var userProfile = await ProfileService.GetUserProfile();
                NewUser.Profile = userProfile.Profile;
                // The account is saved again with the fetched Profile. TrainingEndedViewModel
                // later reads Profile.Sex from this stored account.
                OnboardingHelper.GetOrUpdateSignupAccount(NewUser);

                AppSettings.Email = userProfile.Email;
                AppSettings.FirstName = userProfile.FirstName;
                AppSettings.LastName = userProfile.LastName;
                AppSettings.BookingLimit = userProfile.Profile.Membership.BookingLimit;
                // The calling code and phone are joined only when both are present. For example,
                // "1" and "1234567890" give "(+1) 1234567890"; otherwise the stored value is
                // empty.
                AppSettings.PhoneNumber = userProfile.Profile.CallingCode != null && userProfile.Profile.Phone != null
                    ? $"(+{userProfile.Profile.CallingCode}) {userProfile.Profile.Phone}"
                    : string.Empty;

                await OnboardingHelper.NavigateToNextOnboardingStepAsync();
                DialogService.ShowToast("¡Genial! Tu cuenta fue creada exitosamente.");
            }
            catch (System.Net.Http.HttpRequestException httpEx)
            {
                System.Console.WriteLine(httpEx);
                await DialogService.ShowAlertAsync(httpEx.Message, "¡Ups!", "OK");
                await LoggerService.SendReport(httpEx);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
                await DialogService.ShowAlertAsync(ex.Message, "¡Ups!", "OK");
                await LoggerService.SendReport(ex);
            }
            finally
            {
                StatusMessage = string.Empty;
                IsBusy = false;
            }
        }

        // ShowCountriesList (button)
        public ICommand ShowCountriesListCommand => _showCountriesListCommand ?? (_showCountriesListCommand = new Command(async () => await ExecuteShowCountriesListAsync()));
        ICommand _showCountriesListCommand;

        /// <summary>
        /// The handler is attached to the resolved CountriesListViewModel before the modal opens,
        /// and it detaches itself after the first pick.
        /// </summary>
        private async Task ExecuteShowCountriesListAsync()
        {
            Locator.Instance.Resolve<Signup.CountriesListViewModel>().CountrySelected += CountriesListViewModel_CountrySelected;
            await NavigationService.NavigateToModalAsync<Signup.CountriesListViewModel>(this);
        }

        /// <summary>
        /// The picked code replaces the default calling code and is later copied into NewUser when
        /// the account is created.
        /// </summary>
        private void CountriesListViewModel_CountrySelected(object sender, Signup.PickedCountryEventArgs e)
        {
            CountryCallingCode = e.PickedCountryCode;
            Locator.Instance.Resolve<Signup.CountriesListViewModel>().CountrySelected -= CountriesListViewModel_CountrySelected;
        }
        #endregion

        /// <summary>
        /// The list comes from the remote source first; if that returns null, the default step list
        /// is used.
        /// </summary>
        private async Task<OnboardingList> GetCurrentOnboardingStepsList()
        {
            var steps = await OnboardingHelper.GetOnboardingListFromKernel();
            steps ??= OnboardingHelper.GetDefaultOnboardingStepsList();

            return steps;
        }
    }
}
