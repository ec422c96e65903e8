/*
 * Runs the phone-number part of signup and login: it checks a mobile number's registration status,
 * records acceptance of the terms and requests a code, verifies the four-digit code, and then
 * routes the user into the remaining signup steps or straight into the app. Status, set by the
 * status check, is the shared state later calls read: it decides whether the terms are shown,
 * which status goes to the verification-code page, and which branch follows a verified code.
 * CountryCode gets a default in InitializeAsync and can be replaced from the country list; this
 * class subscribes to that list's selection event each time it opens and unsubscribes after a
 * pick. HasValidMobileNumber and HasValidCode are recomputed in setters for the bindings, while
 * the command paths repeat their own checks before calling the signup service.
 */
namespace Zalraria.ViewModels.Signup
{
    using Zalraria.Helpers;
    using Zalraria.Helpers.Signup;
    using Zalraria.Models.Signup;
    using Zalraria.Services.Logger;
    using Zalraria.Services.Signup;
    using Zalraria.ViewModels.Base;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class SignupPhoneNumberViewModel : BaseViewModel
    {       
        #region -- Private properties --
        /// <summary>
        /// Supplied through the constructor, unlike the services resolved from the Locator in the
        /// other signup steps.
        /// </summary>
        private ISignupService _signupService;

        /// <summary>
        /// Resolved in InitializeAsync; opening the country list before that would find it null.
        /// </summary>
        private CountriesListViewModel _countriesListViewModel;
        /// <summary>
        /// Registration status string from the last successful status check, such as
        /// "REGISTER_NEW"; null until such a check succeeds.
        /// </summary>
        private string _status;
        private string _countryCode;
        private string _mobileNumber;
        private bool _acceptedTC;
        private string _verificationCode;
        /// <summary>
        /// Each of the four boxes holds one part of the code; they are joined in order when the
        /// code is verified.
        /// </summary>
        private string _codeDigitOne;
        private string _codeDigitTwo;
        private string _codeDigitThree;
        private string _codeDigitFour;
        private bool _showTermAndConditions;
        private bool _showVerificationCode;
        /// <summary>
        /// Set to 15 in InitializeAsync; this class exposes the value but does not enforce it.
        /// </summary>
        private int _maxMobileNumberLength;
        /// <summary>
        /// True after a status check reports a completed or incomplete registration.
        /// </summary>
        private bool _userCanLogin;
        private bool _hasValidCode;
        private bool _hasValidMobileNumber;
        #endregion

        #region -- Constructor --
        /// <summary>
        /// The other fields get their starting values in InitializeAsync.
        /// </summary>
        public SignupPhoneNumberViewModel(ISignupService signupService)
        {
            _signupService = signupService;
        }
        #endregion

        #region -- Public Properties --
        public string Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }

        public string CountryCode
        {
            get { return _countryCode; }
            set { SetProperty(ref _countryCode, value); }
        }
        public string MobileNumber
        {
            get { return _mobileNumber; }
            set
            {
                SetProperty(ref _mobileNumber, value);
                // Re-evaluated on each assignment, so HasValidMobileNumber follows typing.
                IsValidMobileNumber();
            }
        }

        public bool AcceptedTermsConditions
        {
            get { return _acceptedTC; }
            set { SetProperty(ref _acceptedTC, value); }
        }

        public string VerificationCode
        {
            get { return _verificationCode; }
            set { SetProperty(ref _verificationCode, value); }
        }
        public string CodeDigitOne
        {
            get { return _codeDigitOne; }
            set { SetProperty(ref _codeDigitOne, value); }
        }
        public string CodeDigitTwo
        {
            get { return _codeDigitTwo; }
            set { SetProperty(ref _codeDigitTwo, value); }
        }
        public string CodeDigitThree
        {
            get { return _codeDigitThree; }
            set { SetProperty(ref _codeDigitThree, value); }
        }
        public string CodeDigitFour
        {
            get { return _codeDigitFour; }
            set
            {
                SetProperty(ref _codeDigitFour, value);
                // Only this setter re-runs IsValidCode, so HasValidCode is refreshed when the
                // fourth box changes, not when the first three do.
                IsValidCode();
            }
        }

