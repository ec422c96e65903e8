// Stands in for the Android head's MainActivity (src/Droid/MainActivity.cs): starts the app as its
// OnCreate/OnStart/OnResume do, in the same order, on the UI loop, and sends it to sleep as
// OnPause/OnStop do. One app per process (App's static constructor builds the container once).
using System;
using Acr.UserDialogs;
using Mindscape.Raygun4Net;
using Xamarin.Forms;
using Zalraria.Platform.Services;
using Zalraria.Services.DeviceInfo;
using Zalraria.ViewModels.Base;

namespace Zalraria.Platform
{
    public static class AppHost
    {
        public static UiLoop Loop { get; private set; }
        public static Screen Screen { get; private set; }
        public static Driver Driver { get; private set; }
        public static App App { get; private set; }

        /// <summary>
        /// Starts the app (serverUrl, when given, points it at the server stand-in through
        /// ZALRARIA_SERVER) and returns the driver once the first screen has settled.
        /// </summary>
        public static Driver Start(string serverUrl = null)
        {
            if (App != null) throw new InvalidOperationException("Ya hay una app en este proceso.");
            if (!string.IsNullOrEmpty(serverUrl)) Environment.SetEnvironmentVariable("ZALRARIA_SERVER", serverUrl);
            Loop = new UiLoop();
            Loop.Invoke(() =>
            {
                // OnCreate
                AppSettings.ViewActiveName = string.Empty;
                FormsPlatform.Init(Loop);
                Screen = new Screen(Loop);
                if (UserDialogs.Instance is ConsoleUserDialogs dialogs) dialogs.Output = null; // the screen shows them
                RegisterPlatformDependencies();
                App = new App();
                Application.Current = App;
                Screen.Load(App);
                RaygunClient.Current.ApplicationVersion = Locator.Instance.Resolve<IDeviceInfoService>().UnifiedAppVersionFormat;
                // OnStart, then OnResume
                App.SendStart();
                AppSettings.AppEnterInForegroundOnlyAndroid = true;
            });
            Driver = new Driver(Loop, Screen);
            Loop.WaitIdle();
            return Driver;
        }

        static void RegisterPlatformDependencies()
        {
            Locator.Instance.Register<Zalraria.Services.Notification.INotificationService, NotificationService>();
            Locator.Instance.Register<Zalraria.Services.DeviceInfo.IDeviceInfoService, DeviceInfoService>();
            Locator.Instance.Register<Zalraria.Services.ImageCompressor.IImageCompressor, ImageCompressor>();
            Locator.Instance.Register<Zalraria.Services.PhoneDialer.IPhoneDialerService, PhoneDialerService>();
            Locator.Instance.Register<Zalraria.Services.Facebook.IFacebookService, FacebookService>();
            Locator.Instance.RegisterInstance<Zalraria.Services.Firebase.IFirebaseAnalyticsService, FirebaseAnalyticsService>();
        }

        /// <summary>OnPause and OnStop: the app goes to the background and gets OnSleep.</summary>
        public static void Sleep()
        {
            if (App == null) return;
            Loop.Invoke(() =>
            {
                AppSettings.AppEnterInForegroundOnlyAndroid = false;
                App.SendSleep();
            });
            Loop.WaitIdle();
        }
    }
}
