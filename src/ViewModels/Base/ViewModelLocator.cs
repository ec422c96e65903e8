/*
 * Sets up Autofac dependency injection for the app. Locator wraps one ContainerBuilder and the
 * container built from it: callers may add registrations through the Register methods, then Build
 * adds the app's fixed service and view-model registrations and builds the container that Resolve
 * uses. ViewModelLocator exposes a few view models as properties that resolve through the shared
 * Locator.Instance on every read. Build must run before any Resolve. AppSettings.UseFakeServices,
 * read during Build, chooses between fake and real implementations of several services.
 */
using System;
using Autofac;
using Zalraria.Services.Authentication;
using Zalraria.Services.Connectivity;
using Zalraria.Services.Dialog;
using Zalraria.Services.Ecometrics;
using Zalraria.Services.Feedback;
using Zalraria.Services.Firebase;
using Zalraria.Services.GoogleMaps;
using Zalraria.Services.Logger;
using Zalraria.Services.MapFeatures;
using Zalraria.Services.Mapbox;
using Zalraria.Services.Navigation;
using Zalraria.Services.Location;
using Zalraria.Services.Notification;
using Zalraria.Services.Request;
using Zalraria.Services.Profile;
using Zalraria.Services.Ride;
using Zalraria.Services.Signup;
using Zalraria.Services.ScooterController;
using Zalraria.Services.Spreedly;
using Zalraria.Services.Popup;
using Zalraria.Services;
using Zalraria.ViewModels.Promotions;
using Zalraria.ViewModels.Onboarding.Popup;
using VMOnboarding = Zalraria.ViewModels.Onboarding;
using VMSignup = Zalraria.ViewModels.Signup;
using VMMenu = Zalraria.ViewModels.Menu;

namespace Zalraria.ViewModels.Base
{
    /// <summary>
    /// Each property resolves anew on every read. The four view models registered with
    /// SingleInstance come back as the same object each time, while SignupProgressBarViewModel and
    /// SyraRioChatViewModel produce a new instance per read.
    /// </summary>
    public class ViewModelLocator
    {
        public FloatingMessageBarViewModel FloatingMessageBarViewModel => Locator.Instance.Resolve<FloatingMessageBarViewModel>();
        public MainMapViewModel MainMapViewModel => Locator.Instance.Resolve<MainMapViewModel>();
        public BookingViewModel BookingViewModel => Locator.Instance.Resolve<BookingViewModel>();
        public RideViewModel RideViewModel => Locator.Instance.Resolve<RideViewModel>();
        public VMOnboarding.SignupProgressBarViewModel SignupProgressBarViewModel => Locator.Instance.Resolve<VMOnboarding.SignupProgressBarViewModel>();
        public SyraRioChatViewModel SyraRioChatViewModel => Locator.Instance.Resolve<SyraRioChatViewModel>();
    }

    /// <summary>
    /// Holder of the app-wide container. Instance is the shared object, though the public
    /// constructor lets other instances be created with their own builder.
    /// </summary>
    public class Locator
    {
        #region Fields
        
        /// <summary>
        /// Null until Build runs, so Resolve calls made before then throw NullReferenceException.
        /// </summary>
        private IContainer _container;

        /// <summary>
        /// Collects registrations until Build; Reset replaces it.
        /// </summary>
        private ContainerBuilder _containerBuilder;

        /// <summary>
        /// Created once when the class is first used and shared through Instance.
        /// </summary>
        private static readonly Locator _instance = new Locator();
        
        #endregion

        #region Properties

        public static Locator Instance => _instance;

        #endregion

        #region Methods

        /// <summary>
        /// Each Locator starts with an empty builder and no container.
        /// </summary>
        public Locator()
        {
            _containerBuilder = new ContainerBuilder();
        }

        /// <summary>
        /// Resolution uses whatever container the last Build produced, so registrations added
        /// afterwards stay invisible until Build runs again.
        /// </summary>
        public T Resolve<T>()
        {
            return _container.Resolve<T>();
        }