        public bool ShowTermsAndConditions
        {
            get { return _showTermAndConditions; }
            set { SetProperty(ref _showTermAndConditions, value); }
        }

        public bool ShowVerificationCode
        {
            get { return _showVerificationCode; }
            set { SetProperty(ref _showVerificationCode, value); }
        }

        public int MaxMobileNumberLength
        {
            get { return _maxMobileNumberLength; }
            set { SetProperty(ref _maxMobileNumberLength, value); }
        }

        public bool UserCanLogin
        {
            get { return _userCanLogin; }
            set { SetProperty(ref _userCanLogin, value); }
        }

        public bool HasValidCode
        {
            get { return _hasValidCode; }
            set { SetProperty(ref _hasValidCode, value); }
        }

        public bool HasValidMobileNumber
        {
            get { return _hasValidMobileNumber; }
            set { SetProperty(ref _hasValidMobileNumber, value); }
        }

        #region -- Commands --
        /// <summary>
        /// As with the other guarded commands, each read builds a new Command, and taps are dropped
        /// while TaskNotifier.IsRunning is set.
        /// </summary>
        public ICommand CheckMobileStatusCommand => new Command(async () =>
        {
            if(TaskNotifier.IsRunning)
            {
                return;
            }
            StatusText = string.Empty;
            TaskNotifier.IsRunning = true;
            await ExecuteCheckMobileStatusAsync();
            TaskNotifier.IsRunning = false;
        });

        public ICommand SignupMobileCommand => new Command(async () =>
        {
            if(TaskNotifier.IsRunning)
            {
                return;
            }
            StatusText = string.Empty;
            TaskNotifier.IsRunning = true;
            // The status text tells a first send apart from a resend, which reuses the same
            // method.
            await ExecuteSignupMobileAsync("Guardando número celular...");
            TaskNotifier.IsRunning = false;
        });

        public ICommand CheckVerificationCodeCommand => new Command(async () =>
        {
            if(TaskNotifier.IsRunning)
            {
                return;
            }
            StatusText = string.Empty;
            TaskNotifier.IsRunning = true;
            await ExecuteCheckVerificationCodeAsync();
            TaskNotifier.IsRunning = false;
        });

        public ICommand OpenCountryListCommand => new Command(async () =>
        {
            if(TaskNotifier.IsRunning)
            {
                return;
            }
            StatusText = string.Empty;
            TaskNotifier.IsRunning = true;
            await ExecuteGotoCountryListAsync();
            TaskNotifier.IsRunning = false;
        });

        public ICommand DisplayTermsAndConditionsCommand => new Command(async () =>
        {
            if(TaskNotifier.IsRunning)
            {
                return;
            }
            StatusText = string.Empty;
            TaskNotifier.IsRunning = true;
            await ExecuteDisplayTermsAndConditionsAsync();
            TaskNotifier.IsRunning = false;
        });

        public ICommand AcceptTermsConditionsCommand => new Command(async () =>
        {
            if(TaskNotifier.IsRunning)
            {
                return;
            }
            StatusText = string.Empty;
            TaskNotifier.IsRunning = true;
            await ExecuteAcceptTermsConditionsAsync();
            TaskNotifier.IsRunning = false;
        });

        public ICommand SendCodeAgainCommand => new Command(async () =>
        {
            if(TaskNotifier.IsRunning)
            {
                return;
            }
            StatusText = string.Empty;
            TaskNotifier.IsRunning = true;
            await ExecuteSendCodeAgainAsync();
            TaskNotifier.IsRunning = false;
        });

        /// <summary>
        /// Runs without the IsRunning guard, so other work in progress does not block it.
        /// </summary>
        public ICommand ReturnPreviuosVersionAppCommand => new Command(async () =>
        {
            await ExecuteReturnPreviuosVersionAppAsync();
        });
        #endregion

        #endregion

