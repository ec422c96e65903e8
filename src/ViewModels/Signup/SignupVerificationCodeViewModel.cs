/*
 * Handles the phone verification step of signup. InitializeAsync takes the mobile number, country
 * code and registration status passed in, and the user then enters a four-digit code. Checking the
 * code sends it to the signup service. On success, the status decides whether the user continues
 * through signup or is signed in and sent to MainViewModel. Resending repeats the mobile-number
 * signup call. Every command shares the TaskNotifier.IsRunning guard, so only one request runs at
 * a time.
 */
using Zalraria.Helpers.Signup;
using Zalraria.Models.Signup;
using Zalraria.Services.Signup;
using Zalraria.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Signup
{
    public class SignupVerificationCodeViewModel : BaseViewModel
    {
        #region Private members
        private ISignupService _signupService;
        private string _status;
        private string _countryCode;
        private string _mobileNumber;
        private string _verificationCode;
        private string _codeDigitOne;
        private string _codeDigitTwo;
        private string _codeDigitThree;
        private string _codeDigitFour;
        private bool _userCanLogin;
        private bool _hasValidCode;
        #endregion

        #region Constructor
        public SignupVerificationCodeViewModel(ISignupService signupService)
        {
            _signupService = signupService;
        }
        #endregion

        #region Public properties
        public string Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        public string CountryCode
        {
            get => _countryCode;
            set => SetProperty(ref _countryCode, value);
        }

        public string MobileNumber
        {
            get => _mobileNumber;
            set => SetProperty(ref _mobileNumber, value);
        }

        /// <summary>
        /// Every assignment stores the value and then re-evaluates HasValidCode.
        /// </summary>
        public string VerificationCode
        {
            get => _verificationCode;
            set
            {
                SetProperty(ref _verificationCode, value);
                IsValidCode();
            }
        }

        public string CodeDigitOne
        {
            get => _codeDigitOne;
            set => SetProperty(ref _codeDigitOne, value);
        }

        public string CodeDigitTwo
        {
            get => _codeDigitTwo;
            set => SetProperty(ref _codeDigitTwo, value);
        }

        public string CodeDigitThree
        {
            get => _codeDigitThree;
            set => SetProperty(ref _codeDigitThree, value);
        }

        public string CodeDigitFour
        {
            get => _codeDigitFour;
            // Setting the last digit re-runs validation, but IsValidCode looks only at
            // VerificationCode, not at the digit fields.
            set
            {
                SetProperty(ref _codeDigitFour, value);
                IsValidCode();
            }
        }

        public bool UserCanLogin
        {
            get => _userCanLogin;
            set => SetProperty(ref _userCanLogin, value);
        }

        public bool HasValidCode
        {
            get => _hasValidCode;
            set => SetProperty(ref _hasValidCode, value);
        }

        /// <summary>
        /// A new Command is built on every get. TaskNotifier.IsRunning is what blocks overlapping
        /// runs.
        /// </summary>
        public ICommand CloseCommand => new Command(
            async() =>
            {
                if (TaskNotifier.IsRunning)
                {
                    return;
                }

                TaskNotifier.IsRunning = true;
                StatusText = string.Empty;

                await ExecuteCloseAsync();

                TaskNotifier.IsRunning = false;
            }
        );

        public ICommand CheckVerificationCodeCommand => new Command(
            async () =>
            {
                if (TaskNotifier.IsRunning)
                {
                    return;
                }

                StatusText = string.Empty;
                TaskNotifier.IsRunning = true;

                await ExecuteCheckVerificationCodeAsync();

                TaskNotifier.IsRunning = false;
            }
        );

        public ICommand SendCodeAgainCommand => new Command(
            async () =>
            {
                if (TaskNotifier.IsRunning)
                {
                    return;
                }

                StatusText = string.Empty;
                TaskNotifier.IsRunning = true;

                await ExecuteSendCodeAgainAsync();

                TaskNotifier.IsRunning = false;
            }
        );
        #endregion

        #region Overrides
        /// <summary>
        /// navigationData must be a MobileValidationInfo, or the cast throws. Status must be
        /// non-null, or Equals throws. UserCanLogin is true only for REGISTER_COMPLETED and
        /// REGISTER_INCOMPLETE.
        /// </summary>
        public override Task InitializeAsync(object navigationData)
        {
            var mobileValidationInfo = (MobileValidationInfo)navigationData;

            MobileNumber = mobileValidationInfo.MobileNumber;
            CountryCode = mobileValidationInfo.CountryCode;
            Status = mobileValidationInfo.Status;
            UserCanLogin = Status.Equals("REGISTER_COMPLETED") || Status.Equals("REGISTER_INCOMPLETE");
            HasValidCode = false;

            return base.InitializeAsync(navigationData);
        }
        #endregion

        #region Private methods
        async Task ExecuteCloseAsync()
        {
            await NavigationService.PopModalAsync();
        }

        /// <summary>
        /// Shows statusText, then calls MobileNumberSignup again with the stored number and terms
        /// accepted. A successful response returns silently, while a failed one shows its error
        /// message.
        /// </summary>
        async Task ExecuteResendCodeAsync(string statusText)
        {
            try
            {
                StatusText = statusText;

                //--Can make ride
                var result = await CanExecuteRide();
                if (!result)
                {
                    return;
                }

                var loginPhone = new MobileValidationInfo
                {
                    MobileNumber = MobileNumber,
                    CountryCode = CountryCode,
                    AcceptedTermsAndConditions = true
                };

                var response = await _signupService.MobileNumberSignup(loginPhone);
                if (response.Success)
                {
                    return;
                }

                await DialogService.ShowAlertAsync(response.ErrorMessage, "Número celular", "OK");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // The number, country code and status are logged on a background task that is not
                // awaited, so the alert appears right away.
                Task.Run(async () =>
                {
                    LoggerService.Trace("SignupMobileExecute",
                        new Services.Logger.LoggerData
                        {
                            Level = "info",
                            Type = "manual",
                            CustomData = new List<string> {
                                    $"mobileNumber = {MobileNumber}",
                                    $"countryCode = {CountryCode}",
                                    $"Status = {Status}"
                            }
                        },
                        false
                    );

                    string[] tags = { "SignupVerificationCodeViewModel", "SignupMobile" };
                    await LoggerService.SendReport(ex, tags);
                });

                await DialogService.ShowAlertAsync("No pudimos completar esa petición.",
                    "¡Ups!", "OK");
            }
        }

        /// <summary>
        /// Sets HasValidCode as a side effect as well as returning it. The code is valid only when
        /// it is not blank and is exactly four characters long: "1234" passes and "123" fails.
        /// </summary>
        bool IsValidCode()
        {
            HasValidCode = !string.IsNullOrWhiteSpace(VerificationCode) && VerificationCode.Length == 4;
            return HasValidCode;
        }

        async Task ExecuteCheckVerificationCodeAsync()
        {
            // Validation runs again here, so the command cannot send a code that fails validation
            // even if the view enables it.
            if (!IsValidCode())
            {
                await DialogService.ShowAlertAsync("Debes ingresar los 4 dígitos " +
                    "del código recibido.", "Código de verificación", "OK");
                return;
            }

            try
            {
                StatusText = "Verificando código...";

                //--Can make ride
                var result = await CanExecuteRide();
                if (!result)
                {
                    return;
                }

                var loginCode = new MobileValidationInfo
                {
                    MobileNumber = MobileNumber,
                    CountryCode = CountryCode,
                    VerificationCode = VerificationCode
                };

                FirebaseAnalyticsService.TrackLogin();

                var response = await _signupService.CheckVerificationCode(loginCode);
                if (response.Success)
                {
                    // Any status other than REGISTER_COMPLETED first saves the signup steps from
                    // the response. REGISTER_NEW and REGISTER_BASIC then record the phone in
                    // UserEssentialInfo and continue signup instead of signing in.
                    if (!Status.Equals("REGISTER_COMPLETED"))
                    {
                        //--Update steps settings
                        SignupHelper.UpdateSignupStepsInSettings(response.SignupData.SignupSteps);

                        if (Status.Equals("REGISTER_NEW") || Status.Equals("REGISTER_BASIC"))
                        {
                            UserEssentialInfo.PersonalData.MobileNumber = MobileNumber;
                            UserEssentialInfo.PersonalData.CountryCode = CountryCode;

                            await GotoNextStepSignupProcessAsync();
                            return;
                        }
                    }

                    // Reached for REGISTER_COMPLETED, REGISTER_INCOMPLETE and any other status:
                    // the profile's personal data is copied into PersonalInfo before the user is
                    // signed in.
                    response.SignupData.PersonalInfo = response.SignupData.ProfileInfo.PersonalData;

                    await AuthorizedAccessAsync(response.SignupData);
                }
                else
                {
                    await DialogService.ShowAlertAsync(response.ErrorMessage, "Código de verificación", "OK");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Task.Run(async () =>
                {
                    LoggerService.Trace("ChekVerificationCode",
                        new Services.Logger.LoggerData
                        {
                            Level = "info",
                            Type = "manual",
                            CustomData = new List<string> {
                                    $"mobileNumber = {MobileNumber}",
                                    $"countryCode = {CountryCode}",
                                    $"status = {Status}"
                            }
                        },
                        false
                    );

                    string[] tags = { "SignupVerificationCodeViewModel", "VerificationCode" };
                    await LoggerService.SendReport(ex, tags);
                });

                await DialogService.ShowAlertAsync("No pudimos completar esa petición.",
                    "¡Ups!", "OK");
            }
        }

        async Task ExecuteSendCodeAgainAsync()
        {
            await ExecuteResendCodeAsync("Reenviando código...");
        }

        /// <summary>
        /// The essential settings are updated from signupData before navigating to MainViewModel.
        /// </summary>
        async Task AuthorizedAccessAsync(SignupData signupData)
        {
            //--Update essential settings
            SignupHelper.UpdateEssentialSettings(signupData);

            //--Navigate to home
            await NavigationService.NavigateToAsync<MainViewModel>(new object());
        }

        /// <summary>
        /// Pops this modal first, then opens the next signup step. Only after that does it remove
        /// the last back-stack entry twice.
        /// </summary>
        async Task GotoNextStepSignupProcessAsync()
        {
            //--Close view model first
            await ExecuteCloseAsync();

            //--Load next signup step
            await SignupHelper.NavigateToNextSignupStepAsync();

            //--Clean back stack
            await NavigationService.RemoveLastFromBackStackAsync();
            await NavigationService.RemoveLastFromBackStackAsync();
        }
        #endregion
    }
}
