/*
 * Drives the birthdate signup step: the user picks a date in a popup date picker that validates
 * age, then either saves only the birthdate to the signup service or skips the step. The date held
 * in _dateNull is the "nothing chosen" value; while Birthdate equals it the save button is hidden,
 * and both the picker validator and the save path reject it. Setting Birthdate also rewrites
 * BirthdateText as a long date in the es-MX culture and toggles ShowButtonSave. InitializeAsync
 * resolves the signup service and resets the date to that value, and it must run before saving,
 * because _signupService is null until then. The skip path and a successful save both use the
 * "actualizar_perfil" step key.
 */
namespace Zalraria.ViewModels.Signup
{
    using Zalraria.Models.Signup;
    using Zalraria.Services.Logger;
    using Zalraria.Services.Popup;
    using Zalraria.Services.Signup;
    using Zalraria.ViewModels.Base;
    using Zalraria.Views;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class SignupBirthdateViewModel : SignupBaseViewModel
    {
        #region -- Private properties --
        /// <summary>
        /// Used as the popup title, as the alert title, and as BirthdateText until a date is
        /// picked.
        /// </summary>
        private const string TitleModel = "Fecha de nacimiento";
        /// <summary>
        /// Sentinel meaning no birthdate has been chosen; set once in the constructor and compared
        /// by value.
        /// </summary>
        private DateTime _dateNull;
        private ISignupService _signupService;
        private DateTime _birthDate;
        private bool _showButtonSave;
        private string _birthDateText;
        #endregion

        #region -- Constructor --
        public SignupBirthdateViewModel()
        {
            _dateNull = new DateTime(1900, 1, 1);
        }
        #endregion

        #region -- Public Properties --
        public DateTime Birthdate
        {
            get { return _birthDate; }
            set
            {
                // The guard skips formatting and the button update when the same date is assigned
                // again.
                if (_birthDate != value)
                {
                    SetProperty(ref _birthDate, value);
                    // With the es-MX culture, the fifth day of March renders as "05 marzo"
                    // followed by the four-digit year.
                    BirthdateText = _birthDate.ToString("dd MMMM yyyy", new CultureInfo("es-MX"));

                    // Any date other than the sentinel shows the save button, including one the
                    // age rules would reject on save.
                    if (Birthdate.Equals(_dateNull))
                    {
                        ShowButtonSave = false;
                    }
                    else
                    {
                        ShowButtonSave = true;
                    }
                }
            }
        }

        public bool ShowButtonSave
        {
            get { return _showButtonSave; }
            set { SetProperty(ref _showButtonSave, value); }
        }

        public string BirthdateText
        {
            get { return _birthDateText; }
            set { SetProperty(ref _birthDateText, value); }
        }
        #region -- Commands --
        /// <summary>
        /// Each read builds a new Command; IsRunning stays set until DisplayViewPopup completes.
        /// </summary>
        public ICommand SelectBirthdateCommand => new Command(async () =>
        {
            if(TaskNotifier.IsRunning)
            {
                return;
            }
            StatusText = string.Empty;
            TaskNotifier.IsRunning = true;
            await ExecuteSelectBirthdateAsync();
            TaskNotifier.IsRunning = false;
        });

        public ICommand SkipStepCommand => new Command(async () =>
        {
            if(TaskNotifier.IsRunning)
            {
                return;
            }
            StatusText = string.Empty;
            TaskNotifier.IsRunning = true;
            await ExecuteSkipStepAsync();
            TaskNotifier.IsRunning = false;
        });

        public ICommand SaveCommand => new Command(async () =>
        {
            if(TaskNotifier.IsRunning)
            {
                return;
            }
            StatusText = string.Empty;
            TaskNotifier.IsRunning = true;
            await ExecuteSaveBirthdateAsync();
            TaskNotifier.IsRunning = false;
        });
        #endregion

        #endregion

        #region -- Overrides --
        public override Task InitializeAsync(object navigationData)
        {
            _signupService = Locator.Instance.Resolve<ISignupService>();
            // On a fresh instance _birthDate holds default(DateTime), which is not equal to the
            // sentinel, so the setter runs, hides the save button and writes the sentinel date as
            // text.
            Birthdate = _dateNull;
            // Must follow the Birthdate assignment, which would otherwise leave the formatted
            // sentinel date showing instead of the title.
            BirthdateText = TitleModel;
            return base.InitializeAsync(navigationData);
        }
        #endregion

        #region -- Private Helpers --
        private async Task ExecuteSelectBirthdateAsync()
        {
            try
            {
                // A new picker view is built on each tap, so the validation handler is attached to
                // that instance only.
                DatePickerView viewCaptureDate = new DatePickerView();
                viewCaptureDate.Initialize(_dateNull, Birthdate);
                viewCaptureDate.SetTitleView(TitleModel);
                viewCaptureDate.OnValidateCapturedDate += ViewCaptureDate_OnValidateCapturedDate;

                // The picker hands back an object; Convert.ToDateTime turns it into a DateTime,
                // and the Birthdate setter then updates the text and the button.
                viewCaptureDate.GetDateCaptured = new Command((object dateCaptured) =>
                {
                    Birthdate = Convert.ToDateTime(dateCaptured);
                });

                await Locator.Instance.Resolve<IPopupService>().DisplayViewPopup(new PopupView { View = viewCaptureDate, HasButtonClose = true });

            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                // The alert is awaited before the report is sent.
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", TitleModel, "OK");
                await LoggerService.SendReport(exception, null);
            }
        }

        /// <summary>
        /// Starts from invalid, and only the last branch sets DateIsValid true. The checks run in
        /// order, so the sentinel gets its own message even though it would also fail the 65-year
        /// check.
        /// </summary>
        private void ViewCaptureDate_OnValidateCapturedDate(object sender, ValidateCapturedDateEventArgs arguments)
        {
            arguments.DateIsValid = false;

            if (arguments.Date.Equals(_dateNull))
            {
                arguments.InvalidDateMessage = "Debes ingresar tu fecha de nacimiento.";
            }
            else if (arguments.Date.AddYears(18) >= DateTime.Now)
            {
                // Someone turning 18 today passes: the date plus 18 years is today at midnight,
                // which is earlier than DateTime.Now for the rest of the day. A birth date one day
                // later is rejected.
                arguments.InvalidDateMessage = "Debes ser mayor de edad para usar el servicio.";
            }
            else if (DateTime.Today.AddYears(-65) >= arguments.Date)
            {
                // Compares against DateTime.Today: a date exactly 65 years before today, or any
                // earlier date, is rejected, so someone turning 65 today fails.
                arguments.InvalidDateMessage = "Rango de edad inválido.";
            }
            else
            {
                arguments.DateIsValid = true;
            }
        }

        private async Task ExecuteSkipStepAsync()
        {
            try
            {                                
                // When CanExecuteRide returns false, the step is neither tracked nor skipped.
                bool canExecute = await CanExecuteRide();

                if (!canExecute)
                {
                    return;
                }

                // The same "actualizar_perfil" key is used for the skip event, the next-step
                // navigation and the completeness check after a save.
                FirebaseAnalyticsService.TrackSignUpSkip("actualizar_perfil");
                await Helpers.Signup.SignupHelper.NavigateToNextSignupStepAsync("actualizar_perfil");

            }
            catch (Exception exception)
            {
                System.Console.WriteLine(exception);
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", TitleModel, "OK");
                await LoggerService.SendReport(exception, null);
            }
        }

        private async Task ExecuteSaveBirthdateAsync()
        {
            // These checks run on the stored value, independently of the picker's validator.
            if (Birthdate.Equals(_dateNull))
            {
                await DialogService.ShowAlertAsync("Debes ingresar tu fecha de nacimiento.", TitleModel, "OK");
                return;
            }

            if (Birthdate.AddYears(18) >= DateTime.Now)
            {
                await DialogService.ShowAlertAsync("Debes ser mayor de edad para usar el servicio.", TitleModel, "OK");
                return;
            }

            SignupData signupData = null;
            try
            {                
                StatusText = "Guardando fecha...";

                bool canExecute = await CanExecuteRide();

                if (!canExecute)
                {
                    return;
                }

                // Only the birthdate is sent, formatted as year-month-day with a zero-padded month
                // and day.
                signupData = new SignupData
                {
                    PersonalInfo = new PersonalInfo
                    {
                        Birthdate = Birthdate.ToString("yyyy-MM-dd")
                    }
                };

                FirebaseAnalyticsService.TrackAddBirthdate();

                // The response type is shared with account creation; only Success and ErrorMessage
                // are read here.
                ResponseCreateAccount responseAccount = await _signupService.UpdateBirthDate(signupData);

                if (responseAccount.Success)
                {
                    await CheckSignupCompleteness("actualizar_perfil");
                }
                else
                {
                    await DialogService.ShowAlertAsync(responseAccount.ErrorMessage, TitleModel, "OK");
                }

            }
            catch (Exception exception)
            {
                System.Console.WriteLine(exception);
                // Runs detached so the alert is not held back by the report; the serialized
                // signupData is null if the failure came before it was built.
                _ = Task.Run(async () =>
                {
                    LoggerService.Trace("SignupBirthdate", new LoggerData
                    {
                        Level = "info",
                        Type = "manual",
                        CustomData = new List<string>
                        {
                            JsonConvert.SerializeObject(signupData)
                        }
                    });
                    await LoggerService.SendReport(exception, "SignupBirthdateVieModel", "UpdateBirthdate");
                });
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", TitleModel, "OK");
            }
        }
        #endregion
    }
}