        #region -- Overrides --
        public override Task InitializeAsync(object navigationData)
        {
            // Resolved once here; ExecuteGotoCountryListAsync subscribes to this instance's
            // CountrySelected event.
            _countriesListViewModel = Locator.Instance.Resolve<CountriesListViewModel>();
            
            ShowTermsAndConditions = false;
            ShowVerificationCode = false;
            // The default is stored without a plus sign, the same form the country handler
            // produces by stripping '+'.
            CountryCode = "52";
            MaxMobileNumberLength = 15;
            HasValidCode = false;
            HasValidMobileNumber = false;
            return base.InitializeAsync(navigationData);
        }
        #endregion

        #region -- Private Helpers --
        /// <summary>
        /// A number counts as valid from two characters on: "5" gives false, "55" gives true and
        /// null gives false. The flag is cleared first so an earlier result never lingers.
        /// </summary>
        private bool IsValidMobileNumber()
        {
            HasValidMobileNumber = false;
            if (MobileNumber != null)
            {
                HasValidMobileNumber = MobileNumber.Length >= 2;
            }

            return HasValidMobileNumber;
        }

        private async Task ExecuteCheckMobileStatusAsync()
        {
            // Whitespace-only input is rejected here, although HasValidMobileNumber counts only
            // characters.
            if (string.IsNullOrWhiteSpace(MobileNumber))
            {
                await DialogService.ShowAlertAsync("Debes ingresar tu número celular.", "Número celular", "OK");
                return;
            }

            try
            {
                StatusText = "Cargando...";

                // A false result from the base class's CanExecuteRide ends the call with no
                // request and no alert.
                bool canExecute = await CanExecuteRide();

                if (!canExecute)
                {
                    return;
                }

                MobileValidationInfo mobileInformation = new MobileValidationInfo
                {
                    MobileNumber = MobileNumber,
                    CountryCode = CountryCode
                };

                ResponseCreateAccount responseAccount = await _signupService.CheckMobileStatus(mobileInformation);

                if (responseAccount.Success)
                {
                    // Stored on the view model because later calls, including code verification,
                    // branch on it.
                    Status = responseAccount.SignupData.MobileValidation.Status;

                    // A new number stays on this page and reveals the terms, so the code is
                    // requested only after SignupMobileCommand sends the acceptance.
                    if (Status.Equals("REGISTER_NEW"))
                    {
                        ShowTermsAndConditions = true;
                        return;
                    }

                    // Any other status goes to the code page. For example, "REGISTER_INCOMPLETE"
                    // sets UserCanLogin true, while "REGISTER_BASIC" sets it false and still
                    // navigates. A null Status makes Equals throw, which ends in the catch below.
                    UserCanLogin = Status.Equals("REGISTER_COMPLETED") || Status.Equals("REGISTER_INCOMPLETE");
                    mobileInformation.Status = Status;
                    await NavigationService.NavigateToModalAsync<SignupVerificationCodeViewModel>(mobileInformation);
                    // Runs after the navigation call returns.
                    ShowTermsAndConditions = false;
                }
                else
                {
                    await DialogService.ShowAlertAsync(responseAccount.ErrorMessage, "Estatus celular", "OK");
                }

            }
            catch (Exception exception)
            {
                System.Console.WriteLine(exception);
                // Logging is detached onto a background task so the alert below shows without
                // waiting for the upload; it reads the properties as they are when it runs.
                _ = Task.Run(async () =>
                {
                    LoggerService.Trace("CheckMobileStatusExecute", new LoggerData
                    {
                        Level = "info",
                        Type = "manual",
                        CustomData = new List<string>
                        {
                            $"mobileNumber = {MobileNumber}",
                            $"countryCode = {CountryCode}"
                        }
                    });
                    await LoggerService.SendReport(exception, "SignupPhoneNumberViewModel", "CheckMobileStatus");
                });
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
            }
        }

