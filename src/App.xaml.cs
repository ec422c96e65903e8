/*
 * Bootstraps the Xamarin.Forms app. The static constructor resets settings flags, names the
 * Akavache cache, starts version tracking and builds the service locator before any instance
 * exists. The instance constructor then registers the Syncfusion license, loads the XAML and
 * starts navigation. Lifecycle overrides log start and sleep, and sleep also flushes the caches.
 */
using System;
using System.Linq;
using System.Reactive;
using Zalraria.Services.Authentication;
using Zalraria.ViewModels.Base;
using Zalraria.Services.Navigation;
using Zalraria.ViewModels;
using Xamarin.Forms;
using Akavache;
using System.Threading.Tasks;
using Zalraria.Helpers;
using Zalraria.Services.Logger;
using System.Reactive.Linq;
using Syncfusion.Licensing;

namespace Zalraria
{
    public partial class App : Application
    {
        static App()
        {
            // This runs once, before the first App instance, so Locator is built before the
            // constructor resolves services.
            BuildDependencies();
        }

        public App()
        {
            SyncfusionLicenseProvider.RegisterLicense("SYNCFUSION_LICENSE_KEY");

            InitializeComponent();

            // The returned task is not awaited, so the constructor returns before navigation
            // finishes initializing.
            InitNavigation();
        }

        public static void BuildDependencies()
        {
            AppSettings.UseFakeServices = false;
            AppSettings.AppGlobalSettingsConfigured = false;
            AppSettings.UserSettingsConfigured = false;

            // This is set before any cache is touched, so the caches are stored under this name.
            BlobCache.ApplicationName = "ZalrariaCache";
            Xamarin.Essentials.VersionTracking.Track();
            Locator.Instance.Build();
        }

        Task InitNavigation()
        {
            INavigationService navService = Locator.Instance.Resolve<INavigationService>();
            return navService.InitializeAsync();
        }

        protected override void OnStart()
        {
            Locator.Instance.Resolve<ILoggerService>().TraceAndDebug("App start ++++++++++",
                    new LoggerData()
                    {
                        Level = "debug",
                        Type = "navigation"
                    });

        }

        protected override void OnSleep()
        {

            try
            {
                Locator.Instance.Resolve<ILoggerService>().TraceAndDebug("App sleep ++++++++++",
                     new LoggerData()
                     {
                         Level = "debug",
                         Type = "navigation"
                     });
                // All four cache flushes are merged and mapped to Unit, and Observable.Wait blocks
                // until every flush completes, so pending writes are persisted before suspension.
                // If a flush fails, Wait rethrows that error.
                Observable.Wait(Observable.Select(Observable.Merge(new[] { BlobCache.LocalMachine, BlobCache.Secure, BlobCache.UserAccount, BlobCache.InMemory }.Select(x => { return x.Flush(); })), _ => {
                    return Unit.Default;
                }));
            }catch(Exception ex)
            {
                // Logging or flush failures are only printed, so OnSleep itself never throws.
                Console.WriteLine(ex);
            }
        }
    }
}
