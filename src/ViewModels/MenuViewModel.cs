/*
 * Side-menu view model. It decides which entries to show from the sign-in state, signup progress
 * and phone verification, and it backs the commands for logout, support chat, calls, profile,
 * rewards and legal pages. The list is built lazily when the view appears, not in the constructor
 * or in InitializeAsync, which only records whether a token exists. Selecting an entry goes
 * through OnSelectMenuItem, which either logs out or navigates to the entry's view model type.
 * Several commands reach into the MainMapViewModel resolved from Locator, to change its title and
 * chat flag or to dispose its selected map feature on logout.
 */
using Akavache;
using Zalraria.Helpers;
using Zalraria.Helpers.Signup;
using Zalraria.Models;
using Zalraria.Services.Authentication;
using Zalraria.Services.Notification;
using Zalraria.Services.PhoneDialer;
using Zalraria.Services.Popup;
using Zalraria.ViewModels.Base;
using Zalraria.ViewModels.Menu;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using MenuItem = Zalraria.Models.MenuItem;

namespace Zalraria.ViewModels
{
    /// <summary>
    /// Implements the appearing/disappearing hooks so the menu can rebuild and refresh its bound
    /// values each time the view is shown.
    /// </summary>
    public class MenuViewModel : BaseViewModel, IHandleViewAppearing, IHandleViewDisappearing
    {
        private ObservableCollection<MenuItem> _menuItems;
        private IAuthenticationService _authenticationService;
        private IPhoneDialerService _phoneDialerService;
        private IPopupService _popupService;
        /// <summary>
        /// Set once a complete menu (signed-in or guest) has been built; after that, appearing no
        /// longer rebuilds the list.
        /// </summary>
        private bool _menuConfigured;
        /// <summary>
        /// Marks the single-entry menu shown while signup or phone verification is pending, so the
        /// next appearance clears it and builds again.
        /// </summary>
        private bool _menuRegisterInclomplete;
        private bool _isSignedIn;
        private bool _showRewardsInMenu;
        public RewardsCategoryValue _rewardsCategoryValue;

        public MenuViewModel(
            IAuthenticationService authenticationService,
            IPhoneDialerService phoneDialerService,
            IPopupService popupService)
        {
            MenuItems = new ObservableCollection<MenuItem>();
            _authenticationService = authenticationService;
            _phoneDialerService = phoneDialerService;
            _popupService = popupService;
        }

        public bool IsSignedIn
        {
            get { return _isSignedIn; }
            set { SetProperty(ref _isSignedIn, value); }
        }
        public bool ShowRewardsInMenu
        {
            get { return _showRewardsInMenu; }
            set { SetProperty(ref _showRewardsInMenu, value); }
        }
        public ObservableCollection<MenuItem> MenuItems
        {
            get { return _menuItems; }
            // Unlike the other setters, this raises PropertyChanged even when the same collection
            // instance is assigned.
            set { _menuItems = value; OnPropertyChanged("MenuItems"); }
        }
        public RewardsCategoryValue RewardsCategoryValue
        {
            get { return _rewardsCategoryValue; }
            set { SetProperty(ref _rewardsCategoryValue, value); }
        }