        /// <summary>
        /// Non-generic form for types known only at runtime; it uses the same container and follows
        /// the same rule as Resolve&lt;T&gt;.
        /// </summary>
        public object Resolve(Type type)
        {
            return _container.Resolve(type);
        }


        /// <summary>
        /// Per-dependency lifetime: each resolve of T creates a new instance, and T can be resolved
        /// only by its own type.
        /// </summary>
        public void Register<T>() where T : class
        {
            _containerBuilder.RegisterType<T>();
        }


        /// <summary>
        /// Same per-resolve lifetime, but the implementation is reachable only through TInterface,
        /// not by its concrete type.
        /// </summary>
        public void Register<TInterface, TImplementation>()
            where TImplementation : TInterface
        {
            _containerBuilder.RegisterType<TImplementation>().As<TInterface>();
        }


        /// <summary>
        /// Registers an existing object as the single shared TInterface. The parameter is object,
        /// so the compiler does not check that it implements TInterface.
        /// </summary>
        public void RegisterInstance<TInterface>(object instance)
        {
            _containerBuilder.RegisterInstance(instance).As<TInterface>().SingleInstance();
        }


        /// <summary>
        /// Despite the name, no instance is passed: the container creates TImplementation when it
        /// is first needed and then shares that one object for every TInterface resolve.
        /// </summary>
        public void RegisterInstance<TInterface, TImplementation>()
            where TImplementation : TInterface
        {
            _containerBuilder.RegisterType<TImplementation>().As<TInterface>().SingleInstance();
        }
        
