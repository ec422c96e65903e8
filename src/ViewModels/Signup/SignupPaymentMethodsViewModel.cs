/*
 * Lets the user choose how to add a payment method during signup, or skip the step. The two
 * membership texts are fixed in the constructor from
 * AppSettings.ShouldRemoveProMembershipReferences. The card and cash commands navigate to
 * SignupCardPaymentViewModel or SignupOxxoPayViewModel, passing this view model as navigation
 * data. Those pages complete the step themselves. Skipping records a skip event and moves to the
 * next step without marking this one complete.
 */
using Zalraria.Helpers;
using Zalraria.Helpers.Signup;
using Zalraria.ViewModels.Base;
using Zalraria.ViewModels.Signup;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Signup
{
    public class SignupPaymentMethodsViewModel : BaseViewModel
    {
        private string _membershipDetailOne, _membershipDetailTwo;

        public SignupPaymentMethodsViewModel()
            : base()
        {
            // The texts are chosen once here; a later change to the setting does not update them
            // unless the properties are set again.
            MembershipDetailOne = AppSettings.ShouldRemoveProMembershipReferences 
                ? "Tu primer viaje de 20 minutos va por nuestra cuenta"
                : "Tu primera mensualidad del Plan Pro va por nuestra cuenta, cancela cuando quieras";

            MembershipDetailTwo = AppSettings.ShouldRemoveProMembershipReferences
                ? "Sólo pagas tus viajes, cancela cuando quieras"
                : "Sólo pagas tus viajes desde $1 el minuto";
        }

        #region [ Properties ]

        public string MembershipDetailOne
        {
            get => _membershipDetailOne;
            set => SetProperty(ref _membershipDetailOne, value);
        }

        public string MembershipDetailTwo
        {
            get => _membershipDetailTwo;
            set => SetProperty(ref _membershipDetailTwo, value);
        }

        #endregion

        #region [ Commands ]

        /// <summary>
        /// All four commands share the TaskNotifier.IsRunning guard, so while one runs the others
        /// ignore taps. A new Command is created on each get.
        /// </summary>
        public ICommand CardPaymentCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (TaskNotifier.IsRunning)
                    {
                        return;
                    }

                    StatusText = string.Empty;

                    TaskNotifier.IsRunning = true;
                    await ExecuteCardPaymentAsync();
                    TaskNotifier.IsRunning = false;
                });
            }
        }

        public ICommand OxxoPayCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (TaskNotifier.IsRunning)
                    {
                        return;
                    }

                    StatusText = string.Empty;

                    TaskNotifier.IsRunning = true;
                    await ExecuteOxxoPayAsync();
                    TaskNotifier.IsRunning = false;

                });
            }
        }

        public ICommand PaypalCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (TaskNotifier.IsRunning)
                    {
                        return;
                    }

                    StatusText = string.Empty;

                    TaskNotifier.IsRunning = true;
                    await ExecutePaypalAsync();
                    TaskNotifier.IsRunning = false;

                });
            }
        }

        public ICommand SkipStepCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (TaskNotifier.IsRunning)
                    {
                        return;
                    }

                    StatusText = string.Empty;

                    TaskNotifier.IsRunning = true;
                    await ExecuteSkipStepAsync();
                    TaskNotifier.IsRunning = false;

                });
            }
        }

        #endregion

        #region [ Overrides ]

        public override Task InitializeAsync(object navigationData)
        {
            return base.InitializeAsync(navigationData);
        }

        #endregion

        #region [ Methods ]
        /// <summary>
        /// Nothing is marked or tracked here; the card page completes the step once the card is
        /// saved.
        /// </summary>
        private async Task ExecuteCardPaymentAsync()
        {
             await NavigationService.NavigateToAsync<SignupCardPaymentViewModel>(this);
        }

        private async Task ExecuteOxxoPayAsync()
        {
            await NavigationService.NavigateToAsync<SignupOxxoPayViewModel>(this);
        }

        private async Task ExecutePaypalAsync()
        {
           var canExecute = await CanExecuteRide();

            if (canExecute)
            {
                await DialogService.ShowAlertAsync("Aquí se desplegará el paypal.", "¡Ups!", "OK");
            }
        }

        /// <summary>
        /// Unlike the payment paths, this calls NavigateToNextSignupStepAsync directly instead of
        /// CheckSignupCompleteness. As a result, the step is not marked complete and no back-stack
        /// entry is removed. A false CanExecuteRide stops the skip with no message.
        /// </summary>
        private async Task ExecuteSkipStepAsync()
        {
            // Validations
            try
            {
                var canExecute = await CanExecuteRide();

                if (!canExecute)
                {
                    return;
                }
                FirebaseAnalyticsService.TrackSignUpSkip("forma_pago");
                await SignupHelper.NavigateToNextSignupStepAsync("forma_pago");
            }
            catch (Exception ex)
            {
                // Errors from the check, the tracking or the navigation show a generic alert and
                // are reported.
                Console.WriteLine(ex);
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "Forma de pago", "OK");
                await LoggerService.SendReport(ex);
            }
        }
        #endregion
    }
}
