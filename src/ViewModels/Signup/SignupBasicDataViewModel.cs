/*
 * Collects first name, last name, email and sex for a signup step, keeps IsDataComplete in step
 * with those inputs, and sends them to the signup service to create the account. Each text setter
 * and each sex selection re-runs DataIsComplete, so bindings see one flag that turns true only
 * when every field is filled and a sex is chosen. InitializeAsync clears the fields, resolves the
 * service and tracks an analytics event, and it must run before the next-step command because
 * _signupService stays null until then. Saving validates the fields again, builds SignupData with
 * the mobile number and country code already stored in UserEssentialInfo.PersonalData, and passes
 * success on to the base class's completeness check.
 */
namespace Zalraria.ViewModels.Signup
{
    using Zalraria.Models.Signup;
    using Zalraria.Services.Logger;
    using Zalraria.Services.Signup;
    using Zalraria.ViewModels.Base;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using Zalraria.Helpers;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class SignupBasicDataViewModel: SignupBaseViewModel
    {
        #region -- Private properties --
        /// <summary>
        /// Resolved from the Locator in InitializeAsync, not in the constructor.
        /// </summary>
        private ISignupService _signupService;
        private string _firstName;
        private string _lastName;
        private string _email;
        /// <summary>
        /// ExecuteSelectSexAsync sets one of these two flags true and the other false; their own
        /// setters do not refresh IsDataComplete.
        /// </summary>
        private bool _selectedMale;
        private bool _selectedFemale;
        private bool _isDataComplete;
        #endregion

        #region -- Constructor --
        public SignupBasicDataViewModel()
        {

        }

        #endregion

        #region -- Public Properties --
        public string FirstName
        {
            get { return _firstName; }
            set
            {
                SetProperty(ref _firstName, value);
                // Runs after every assignment, even one that repeats the same value, so
                // IsDataComplete follows typing.
                DataIsComplete();
            }
        }

        public string LastName
        {
            get { return _lastName; }
            set
            {
                SetProperty(ref _lastName, value);
                DataIsComplete();
            }
        }

        public string Email
        {
            get { return _email; }
            set
            {
                SetProperty(ref _email, value);
                DataIsComplete();
            }
        }

        public bool SelectedMale
        {
            get { return _selectedMale; }
            set { SetProperty(ref _selectedMale, value); }
        }

        public bool SelectedFemale
        {
            get { return _selectedFemale; }
            set { SetProperty(ref _selectedFemale, value); }
        }

        /// <summary>
        /// Only DataIsComplete assigns this in this class.
        /// </summary>
        public bool IsDataComplete
        {
            get { return _isDataComplete; }
            set { SetProperty(ref _isDataComplete, value); }
        }
        #region -- Commands --
        /// <summary>
        /// Each read of this expression-bodied property builds a new Command. Taps are dropped
        /// while TaskNotifier.IsRunning is set, and the flag is cleared only after the save
        /// returns, including after its alerts.
        /// </summary>
        public ICommand GotoNextSignupStepCommand => new Command(async () =>
        {
            if(TaskNotifier.IsRunning)
            {
                return;
            }
            StatusText = string.Empty;
            TaskNotifier.IsRunning = true;
            await ExecuteSavePersonalInfoAsync();
            TaskNotifier.IsRunning = false;
        });

        /// <summary>
        /// Passes true to pick male; SelectFemaleCommand relies on the parameter's default of
        /// false.
        /// </summary>
        public ICommand SelectMaleCommand => new Command(async () =>
        {
            if(TaskNotifier.IsRunning)
            {
                return;
            }
            StatusText = string.Empty;
            TaskNotifier.IsRunning = true;
            await ExecuteSelectSexAsync(true);
            TaskNotifier.IsRunning = false;
        });

        public ICommand SelectFemaleCommand => new Command(async () =>
        {
            if(TaskNotifier.IsRunning)
            {
                return;
            }
            StatusText = string.Empty;
            TaskNotifier.IsRunning = true;
            await ExecuteSelectSexAsync();
            TaskNotifier.IsRunning = false;
        });
        #endregion

        #endregion

        #region -- Overrides --
        public async override Task InitializeAsync(object navigationData)
        {            
            // Assigning through the properties rather than the fields runs DataIsComplete, so
            // IsDataComplete starts out false.
            FirstName = string.Empty;
            LastName = string.Empty;
            Email = string.Empty;
            SelectedMale = false;
            SelectedFemale = false;

            // Commands that reach the service before this line runs would find _signupService
            // null.
            _signupService = Locator.Instance.Resolve<ISignupService>();
            var facebookService = Locator.Instance.Resolve<Zalraria.Services.Facebook.IFacebookService>();
            facebookService.TrackEvent("CompletedRegistrationEvent");
            // The base initializer receives null rather than navigationData.
            await base.InitializeAsync(null);
        }
        #endregion

        #region -- Private Helpers --
        /// <summary>
        /// True only when all three text fields hold non-whitespace text and one sex flag is set;
        /// for example, both names filled, an email of "  " and male chosen gives false.
        /// </summary>
        private void DataIsComplete()
        {
            IsDataComplete = !string.IsNullOrWhiteSpace(FirstName) && !string.IsNullOrWhiteSpace(LastName)
                && !string.IsNullOrWhiteSpace(Email) && (SelectedMale || SelectedFemale);
        }

        private async Task ExecuteSavePersonalInfoAsync()
        {
            // The command does not read IsDataComplete, so the same completeness rule is checked
            // here before any request.
            if (string.IsNullOrWhiteSpace(FirstName) || string.IsNullOrWhiteSpace(LastName)
                || string.IsNullOrWhiteSpace(Email) || (!SelectedMale && !SelectedFemale))
            {
                await DialogService.ShowAlertAsync("Debes ingresar todos los datos solicitados.", "Tus datos", "OK");
                return;
            }

            // The format is checked on the device before any request.
            if (!EmailHelper.HasEmailFormat(Email, @"^(?("")(""[^""]+?""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z]_*)@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9]{2,17}))$"))
            {
                await DialogService.ShowAlertAsync("El email ingresado tiene un formato inválido.", "Tus datos", "OK");
                return;
            }

            // Declared outside the try so the catch block can serialize it; it is still null if
            // the failure happens before it is built.
            SignupData signupData = null;

            try
            {                
                StatusText = "Guardando info...";

                // When the base class's CanExecuteRide returns false, the method stops without an
                // alert and StatusText keeps the value set above.
                bool canExecute = await CanExecuteRide();

                if (!canExecute)
                {
                    return;
                }

                // Sex is sent as "M" when SelectedMale is true and "F" otherwise, which after the
                // checks above means SelectedFemale is set.
                PersonalInfo PersonalInfo = new PersonalInfo()
                {
                    FirstName = FirstName,
                    LastName = LastName,
                    Email = Email,
                    Sex = SelectedMale ? "M" : "F"
                };

                // The mobile number and country code come from UserEssentialInfo.PersonalData,
                // which the phone-number step fills after a verified code for a new or basic
                // registration.
                signupData = new SignupData()
                {
                    MobileValidation = new MobileValidationInfo()
                    {
                        MobileNumber = Zalraria.Models.Signup.UserEssentialInfo.PersonalData.MobileNumber,
                        CountryCode = Zalraria.Models.Signup.UserEssentialInfo.PersonalData.CountryCode
                    },
                    PersonalInfo = PersonalInfo
                };

                FirebaseAnalyticsService.TrackSignUp();

                ResponseCreateAccount responseAccount = await _signupService.CreateAccount(signupData);

                if (responseAccount.Success)
                {
                    // The response's personal info is replaced with the values sent, so
                    // UpdateEssentialSettings stores what the user typed.
                    responseAccount.SignupData.PersonalInfo = PersonalInfo;
                    Helpers.Signup.SignupHelper.UpdateEssentialSettings(responseAccount.SignupData);
                    // "datos" is the step key handed to the base class's completeness check.
                    await CheckSignupCompleteness("datos");
                }
                else
                {
                    await DialogService.ShowAlertAsync(responseAccount.ErrorMessage, "Tus datos", "OK");
                }

            }
            catch (Exception exception)
            {
                System.Console.WriteLine(exception);

                // Logging runs on a discarded background task so the error alert below is not
                // delayed by the report upload; exceptions inside that task are not observed here.
                _ = Task.Run(async () =>
                {
                    LoggerService.Trace("SignupBasicData", new LoggerData
                    {
                        Level = "info",
                        Type = "manual",
                        CustomData = new List<string>
                        {
                            JsonConvert.SerializeObject(signupData)
                        }
                    });
                    await LoggerService.SendReport(exception, "SignupBasicDataVieModel", "CreateAccount");
                });
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
            }
        }

        private async Task ExecuteSelectSexAsync(bool male = false)
        {
            if (male)
            {
                SelectedFemale = false;
                SelectedMale = true;
            }
            else
            {
                SelectedFemale = true;
                SelectedMale = false;
            }
            // Needed because the sex setters do not call DataIsComplete themselves.
            DataIsComplete();
        }
        
        #endregion
    }
}