        /// <summary>
        /// Combines the version and build reported by VersionTracking; if reading them throws, an
        /// empty string is shown instead.
        /// </summary>
        public string VersionApp
        {
            get
            {
                try
                {
                    return "V" + VersionTracking.CurrentVersion + "-" + VersionTracking.CurrentBuild;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Read from AppSettings on every get, which is why OnViewAppearingAsync raises change
        /// notifications for this property and for AvatarImage.
        /// </summary>
        public string Name { get { return AppSettings.FirstName; } }
        public string AvatarImage
        {
            get
            {
                // Only the exact value "M" selects the male icon; any other value, including null,
                // selects the other one.
                return AppSettings.Sex == "M" ? "IcMan" : "IcWoman";
            }
        }

        /// <summary>
        /// Only records whether a non-empty access token exists. The menu items themselves are
        /// built later, when the view appears.
        /// </summary>
        public override Task InitializeAsync(object navigationData)
        {
            IsSignedIn = !string.IsNullOrEmpty(AppSettings.AccessToken);
            return Task.FromResult(true);
        }

        public System.Windows.Input.ICommand MenuItemSelectedCommand
        {
            get
            {
                // A new Command instance is created on every read of this property.
                return new Command<MenuItem>(OnSelectMenuItem);
            }
        }

        public Task OnViewAppearingAsync(VisualElement view)
        {
            //Should refresh Menu on return from external browser...
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(AvatarImage));
            // Rewards visibility and category are copied from static settings on each appearance,
            // so changes made elsewhere show up when the menu is reopened.
            ShowRewardsInMenu = AppSettings.ActivateRewardsFeature;
            RewardsCategoryValue = Zalraria.Models.Signup.UserEssentialInfo.RewardsCategoryValue;
            // Clearing must happen before the rebuild; otherwise the pending-signup entry would
            // stay alongside the newly added items.
            if (_menuRegisterInclomplete)
            {
                MenuItems.Clear();
            }
            if (!_menuConfigured)
            {
                InitMenuItems();
            }
            return Task.FromResult(true);
        }
        public Task OnViewDisappearingAsync(VisualElement view)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Builds one of three lists: a single signup or verification entry while signed in but
        /// incomplete, five entries once signed in and complete, or three entries for a guest.
        /// Items are appended, so callers must clear the list first to avoid duplicates.
        /// </summary>
        private void InitMenuItems()
        {
            if (IsSignedIn)
            {
                // Signup must be finished and the number verified before the full menu is offered;
                // either gap yields exactly one entry.
                if (!SignupHelper.IsSignupFinished() || !AppSettings.NumberVerified) //At least phone verification is requried
                {
                    if (!SignupHelper.IsSignupFinished())
                        MenuItems.Add(new MenuItem { Title = "Completar registro", MenuItemType = MenuItemType.Home, ViewModelType = SignupHelper.GetNextSignupStepType(), IsEnabled = true });
                    else
                        MenuItems.Add(new MenuItem { Title = "Verifica tu número celular", MenuItemType = MenuItemType.Logout, IsEnabled = true });
                    // Returns without setting _menuConfigured, so each appearance clears this
                    // entry and re-evaluates until both conditions are met.
                    _menuRegisterInclomplete = true;
                    return;
                }
                // The payments title depends on ShouldRemoveProMembershipReferences at build time
                // and is not recomputed later, because the menu is built only once.
                MenuItems.Add(new MenuItem { Title = "Mis viajes", Icon = "ic_rides.png", MenuItemType = MenuItemType.Home, ViewModelType = typeof(Zalraria.ViewModels.Menu.RideListViewModel), IsEnabled = true });
                MenuItems.Add(new MenuItem { Title = (AppSettings.ShouldRemoveProMembershipReferences ? "Pagos y plan" : "Pago"), Icon = "ic_payments.png", MenuItemType = MenuItemType.Home, ViewModelType = typeof(Zalraria.ViewModels.Menu.PaymentsViewModel), IsEnabled = true });
                MenuItems.Add(MenuHelper.GetLearningMenu());
                MenuItems.Add(MenuHelper.GetPromotionsMenu());
                MenuItems.Add(new MenuItem { Title = "Ayuda", Icon = "ic_help.png", MenuItemType = MenuItemType.Home, ViewModelType = typeof(SyraRioChatViewModel), IsEnabled = true });
                _menuConfigured = true;
                _menuRegisterInclomplete = false;
                return;
            }
            // Guest menu: shown whenever no token was present at the last InitializeAsync.
            MenuItems.Add(new MenuItem { Title = "Regresar al inicio", MenuItemType = MenuItemType.Home, ViewModelType = typeof(HomeViewModel), IsEnabled = true });
            MenuItems.Add(MenuHelper.GetLearningMenu());
            MenuItems.Add(MenuHelper.GetLegalMenu());
            _menuConfigured = true;
            _menuRegisterInclomplete = false;
        }

        /// <summary>
        /// async void, so exceptions thrown here are not observed by the Command that invokes it.
        /// Disabled items are ignored.
        /// </summary>
        private async void OnSelectMenuItem(MenuItem item)
        {
            if (item.IsEnabled)
            {
                // Items typed Logout always go through LogoutCommand, whatever their view model
                // type, including the phone-verification entry built above.
                if (item.MenuItemType == MenuItemType.Logout)
                {
                    LogoutCommand.Execute(null);
                    return;
                }
                if (item.ViewModelType != null)
                {
                    // The support chat entry first runs the permission-gated chat setup and then
                    // still navigates to its view model type below.
                    if (item.ViewModelType == typeof(SyraRioChatViewModel))
                    {
                        await OpenSupportChatAsync();
                    }
                    // The item's extra action runs before navigation starts, not after it
                    // completes.
                    if (item.AfterNavigationAction != null)
                    {
                        item.AfterNavigationAction();
                    }
                    // The selected MenuItem itself is passed as navigation data to the target view
                    // model.
                    await NavigationService.NavigateToAsync(item.ViewModelType, item);
                }
            }
        }

        #region LOGOUT

        Command _LogoutCommand;
        /// <summary>
        /// Created lazily on first read and reused afterwards; the other commands in this class
        /// follow the same pattern.
        /// </summary>
        public System.Windows.Input.ICommand LogoutCommand =>
            _LogoutCommand ?? (_LogoutCommand = new Command(async () => await ExecuteLogoutAsync()));

        /// <summary>
        /// Order matters: the map's selected feature is disposed first, then notifications and
        /// stored settings are cleared, the blob cache is flushed, and only after navigating home
        /// is IsSignedIn set to false.
        /// </summary>
        internal async Task ExecuteLogoutAsync()
        {
            var mainMapViewModel = Locator.Instance.Resolve<MainMapViewModel>();
            await mainMapViewModel.DisposeSelectedMapFeatureAsync(false);

            var _notificationService = Locator.Instance.Resolve<INotificationService>();
            _notificationService.ClearNotifications();
            AppSettings.Clear();
            Akavache.BlobCache.LocalMachine.Flush();

            await NavigationService.NavigateToAsync<HomeViewModel>();
            IsSignedIn = false;
        }

        #endregion

        #region Call Insurance

        Command _CallInsuranceCommand;
        public System.Windows.Input.ICommand CallInsuranceCommand =>
            _CallInsuranceCommand ?? (_CallInsuranceCommand = new Command(async () => await ExecuteCallInsuranceAsync()));

        /// <summary>
        /// Picks between two numbers by comparing the current UTC time with a fixed UTC cutoff:
        /// before the cutoff it dials the first number, from then on the second.
        /// </summary>
        async Task ExecuteCallInsuranceAsync()
        {
            var cambio = new DateTime(2019, 4, 7, 17, 0, 0, DateTimeKind.Utc); // utc
            if (DateTime.Compare(DateTime.UtcNow, cambio) < 0)
            {
                await ExecuteCall("018000000000");
                return;
            }
            await ExecuteCall("5500000000");
            return;
        }
        #endregion

        #region Go To Profile

        Command _GoToProfileCommand;
        /// <summary>
        /// Goes straight to the profile page without any busy or connectivity check.
        /// </summary>
        public System.Windows.Input.ICommand GoToProfileCommand =>
            _GoToProfileCommand ?? (_GoToProfileCommand = new Command(async () => await ExecuteGoToProfileAsync()));

        async Task ExecuteGoToProfileAsync()
        {
            await NavigationService.NavigateToAsync<ProfileViewModel>();
        }
        #endregion

        #region GO to Chat 
        /// <summary>
        /// Does not navigate by itself. It switches the map view model into chat mode by setting
        /// its title and flag, and navigation is left to OnSelectMenuItem.
        /// </summary>
        async Task OpenSupportChatAsync()
        {
            // While busy, the chat is not opened; the caller still navigates afterwards.
            if (IsBusy)
                return;

            // Camera is checked before storage, and only the first missing permission is reported
            // before returning.
            var checkCamera = await PermissionsHelper.CheckPermissions(Permission.Camera);
            if (!checkCamera)
            {
                DialogService.ShowToast("Por favor activa el permiso Camera en Configuración para usar Zalraria.", 2500);
                return;
            }

            var checkMedia = await PermissionsHelper.CheckPermissions(Permission.Storage);
            if (!checkMedia)
            {
                DialogService.ShowToast("Por favor activa el permiso Storage en Configuración para usar Zalraria.", 2500);
                return;
            }

            var mainMapViewModel = Locator.Instance.Resolve<MainMapViewModel>();
            mainMapViewModel.Title = "Centro de soporte";
            mainMapViewModel.ShowSyraRioChatView = true;
        }

        #endregion
        /// <summary>
        /// Dials only when the phone permission check passes; otherwise a toast explains why
        /// nothing happened.
        /// </summary>
        async Task ExecuteCall(string number)
        {
            var checkStatus = await PermissionsHelper.CheckPermissions(Permission.Phone);
            if (!checkStatus)
            {
                DialogService.ShowToast("Requerimos tu permiso para realizar llamadas.", 2500);
                return;
            }

            _phoneDialerService.DoCall(number);
        }

        #region Rewards

        Command _OpenRewardsCommand;
        /// <summary>
        /// The command parameter is cast to string, so a non-string parameter throws
        /// InvalidCastException, while null passes through to navigation.
        /// </summary>
        public System.Windows.Input.ICommand OpenRewardsCommand =>
            _OpenRewardsCommand ?? (_OpenRewardsCommand = new Command<object>(async (category) => await ExecuteOpenRewards((string)category)));


        /// <summary>
        /// The category string is handed to RewardsViewModel as its navigation data.
        /// </summary>
        async Task ExecuteOpenRewards(string category)
        {
            await NavigationService.NavigateToAsync<RewardsViewModel>(category);
        }


        Command _OpenWinEcocashCommand;
        /// <summary>
        /// Navigates straight to the promotions page without any permission or connectivity check.
        /// </summary>
        public System.Windows.Input.ICommand OpenWinEcocashCommand =>
            _OpenWinEcocashCommand ?? (_OpenWinEcocashCommand = new Command(async () => await ExecuteOpenWinEcocashCommand()));


        async Task ExecuteOpenWinEcocashCommand()
        {
            await NavigationService.NavigateToAsync<Zalraria.ViewModels.Promotions.WinEcocashViewModel>();
        }

        #endregion

        #region Legal

        Command _OpenLegalCommand;
        public System.Windows.Input.ICommand OpenLegalCommand =>
            _OpenLegalCommand ?? (_OpenLegalCommand = new Command(() => ExecuteOpenLegalCommand()));


        void ExecuteOpenLegalCommand()
        {
            // Reuses OnSelectMenuItem so the legal entry follows the same enabled check and
            // navigation path as a tapped menu item; being async void, it is not awaited.
            OnSelectMenuItem(MenuHelper.GetLegalMenu());
        }
        #endregion

    }
}