        /// <summary>
        /// Registrations made through the methods above come first. For a service registered again
        /// below, Autofac resolves the later registration, so Build's own choices win over earlier
        /// ones for the same service.
        /// </summary>
        public void Build()
        {
            #region | Services |
            
            //HTTP Request services
            _containerBuilder.RegisterType<RequestService>().As<IRequestService>().SingleInstance();
            
            //Http request policy for retries and timeouts and so on
            _containerBuilder.RegisterType<Services.Base.PolicyLocator>().As<Polly.Registry.IReadOnlyPolicyRegistry<string>>().SingleInstance();
            
            //Scooter controller services
            _containerBuilder.RegisterType<ScooterControllerService>().As<IScooterControllerService>().SingleInstance();
            // AsSelf makes each ignition service resolvable only by its concrete class, and
            // SingleInstance shares it across all consumers.
            _containerBuilder.RegisterType<IgnitionServiceBLE>().AsSelf().SingleInstance();
            _containerBuilder.RegisterType<IgnitionServiceGPS>().AsSelf().SingleInstance();
            _containerBuilder.RegisterType<IgnitionServiceBLE_GPS>().AsSelf().SingleInstance();
            
            //Rewards service
            _containerBuilder.RegisterType<RewardsService>().As<IRewardsService>().SingleInstance();

            // User Signup services
            if (AppSettings.UseFakeServices)
                _containerBuilder.RegisterType<FakeSignupService>().As<ISignupService>().SingleInstance();
            else
                _containerBuilder.RegisterType<SignupService>().As<ISignupService>().SingleInstance();
            
            //Location Service
            _containerBuilder.RegisterType<LocationService>().As<ILocationService>().SingleInstance();
            
            #endregion

            #region | View models |

            // These view models are shared singletons, so their state survives between resolves.
            _containerBuilder.RegisterType<FloatingMessageBarViewModel>().SingleInstance();
            
            _containerBuilder.RegisterType<MainMapViewModel>().SingleInstance();
            _containerBuilder.RegisterType<BookingViewModel>().SingleInstance();
            _containerBuilder.RegisterType<RideViewModel>().SingleInstance();

            _containerBuilder.RegisterType<ViewModelTaskNotifier>().SingleInstance();
            
            #endregion
            
            #region | Core services |
            
            // Without SingleInstance, Autofac's default is a new object per resolve, so each
            // consumer receives its own dialog, navigation, Mapbox, Spreedly and popup service.
            _containerBuilder.RegisterType<DialogService>().As<IDialogService>();
            _containerBuilder.RegisterType<NavigationService>().As<INavigationService>();
            _containerBuilder.RegisterType<MapboxService>().As<IMapboxService>();
            _containerBuilder.RegisterType<SpreedlyService>().As<ISpreedlyService>();
            _containerBuilder.RegisterType<PopupService>().As<IPopupService>();
            
            #endregion

            #region | API services |

            // UseFakeServices is read only while Build runs; changing it later has no effect until
            // Reset and Build run again.
            if (AppSettings.UseFakeServices)
            {
                _containerBuilder.RegisterType<FakeAuthtenticationService>().As<IAuthenticationService>();
                _containerBuilder.RegisterType<FakeConnectivityService>().As<IConnectivityService>();
                _containerBuilder.RegisterType<FakeMapFeaturesService>().As<IMapFeaturesService>();
                _containerBuilder.RegisterType<FakeProfileService>().As<IProfileService>();
                _containerBuilder.RegisterType<FakeRideService>().As<IRideService>();
                _containerBuilder.RegisterType<FakeEcometricsService>().As<IEcometricsService>();
            }
            else
            {
                _containerBuilder.RegisterType<AuthenticationService>().As<IAuthenticationService>();
                _containerBuilder.RegisterType<ConnectivityService>().As<IConnectivityService>();
                _containerBuilder.RegisterType<MapFeaturesService>().As<IMapFeaturesService>();
                _containerBuilder.RegisterType<ProfileService>().As<IProfileService>();
                _containerBuilder.RegisterType<RideService>().As<IRideService>();
                _containerBuilder.RegisterType<EcometricsService>().As<IEcometricsService>();
            }

            // Logger, Google Maps and feedback services follow the same fake-or-real switch.
            if (AppSettings.UseFakeServices)
            {
                _containerBuilder.RegisterType<FakeLoggerService>().As<ILoggerService>();
                _containerBuilder.RegisterType<FakeGoogleMapsService>().As<IGoogleMapsService>();
                _containerBuilder.RegisterType<FakeFeedbackService>().As<IFeedbackService>();
            }
            else
            {
                _containerBuilder.RegisterType<LoggerService>().As<ILoggerService>();
                _containerBuilder.RegisterType<GoogleMapsService>().As<IGoogleMapsService>();
                _containerBuilder.RegisterType<FeedbackService>().As<IFeedbackService>();
            }
            
            #endregion

            #region | View models |
            
            // Page view models get a new instance on each resolve, so each resolve starts from
            // fresh state.
            _containerBuilder.RegisterType<ExternalWebViewModel>();
            _containerBuilder.RegisterType<ForgotPasswordViewModel>();
            _containerBuilder.RegisterType<LoginViewModel>();
            _containerBuilder.RegisterType<MainViewModel>();
            _containerBuilder.RegisterType<MenuViewModel>();
            _containerBuilder.RegisterType<NotImplementedViewModel>();
            _containerBuilder.RegisterType<OptionsViewModel>();
            _containerBuilder.RegisterType<PhoneVerificationViewModel>();
            _containerBuilder.RegisterType<VMMenu.ProfileViewModel>();
            _containerBuilder.RegisterType<SplashScreenViewModel>();
            _containerBuilder.RegisterType<SyraRioViewModel>();
            _containerBuilder.RegisterType<DescriptionTakePhotoViewModel>();
            _containerBuilder.RegisterType<FinishRideTakePhotoViewModel>();
            _containerBuilder.RegisterType<RideFeedbackExtendedViewModel>();
            _containerBuilder.RegisterType<SyraRioChatViewModel>();
            _containerBuilder.RegisterType<WalkthroughViewModel>();
            _containerBuilder.RegisterType<VMMenu.AddPaymentViewModel>();
            _containerBuilder.RegisterType<VMMenu.EcocashViewModel>();
            _containerBuilder.RegisterType<VMMenu.PaymentsViewModel>();
            _containerBuilder.RegisterType<VMMenu.ProfileViewModel>();
            _containerBuilder.RegisterType<VMMenu.RideDetailViewModel>();
            _containerBuilder.RegisterType<VMMenu.RideListViewModel>();
            _containerBuilder.RegisterType<VMOnboarding.TrainingEventDetailsViewModel>();
            _containerBuilder.RegisterType<VMOnboarding.TrainingPersonalConfirmedViewModel>();
            _containerBuilder.RegisterType<VMOnboarding.TrainingEventsViewModel>();
            _containerBuilder.RegisterType<VMOnboarding.TrainingVideoHubViewModel>();
            _containerBuilder.RegisterType<VMOnboarding.TrainingVideoPlayerViewModel>();
            _containerBuilder.RegisterType<VMOnboarding.CreateAccountViewModel>();
            _containerBuilder.RegisterType<VMOnboarding.AddCardViewModel>();
            _containerBuilder.RegisterType<VMOnboarding.AddIdsViewModel>();
            _containerBuilder.RegisterType<VMOnboarding.TrainingInfoViewModel>();
            _containerBuilder.RegisterType<VMOnboarding.SignupProgressBarViewModel>();
            _containerBuilder.RegisterType<HomeViewModel>();
            
            // Signup View Models
            _containerBuilder.RegisterType<VMSignup.CountriesListViewModel>().SingleInstance();
            // Signup step view models are per-resolve, unlike the shared countries list registered
            // just above.
            _containerBuilder.RegisterType<VMSignup.SignupPhoneNumberViewModel>();
            _containerBuilder.RegisterType<VMSignup.SignupVerificationCodeViewModel>();
            _containerBuilder.RegisterType<VMSignup.SignupBasicDataViewModel>();
            _containerBuilder.RegisterType<VMSignup.SignupBirthdateViewModel>();
            _containerBuilder.RegisterType<VMSignup.SignupPaymentMethodsViewModel>();
            _containerBuilder.RegisterType<VMSignup.SignupCardPaymentViewModel>();
            _containerBuilder.RegisterType<VMSignup.SignupOxxoPayViewModel>();
            _containerBuilder.RegisterType<VMSignup.SignupDriversLicenseViewModel>();
            
            // Popup View Model
            _containerBuilder.RegisterType<PopupPageViewModel>();
            // One shared popup controller, resolvable only by its own type.
            _containerBuilder.RegisterType<MasterPopupController>().AsSelf().SingleInstance();

            #endregion

            #region | Services |
            _containerBuilder.RegisterType<FirebaseService>().As<IFirebaseService>();
            #endregion
            
            #region | Notification Services |
            // Notification services also get a new instance per resolve.
            _containerBuilder.RegisterType<LinkedNotification>().As<ILinkedNotification>();
            _containerBuilder.RegisterType<EventPushNotificationService>().As<IEventPushNotificationService>();
            #endregion
            
            // Promotion view models get a new instance per resolve.
            _containerBuilder.RegisterType<PromocodeViewModel>();
            _containerBuilder.RegisterType<WinEcocashViewModel>();
            _containerBuilder.RegisterType<RewardsViewModel>();

            
            #region | Device services |
            
            _containerBuilder.RegisterType<RewardsViewModel>();

            #endregion

            // Builds the container from all registrations so far; from here on Resolve works.
            _container = _containerBuilder.Build();
        }

        /// <summary>
        /// Swaps in an empty builder without touching _container. Resolve keeps serving the old
        /// container, and registrations must be made again before the next Build, which also
        /// re-adds its fixed set.
        /// </summary>
        public void Reset()
        {
            _containerBuilder = new ContainerBuilder();
        }

        #endregion
    }
}