        /// <summary>
        /// Shared by the first send and the resend; statusText only changes what the page shows
        /// while the call runs.
        /// </summary>
        private async Task ExecuteSignupMobileAsync(string statusText)
        {
            if (string.IsNullOrWhiteSpace(MobileNumber))
            {
                await DialogService.ShowAlertAsync("Debes ingresar tu número celular.", "Número celular", "OK");
                return;
            }

            try
            {
                StatusText = statusText;

                bool canExecute = await CanExecuteRide();

                if (!canExecute)
                {
                    return;
                }

                MobileValidationInfo mobileInformation = new MobileValidationInfo()
                {
                    MobileNumber = MobileNumber,
                    CountryCode = CountryCode,
                    AcceptedTermsAndConditions = AcceptedTermsConditions
                };

                // The request carries the terms flag, which ExecuteAcceptTermsConditionsAsync or
                // the resend path sets true.
                ResponseCreateAccount responseAccount = await _signupService.MobileNumberSignup(mobileInformation);

                if (responseAccount.Success)
                {
                    // Passes on the Status from the earlier status check, so the code page sees
                    // the same registration state.
                    mobileInformation.Status = Status;
                    await NavigationService.NavigateToModalAsync<SignupVerificationCodeViewModel>(mobileInformation);
                }
                else
                {
                    // A failed send hides the terms panel again before the error is shown.
                    ShowTermsAndConditions = false;
                    await DialogService.ShowAlertAsync(responseAccount.ErrorMessage, "Número celular", "OK");
                }

            }
            catch (Exception exception)
            {
                System.Console.WriteLine(exception);
                _ = Task.Run(async () =>
                {
                    LoggerService.Trace("SignupMobileExecute", new LoggerData
                    {
                        Level = "info",
                        Type = "manual",
                        CustomData = new List<string>
                        {
                            $"mobileNumber = {MobileNumber}",
                            $"countryCode = {CountryCode}",
                            $"acceptedT&C = {AcceptedTermsConditions}",
                            $"status = {Status}"
                        }
                    });
                    await LoggerService.SendReport(exception, "SignupPhoneNumberViewModel", "SignupMobile");
                });
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
            }
        }

        private bool IsValidCode()
        {
            // All four boxes need non-whitespace text; for example, "1", "2", " ", "4" gives
            // false.
            HasValidCode = !string.IsNullOrWhiteSpace(CodeDigitOne) && !string.IsNullOrWhiteSpace(CodeDigitTwo)
                && !string.IsNullOrWhiteSpace(CodeDigitThree) && !string.IsNullOrWhiteSpace(CodeDigitFour);

            return HasValidCode;
        }

        private async Task ExecuteCheckVerificationCodeAsync()
        {
            // Checked again here because the command does not read HasValidCode.
            if (string.IsNullOrWhiteSpace(CodeDigitOne) || string.IsNullOrWhiteSpace(CodeDigitTwo)
                || string.IsNullOrWhiteSpace(CodeDigitThree) || string.IsNullOrWhiteSpace(CodeDigitFour))
            {
                await DialogService.ShowAlertAsync("Debes ingresar los 4 dígitos del código recibido.", "Código de verificación", "OK");
                return;
            }

            try
            {                
                StatusText = "Verificando código...";

                bool canExecute = await CanExecuteRide();

                if (!canExecute)
                {
                    return;
                }

                // The code is the four boxes joined in order, so "1", "2", "3", "4" becomes
                // "1234".
                MobileValidationInfo mobileInformation = new MobileValidationInfo()
                {
                    MobileNumber = MobileNumber,
                    CountryCode = CountryCode,
                    VerificationCode = CodeDigitOne + CodeDigitTwo + CodeDigitThree + CodeDigitFour
                };

                // The login event is tracked before the request, whatever its outcome.
                FirebaseAnalyticsService.TrackLogin();

                ResponseCreateAccount responseAccount = await _signupService.CheckVerificationCode(mobileInformation);

                if (responseAccount.Success)
                {
                    ShowVerificationCode = false;

                    // For any status other than a completed registration, the server's remaining
                    // signup steps are saved first. A new or basic registration then continues
                    // with signup, while other statuses fall through to direct access below.
                    if (!Status.Equals("REGISTER_COMPLETED"))
                    {
                        SignupHelper.UpdateSignupStepsInSettings(responseAccount.SignupData.SignupSteps);                        

                        if (Status.Equals("REGISTER_NEW") || Status.Equals("REGISTER_BASIC"))
                        {
                            // Stored for the basic-data step, which reads these values into the
                            // account it creates.
                            UserEssentialInfo.PersonalData.MobileNumber = MobileNumber;
                            UserEssentialInfo.PersonalData.CountryCode = CountryCode;
                            await GotoNextStepSignupProcessAsync();
                            return;
                        }
                    }

                    // Copies the profile's personal data into PersonalInfo so
                    // UpdateEssentialSettings finds it in the same place it does after account
                    // creation.
                    responseAccount.SignupData.PersonalInfo = responseAccount.SignupData.ProfileInfo.PersonalData;
                    await AuthorizedAccessAsync(responseAccount.SignupData);
                }
                else
                {
                    await DialogService.ShowAlertAsync(responseAccount.ErrorMessage, "Código de verificación", "OK");
                }

            }
            catch (Exception exception)
            {
                System.Console.WriteLine(exception);
                
                // The trace lists the number, country code and terms flag, not the code that was
                // entered.
                _= Task.Run(async () =>
                {
                    LoggerService.Trace("ChekVerificationCode", new LoggerData
                    {
                        Level = "info",
                        Type = "manual",
                        CustomData = new List<string>
                        {
                            $"mobileNumber = {MobileNumber}",
                            $"countryCode = {CountryCode}",
                            $"acceptedT&C = {AcceptedTermsConditions}",
                        }
                    });
                    await LoggerService.SendReport(exception, "SignupPhoneNumberViewModel", "VerificationCode");
                });
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
            }
        }

