/*
 * Shows the user's profile and lets the user edit it, with SaveOrEditCommand switching between
 * entering edit mode and saving. A snapshot of the user, taken after each load or save, is
 * compared with the edited User, so the profile update is sent only when something differs. Typing
 * into either password field while editing sets IsChangingPassword. That flag makes the save
 * validate and submit the new password before the profile update.
 */
using Zalraria.Models;
using Zalraria.Services.Logger;
using Zalraria.Services.Request.Exceptions;
using Zalraria.ViewModels.Base;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Menu
{
    public class ProfileViewModel : MenuOptionsBaseViewModel
    {
        #region Fields

        string _toolbarIcon;
        User _user;
        #endregion

        #region Properties

        /// <summary>
        /// Cached user - Used to compare before submitting
        /// changes to server
        /// </summary>
        /// <value>The cached user.</value>
        User _cachedUser { get; set; }
        /// <summary>
        /// Toolbars the icon.
        /// </summary>
        /// <value>The toolbar icon.</value>
        public string ToolbarIcon
        {
            get => _toolbarIcon;
            set => SetProperty(ref _toolbarIcon, value);
        }
        /// <summary>
        /// The user.
        /// </summary>
        /// <value>The user.</value>
        public User User
        {
            get => _user;
            set => SetProperty(ref _user, value);
        }
        /// <summary>
        /// A boolean to determine if model is 
        /// in edit mode
        /// </summary>
        /// <value><c>true</c> if edit mode; otherwise, <c>false</c>.</value>
        public bool EditMode
        {
            get => _editMode;
            set => SetProperty(ref _editMode, value);
        }

        bool _editMode;

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        public string Password
        {
            get => _password;
            set
            {
                SetProperty(ref _password, value);
                // Recomputed after the new value is stored, so the flag reflects both fields as
                // they now stand.
                TogglePasswordFields();
            }
        }

        string _password;
        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        public string Password2
        {
            get => _password2;
            set
            {
                SetProperty(ref _password2, value);
                TogglePasswordFields();
            }
        }
        string _password2;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is 
        /// changing password.
        /// </summary>
        /// <value><c>true</c> if this instance is changing password; otherwise, <c>false</c>.</value>
        public bool IsChangingPassword
        {
            get => _isChangingPassword;
            set => SetProperty(ref _isChangingPassword, value);
        }

        bool _isChangingPassword;

        #endregion

        #region Init
        /// <summary>
        /// Initializes a new instance of the <see cref="T:Zalraria.ViewModels.Menu.ProfileViewModel"/> class.
        /// </summary>
        public ProfileViewModel()
        {
            Title = "Mis Datos";
        }

        /// <summary>
        /// The toolbar icon is set before the onboarding check, so it is in place even when the
        /// method returns early.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            ToolbarIcon = "IcEdit";

            // Onboarding redirection check
            bool ShouldRedirect = await RedirectToOnboarding();
            if (ShouldRedirect) return;

            try
            {
                Title = "Cargando...";
                LoggerService.Trace("Loading user's profile", new LoggerData { Level = "debug", Type = "navigation" });
                User = await ProfileService.GetUserProfile();
                // The snapshot comes from User.Clone(), and SaveProfile compares against it with
                // Equals.
                _cachedUser = User.Clone();
            }
            catch (HttpRequestException httpEx)
            {
                await LoggerService.SendReport(httpEx, new[] { "api-zalraria" });
                await DialogService.ShowAlertAsync(httpEx.Message.ToLower() == "an error occurred while sending the request" ? "No pudimos completar esa petición." : httpEx.Message, "¡Ups!", "OK");
            }
            catch (ServiceAuthenticationException authException)
            {
                Console.Write(authException);
                AppSettings.Clear();
                await NavigationService.NavigateToAsync<HomeViewModel>();
            }
            catch (Exception e)
            {
                await LoggerService.SendReport(e);
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
            }
            finally
            {
                Title = "Mis Datos";
            }
        }
        #endregion

        #region Event Handlers
        public ICommand SaveOrEditCommand => _saveOrEditCommand ?? (_saveOrEditCommand = new Command(async () => await ExecuteSaveOrEditAsync()));
        ICommand _saveOrEditCommand;

        /// <summary>
        /// The first tap enters edit mode and shows the save icon; later taps save, and edit mode
        /// ends only when SaveProfile finishes without a validation alert or an exception.
        /// </summary>
        async Task ExecuteSaveOrEditAsync()
        {
            if (this.EditMode)
            {
                await SaveProfile();
            }
            else
            {
                this.EditMode = true;
                ToolbarIcon = "IcSave";
            }
        }

        async Task SaveProfile()
        {
            if (IsBusy) return;

            try
            {
                Title = "Actualizando...";

                // Password handling runs first; a failed check returns before any profile change
                // is sent, leaving edit mode on, while the finally block still restores the title.
                if (this.IsChangingPassword)
                {
                    // Passes only for a non-null matching pair of at least five characters:
                    // "abc12"/"abc12" passes, "abcd"/"abcd" matches but is too short, and
                    // "abc12"/"abc13" fails the match.
                    if (Password != null && Password.Equals(Password2) && Password.Length >= 5)
                    {
                        await ProfileService.UpdateUserPassword(Password, Password2);
                        DialogService.ShowToast("Contraseña actualizada correctamente.");
                    }
                    else
                    {
                        // The static string.Equals compares a null Password without throwing; a
                        // mismatch is reported before the length rule.
                        if (!string.Equals(Password, Password2))
                        {
                            await DialogService.ShowAlertAsync("Tu nueva contraseña no coincide, asegúrate de introducir la misma en ambos campos.", "¡Ups!", "OK");
                            return;
                        }
                        else
                        {
                            await DialogService.ShowAlertAsync("Tu contraseña no cumple con los requerimientos necesarios. Asegúrate que tenga más de 5 caracteres.", "¡Ups!", "OK");
                            return;
                        }
                    }
                }

                // Uses User.Equals against the snapshot; when they are equal, no update request is
                // made and only edit mode is closed.
                if (!this.User.Equals(_cachedUser))
                {
                    // Replaces User with the server's copy and refreshes _cachedUser from it, so
                    // later comparisons use the last saved values.
                    User = await ProfileService.UpdateUserProfile(this.User);
                    _cachedUser = User.Clone();
                    DialogService.ShowToast("Datos actualizados correctamente");
                    /* Useful for keeping all menu bindables in sync (Username, etc.)
                     * (triggers voew model property refresh) */
                    ForceBindablePropsRefresh();
                }

                // Reached only when no alert returned early and no exception was thrown.
                ToolbarIcon = "IcEdit";
                EditMode = false;
            }
            catch (HttpRequestException httpEx)
            {
                // Unlike InitializeAsync, save errors are not sent to LoggerService, and the HTTP
                // message is shown unchanged.
                await DialogService.ShowAlertAsync(httpEx.Message, "¡Ups!", "OK");
            }
            catch (ServiceAuthenticationException authException)
            {
                Console.Write(authException);
                // A ServiceAuthenticationException clears stored settings and returns to
                // HomeViewModel, as it does during loading.
                AppSettings.Clear();
                await NavigationService.NavigateToAsync<HomeViewModel>();
            }
            catch (Exception)
            {
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
            }
            finally
            {
                Title = "Mis Datos";
                IsBusy = false;
            }
        }

        /// <summary>
        /// The flag is true only in edit mode with at least one password field non-empty; it is
        /// recomputed only from the password setters, not when EditMode changes.
        /// </summary>
        void TogglePasswordFields()
        {
            this.IsChangingPassword = (this.EditMode && (!string.IsNullOrEmpty(Password) || !string.IsNullOrEmpty(Password2))) ? true : false;
        }
        #endregion
    }
}
