/*
 * Maps view model types to page types and moves the app between pages, modals and popups. Every
 * navigation call looks up the page type in _mappings, creates a fresh page with Activator and
 * binds the view model resolved from Locator. It places the page according to what
 * Application.Current.MainPage is at that moment: a MainView with a Detail stack, a
 * CustomNavigationPage, or something else. Only then does it await the view model's
 * InitializeAsync with the caller's parameter. Popups take a separate path that builds their
 * content from an IPopupStruct and pushes them through Rg.Plugins.Popup. Page views are reported
 * to Raygun, and any Raygun failure is swallowed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;
using Zalraria.ViewModels;
using Zalraria.ViewModels.Onboarding;
using Zalraria.Views;
using Zalraria.Views.Onboarding;
using Zalraria.Views.Onboarding.Popup;
using Zalraria.ViewModels.Onboarding.Popup;
using Zalraria.Services.Popup;
using Zalraria.Helpers;
using Zalraria.ViewModels.Base;
using Mindscape.Raygun4Net;
using Xamarin.Essentials;

namespace Zalraria.Services.Navigation
{
    public class NavigationService : INavigationService
    {
        /// <summary>
        /// Set while PopModalAsync is awaiting a pop. A call arriving meanwhile returns at once
        /// without popping, so two quick calls close one modal, not two.
        /// </summary>
        bool _isClosing;

        /// <summary>
        /// View model type to page type, filled once by the constructor. Any view model navigated
        /// to needs an entry here, or GetPageTypeForViewModel throws.
        /// </summary>
        protected readonly Dictionary<Type, Type> _mappings;
        /// <summary>
        /// The view model must derive from BaseViewModel. It is initialized here, before
        /// NavigateToPopupAsync attaches any content or button to the page.
        /// </summary>
        async Task<Page> CreatePopupPage(Type type, object parameter) {
            var page = CreateAndBindPage(type, parameter);
            await (page.BindingContext as BaseViewModel).InitializeAsync(parameter);
            return page;
        }
        /// <summary>
        /// TViewModel must map to a PopupPage. The view model is initialized with a null parameter,
        /// the content view is chosen from the concrete IPopupStruct type, an optional action
        /// button is appended, and the page is pushed on the popup stack. The passed popupStruct is
        /// changed in place: its Action, and each image's Action for an image list, may be replaced
        /// by wrapping commands.
        /// </summary>
        public async Task NavigateToPopupAsync<TViewModel>(IPopupStruct popupStruct, bool animate) where TViewModel : BaseViewModel
        {
            var newPage = await CreatePopupPage(typeof(TViewModel), null);

            switch (newPage)
            {
                case PopupPage p:
                    var viewModel = p.BindingContext as PopupPageViewModel;
                    viewModel.HasButtonClose = popupStruct.HasButtonClose;
                    // Chosen from the popupStruct type below and added to the popup before any
                    // button.
                    View contentPopup = null;
                    // Cleared only for a PopupImage whose IsVisibleAction is false. Every other
                    // kind gets a button whenever Action is set.
                    var hasDefaultButton = true;
                    // For an image list each image keeps its own tap action. The image's Action is
                    // replaced by a command that sets the view model's Action to that image's
                    // action and then runs ActionCommand.
                    if (popupStruct is PopupImageList)
                    {
                        contentPopup = new ImageListPopupView { BindingContext = popupStruct };
                        //Accion que ejecuta todos los popups, cuando tenemos una Lista de Imagenes
                        ((PopupImageList)popupStruct).Images.All(imagePopup =>
                        {
                            // All is used only to visit each image; the lambda always returns
                            // true, so no image is skipped. Images without an Action are left as
                            // they are.
                            if (imagePopup.Action != null)
                            {
                                // The original action is captured before the property is
                                // overwritten. Reading imagePopup.Action inside the command would
                                // find the wrapper itself.
                                var imageAction = imagePopup.Action;
                                imagePopup.Action = new Command(arg =>
                                {
                                    viewModel.Action = imageAction;
                                    viewModel.ActionCommand.Execute(arg);
                                });
                            }
                            return true;
                        });
                    }
                    if (popupStruct is PopupMessage)
                    {
                        contentPopup = new MessagePopupView { BindingContext = popupStruct };
                    }
                    if (popupStruct is PopupView)
                    {
                        // A PopupView supplies its own ready-made View, which is added as it is,
                        // without setting a binding context.
                        contentPopup = ((PopupView)popupStruct).View;
                    }
                    if (popupStruct is PopupImage)
                    {
                        contentPopup = new ImagePopupView { BindingContext = popupStruct };
                        // When IsVisibleAction is false, no default button is added below. Instead
                        // popupStruct.Action is rerouted through ActionCommand so the image itself
                        // triggers the action. This also runs when Action is null, so the
                        // action-button check below sees a non-null Action but skips the button
                        // because hasDefaultButton is false.
                        hasDefaultButton = ((PopupImage)popupStruct).IsVisibleAction;
                        if (!hasDefaultButton)
                        {
                            if (popupStruct.Action != null) 
                            {
                                viewModel.Action = popupStruct.Action;
                            }
                            popupStruct.Action = viewModel.ActionCommand;
                        }
                    }
                    // The content is added to the page before the button, so the button follows
                    // it.
                    var popup = p as PopupPageView;
                    
                    // ActionOnClose is copied only when set, so a null leaves the view model's
                    // current value in place.
                    if (popupStruct.ActionOnClose != null)
                    {
                        viewModel.ActionOnClose = popupStruct.ActionOnClose;
                    }
                    popup.AddView(contentPopup);
                    // For example, a PopupMessage with Action set gets a centered, 150-wide,
                    // white-on-PacificBlue button showing ActionText and bound to ActionCommand.
                    // The color is read from the application resources under the key PacificBlue.
                    if (popupStruct.Action != null && hasDefaultButton)
                    {
                        viewModel.Action = popupStruct.Action;
                        var button = new Button
                        {
                            Command = viewModel.ActionCommand,
                            Text = popupStruct.ActionText,
                            TextColor = Color.White,
                            BackgroundColor = (Color)Application.Current.Resources["PacificBlue"],
                            WidthRequest = 150,
                            HorizontalOptions = LayoutOptions.Center
                        };
                        popup.AddView(button);
                    }

                    // The page goes on the Rg.Plugins.Popup stack, not the Xamarin.Forms modal
                    // stack, so PopPopupAsync closes it rather than PopModalAsync.
                    await PopupNavigation.Instance.PushAsync(popup,animate);
                    break;
                default:
                    // A mapped page that isn't a PopupPage reaches this point after its view model
                    // has already been initialized.
                    throw new ArgumentException($"The type ${typeof(TViewModel)} its not a PopupPage type");
            }
        }

        public async Task PopPopupAsync() {
            await PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// The four NavigateToModalAsync overloads pass the view model type to
        /// InternalNavigateToModalAsync, with a null parameter where none is given.
        /// </summary>
        public Task NavigateToModalAsync<TViewModel>() where TViewModel : BaseViewModel
        {
            return InternalNavigateToModalAsync(typeof(TViewModel), null);
        }

        public Task NavigateToModalAsync<TViewModel>(object parameter) where TViewModel : BaseViewModel
        {
            return InternalNavigateToModalAsync(typeof(TViewModel), parameter);
        }

        public Task NavigateToModalAsync(Type viewModelType)
        {
            return InternalNavigateToModalAsync(viewModelType, null);
        }

        public Task NavigateToModalAsync(Type viewModelType, object parameter)
        {
            return InternalNavigateToModalAsync(viewModelType, parameter);
        }

        public async Task PopModalAsync()
        {
            // The flag is cleared once the pop completes or fails.
            if (!_isClosing) {
                _isClosing = true;
                try {
                    // Under a MainView, the modal is popped from the Detail page's navigation, and
                    // only when its ModalStack is non-empty. Any other non-null MainPage is popped
                    // directly, and a null MainPage does nothing.
                    if (CurrentApplication.MainPage is MainView) {
                        var mainPage = CurrentApplication.MainPage as MainView;
                        if (mainPage.Detail.Navigation.ModalStack.Count > 0)
                            await mainPage.Detail.Navigation.PopModalAsync();
                    }
                    else if (CurrentApplication.MainPage != null) {
                        await CurrentApplication.MainPage.Navigation.PopModalAsync();

                    }
                }
                finally {
                    _isClosing = false;
                }
            }
        }

        /// <summary>
        /// Pushes the page as a modal wrapped in a new CustomNavigationPage, then initializes its
        /// view model with the parameter.
        /// </summary>
        async Task InternalNavigateToModalAsync(Type viewModelType, object parameter)
        {
            Page page = CreateAndBindPage(viewModelType, parameter);

            var mainPage = CurrentApplication.MainPage as MainView;
            var navigationPage = mainPage?.Detail as CustomNavigationPage;
            // Under a MainView whose Detail is a CustomNavigationPage, the push is skipped when
            // the current page already has the same page type, and the menu is closed either way.
            // The page is tracked only when the push happens.
            if (navigationPage != null)
            {
                var currentPage = navigationPage.CurrentPage;
                if (currentPage.GetType() != page.GetType())
                {
                    TrackPage(viewModelType);
                    await navigationPage.Navigation.PushModalAsync(
                        new CustomNavigationPage(page));
                    
                }

                mainPage.IsPresented = false;
            }
            else
            {
                // Otherwise the MainPage itself must be a CustomNavigationPage. With any other
                // MainPage nothing is pushed, and this branch never tracks the page.
                navigationPage = CurrentApplication.MainPage as CustomNavigationPage;
                if (navigationPage != null)
                {
                    await navigationPage.Navigation.PushModalAsync(new CustomNavigationPage(page));
                }
            }

            // Runs after the push, and also when no push took place, so a skipped duplicate still
            // initializes the view model bound to the unused page.
            await (page.BindingContext as BaseViewModel).InitializeAsync(parameter);
        }

        /// <summary>
        /// Read on every access, so each method sees the MainPage as it is at that moment,
        /// including changes made by earlier navigation.
        /// </summary>
        protected Application CurrentApplication
        {
            get { return Application.Current; }
        }

        /// <summary>
        /// The mapping table is filled before any navigation can run, since every navigation path
        /// starts with a lookup in it.
        /// </summary>
        public NavigationService()
        {
            _mappings = new Dictionary<Type, Type>();

            CreatePageViewModelMappings();
        }

        /// <summary>
        /// VersionTracking.Track records the current app version and build through
        /// Xamarin.Essentials. Then MainViewModel maps to MainView, which InternalNavigateToAsync
        /// installs as the root page.
        /// </summary>
        public async Task InitializeAsync()
        {
            VersionTracking.Track();
            await NavigateToAsync<MainViewModel>();
        }

        public Task NavigateToAsync<TViewModel>() where TViewModel : BaseViewModel
        {
            return InternalNavigateToAsync(typeof(TViewModel), null);
        }

        public Task NavigateToAsync<TViewModel>(object parameter) where TViewModel : BaseViewModel
        {
            return InternalNavigateToAsync(typeof(TViewModel), parameter);
        }

        public Task NavigateToAsync(Type viewModelType)
        {
            return InternalNavigateToAsync(viewModelType, null);
        }

        public Task NavigateToAsync(Type viewModelType, object parameter)
        {
            return InternalNavigateToAsync(viewModelType, parameter);
        }

        /// <summary>
        /// Pops one page from whichever stack is active: the MainView Detail's, the root
        /// CustomNavigationPage's, or the MainPage's own navigation.
        /// </summary>
        public async Task NavigateBackAsync()
        {

            if (CurrentApplication.MainPage is MainView)
            {
                var mainPage = CurrentApplication.MainPage as MainView;
                await mainPage.Detail.Navigation.PopAsync();
            }
            else if (CurrentApplication.MainPage is CustomNavigationPage)
            {
                var navigationPage = CurrentApplication.MainPage as CustomNavigationPage;
                if (navigationPage != null) await navigationPage.PopAsync();
            }
            else if (CurrentApplication.MainPage != null)
            {
                await CurrentApplication.MainPage.Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Removes the page just below the top, so the next back navigation skips it; for example,
        /// a stack A, B, C becomes A, C. The MainView Detail and a root CustomNavigationPage are
        /// checked independently, and a stack of one page is left alone.
        /// </summary>
        public virtual Task RemoveLastFromBackStackAsync()
        {
            var mainPage = CurrentApplication.MainPage as MainView;

            if (mainPage != null)
            {
                // With a null Detail, the null-conditional makes the comparison false, so nothing
                // is removed.
                if (mainPage.Detail?.Navigation.NavigationStack.Count > 1)
                    mainPage.Detail.Navigation.RemovePage(
                        mainPage.Detail.Navigation.NavigationStack[mainPage.Detail.Navigation.NavigationStack.Count - 2]);
            }

            var navigationPage = CurrentApplication.MainPage as CustomNavigationPage;
            if (navigationPage != null)
                if (navigationPage.Navigation.NavigationStack.Count > 1)
                    navigationPage.Navigation.RemovePage(
                        navigationPage.Navigation.NavigationStack[
                            navigationPage.Navigation.NavigationStack.Count - 2]);

            // All the work above is synchronous, so an already completed task is returned.
            return Task.FromResult(true);
        }

        protected virtual async Task InternalNavigateToAsync(Type viewModelType, object parameter)
        {
            var raygun = RaygunClient.Current;
            // Any Raygun failure here is caught and ignored, so reporting does not stop
            // navigation.
            try
            {
                raygun.SendPulseTimingEvent(RaygunPulseEventType.PageView, "NotImplementedView", 0);
            }
            catch (System.Exception)
            {}
            // SyraRioChatViewModel is never shown. Navigating to it only closes the MainView
            // menu, so MainPage must be a MainView here.
            var hasNotImplementedView = (viewModelType == typeof(SyraRioChatViewModel));
            if (hasNotImplementedView)
            {
                var mainPage = CurrentApplication.MainPage as MainView;
                mainPage.IsPresented = false;
                return;
            }
           
            Page page = CreateAndBindPage(viewModelType, parameter);
           
            // A HomeView becomes the new root inside a fresh CustomNavigationPage with a white
            // bar, which replaces the previous MainPage and its stacks. A MainView replaces the
            // root directly.
            if (page is HomeView)
            {
                var navigationPage = new CustomNavigationPage(page);
                navigationPage.BarBackgroundColor = Color.White;
                navigationPage.BarTextColor = Color.FromHex("#003e56");
                CurrentApplication.MainPage = navigationPage;
            }
            else if (page is MainView)
            {
                CurrentApplication.MainPage = page;
            }
            else if (CurrentApplication.MainPage is MainView)
            {
                // With a MainView root, the page is pushed on the Detail stack unless the top page
                // already has the same type. If Detail isn't a CustomNavigationPage, the page
                // becomes a new Detail instead. The menu is then closed.
                var mainPage = CurrentApplication.MainPage as MainView;
                var navigationPage = mainPage.Detail as CustomNavigationPage;
                if (navigationPage != null)
                {
                    var currentPage = navigationPage.CurrentPage;
                    if (currentPage.GetType() != page.GetType())
                    {
                        await navigationPage.PushAsync(page);
                    }
                }
                else
                {
                    navigationPage = new CustomNavigationPage(page);
                    mainPage.Detail = navigationPage;
                }

                mainPage.IsPresented = false;
            }
            else
            {
                // For any other root, the page is pushed onto it if it is a CustomNavigationPage;
                // otherwise the root is replaced by a new one holding the page.
                var navigationPage = CurrentApplication.MainPage as CustomNavigationPage;
                if (navigationPage != null)
                {
                    await navigationPage.PushAsync(page);
                }
                else
                {
                    CurrentApplication.MainPage = new CustomNavigationPage(page);
                }
            }

            // Every branch reaching here tracks and initializes the page, including when a
            // same-type push was skipped.
            TrackPage(viewModelType);

            await (page.BindingContext as BaseViewModel).InitializeAsync(parameter);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unmapped view model type instead of returning null.
        /// </summary>
        protected Type GetPageTypeForViewModel(Type viewModelType)
        {
            if (!_mappings.ContainsKey(viewModelType))
            {
                throw new KeyNotFoundException($"No hay elemento ${viewModelType} en los mapeos de navegación.");
            }

            return _mappings[viewModelType];
        }

        /// <summary>
        /// Every call builds a new page through its public parameterless constructor and binds the
        /// view model that Locator resolves for the type. The mapped type must be a Page and the
        /// resolved object a BaseViewModel for callers to use them.
        /// </summary>
        protected Page CreateAndBindPage(Type viewModelType, object parameter)
        {
            Type pageType = GetPageTypeForViewModel(viewModelType);
            if (pageType == null)
            {
                throw new Exception($"Mapping type for {viewModelType} is not a page");
            }

            Page page = Activator.CreateInstance(pageType) as Page;
            BaseViewModel viewModel = Locator.Instance.Resolve(viewModelType) as BaseViewModel;
            page.BindingContext = viewModel;

            return page;
        }

        /// <summary>
        /// Type.ToString gives the page type's full name, namespace included, and that name labels
        /// the Raygun page-view event. An unmapped type throws from the lookup before the try, and
        /// Raygun errors are ignored.
        /// </summary>
        protected void TrackPage(Type viewModelType)
        {
            var raygun = RaygunClient.Current;
            var pageType = GetPageTypeForViewModel(viewModelType);
            if (pageType != null)
            {
                try
                {
                    raygun.SendPulseTimingEvent(RaygunPulseEventType.PageView, pageType.ToString(), 0);
                }
                catch (System.Exception)
                {}
            }
        }

        /// <summary>
        /// Each view model type may appear only once, since Dictionary.Add throws ArgumentException
        /// on a duplicate key and the constructor would then fail. A new screen needs its pair
        /// added here before anything navigates to it.
        /// </summary>
        private void CreatePageViewModelMappings()
        {
            _mappings.Add(typeof(ExternalWebViewModel), typeof(ExternalWebView));
            _mappings.Add(typeof(ForgotPasswordViewModel), typeof(ForgotPasswordView));
            _mappings.Add(typeof(LoginViewModel), typeof(LoginView));
            _mappings.Add(typeof(MainViewModel), typeof(MainView));
            _mappings.Add(typeof(MainMapViewModel), typeof(MainMapView));
            _mappings.Add(typeof(OptionsViewModel), typeof(OptionsView));
            _mappings.Add(typeof(PhoneVerificationViewModel), typeof(PhoneVerificationView));
            _mappings.Add(typeof(SplashScreenViewModel), typeof(SplashScreenView));
            _mappings.Add(typeof(SyraRioViewModel), typeof(SyraRioView));
            _mappings.Add(typeof(RideFeedbackExtendedViewModel), typeof(RideFeedbackExtendedView));
            _mappings.Add(typeof(DescriptionTakePhotoViewModel), typeof(DescriptionTakePhotoView));
            _mappings.Add(typeof(FinishRideTakePhotoViewModel), typeof(FinishRideTakePhotoView));
            // Mapped even though InternalNavigateToAsync returns before creating a page for this
            // view model.
            _mappings.Add(typeof(SyraRioChatViewModel), typeof(SyraRioChatView));
            _mappings.Add(typeof(WalkthroughViewModel), typeof(WalkthroughView));
            _mappings.Add(typeof(NotImplementedViewModel), typeof(NotImplementedView));

            _mappings.Add(typeof(Zalraria.ViewModels.Menu.AddPaymentViewModel), typeof(Zalraria.Views.Menu.AddPaymentView));
            _mappings.Add(typeof(Zalraria.ViewModels.Menu.EcocashViewModel), typeof(Zalraria.Views.Menu.EcocashView));
            _mappings.Add(typeof(Zalraria.ViewModels.Menu.PaymentsViewModel), typeof(Zalraria.Views.Menu.PaymentsView));
            _mappings.Add(typeof(Zalraria.ViewModels.Menu.ProfileViewModel), typeof(Zalraria.Views.Menu.ProfileView));
            _mappings.Add(typeof(Zalraria.ViewModels.Menu.RideListViewModel), typeof(Zalraria.Views.Menu.RideListView));
            _mappings.Add(typeof(Zalraria.ViewModels.Menu.RideDetailViewModel), typeof(Zalraria.Views.Menu.RideDetailsView));

            _mappings.Add(typeof(TrainingEventDetailsViewModel), typeof(TrainingEventDetailsView));
            _mappings.Add(typeof(TrainingPersonalConfirmedViewModel), typeof(TrainingPersonalConfirmedView));
            _mappings.Add(typeof(TrainingEventsViewModel), typeof(TrainingEventsView));
            _mappings.Add(typeof(TrainingVideoHubViewModel), typeof(TrainingVideoHubView));
            _mappings.Add(typeof(TrainingVideoPlayerViewModel), typeof(TrainingVideoPlayerView));
            _mappings.Add(typeof(HomeViewModel), typeof(HomeView));
            _mappings.Add(typeof(Zalraria.ViewModels.Signup.CountriesListViewModel), typeof(Zalraria.Views.Signup.CountriesListView));
            _mappings.Add(typeof(Zalraria.ViewModels.Signup.SignupVerificationCodeViewModel), typeof(Zalraria.Views.Signup.SignupVerificationCodeView));
            _mappings.Add(typeof(Zalraria.ViewModels.Signup.SignupPhoneNumberViewModel), typeof(Zalraria.Views.SignupPhoneNumberView));
            _mappings.Add(typeof(Zalraria.ViewModels.Signup.SignupBasicDataViewModel), typeof(Zalraria.Views.SignupBasicDataView));
            _mappings.Add(typeof(Zalraria.ViewModels.Signup.SignupBirthdateViewModel), typeof(Zalraria.Views.SignupBirthdateView));
            _mappings.Add(typeof(Zalraria.ViewModels.Signup.SignupPaymentMethodsViewModel), typeof(Zalraria.Views.SignupPaymentMethodsView));
            _mappings.Add(typeof(Zalraria.ViewModels.Signup.SignupCardPaymentViewModel), typeof(Zalraria.Views.SignupCardPaymentView));
            _mappings.Add(typeof(Zalraria.ViewModels.Signup.SignupOxxoPayViewModel), typeof(Zalraria.Views.SignupOxxoPayView));
            _mappings.Add(typeof(Zalraria.ViewModels.Signup.SignupDriversLicenseViewModel), typeof(SignupDriversLicenseView));

            // NavigateToPopupAsync casts the page it creates to PopupPageView and fills it with
            // the popup's content.
            _mappings.Add(typeof(PopupPageViewModel), typeof(PopupPageView));
            _mappings.Add(typeof(Zalraria.ViewModels.Promotions.PromocodeViewModel), typeof(Zalraria.Views.Promotions.PromocodeView));
            _mappings.Add(typeof(Zalraria.ViewModels.Promotions.WinEcocashViewModel), typeof(Zalraria.Views.Promotions.WinEcocashView));
            _mappings.Add(typeof(Zalraria.ViewModels.RewardsViewModel), typeof(Zalraria.Views.RewardsView));
            _mappings.Add(typeof(CreateAccountViewModel), typeof(CreateAccountView));
            _mappings.Add(typeof(AddCardViewModel), typeof(AddCardView));
            _mappings.Add(typeof(AddIdsViewModel), typeof(AddIdsView));
            _mappings.Add(typeof(TrainingInfoViewModel), typeof(TrainingInfoView));
        }
    }
}