        private async Task ExecuteGotoCountryListAsync()
        {
            // Subscribes on every opening; the handler removes itself after a pick, so a completed
            // pick leaves no subscription behind.
            _countriesListViewModel.CountrySelected += _countriesListViewModel_CountrySelected;
            await NavigationService.NavigateToModalAsync<CountriesListViewModel>(null);
        }

        private void _countriesListViewModel_CountrySelected(object sender, PickedCountryEventArgs e)
        {
            // Strips the plus sign, so "+52" is stored as "52", the same form as the default.
            CountryCode = e.PickedCountryCode.Replace("+", "");
            _countriesListViewModel.CountrySelected -= _countriesListViewModel_CountrySelected;
        }

        private async Task ExecuteDisplayTermsAndConditionsAsync()
        {
            // The legal menu opens only when CanExecuteRide allows it.
            bool canExecute = await CanExecuteRide();

            if (!canExecute)
            {
                return;
            }

            await NavigationService.NavigateToAsync<OptionsViewModel>(MenuHelper.GetLegalMenu());
        }



        /// <summary>
        /// Only sets the flag; the acceptance reaches the server with the next SignupMobileCommand
        /// or resend.
        /// </summary>
        private async Task ExecuteAcceptTermsConditionsAsync()
        {
            AcceptedTermsConditions = true;
        }

        private async Task ExecuteSendCodeAgainAsync()
        {
            // Set true before resending so the repeated request carries acceptance even when the
            // terms were never shown, as for an existing number.
            AcceptedTermsConditions = true;
            await ExecuteSignupMobileAsync("Reenviando código...");
        }

        private async Task AuthorizedAccessAsync(SignupData signupData)
        {
            // Settings are updated before navigating to the main page.
            SignupHelper.UpdateEssentialSettings(signupData);
            // A new empty object is passed as the navigation data.
            await NavigationService.NavigateToAsync<MainViewModel>(new object());
        }

        private async Task GotoNextStepSignupProcessAsync()
        {
            // An empty step key is passed. Navigating first and then removing twice takes out the
            // two pages beneath the new step.
            await SignupHelper.NavigateToNextSignupStepAsync("");

            /* Removes previus step in stack */
            await NavigationService.RemoveLastFromBackStackAsync();

            /* Removes previus step (validation code) in stack */
            await NavigationService.RemoveLastFromBackStackAsync();
        }

        private async Task ExecuteReturnPreviuosVersionAppAsync()
        {
            // Navigates to the splash screen with no parameter.
            await NavigationService.NavigateToAsync<SplashScreenViewModel>();
        }
        #endregion
    }
}
