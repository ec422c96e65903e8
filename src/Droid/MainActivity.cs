/*
 * Runs the Xamarin.Forms app as its Android activity and passes lifecycle and system callbacks on
 * to shared code. OnCreate sets up crash reporting, the UI libraries and the locator registrations
 * before loading App, and the later lifecycle methods keep the AppSettings foreground flags
 * current. Links kept by OnNewIntent are read in OnResume, and messages from shared code drive the
 * file chooser, keyboard hiding and bar translucency.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.OS;
using Android.Runtime;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using CarouselView.FormsPlugin.Android;
using Zalraria.APIClients;
using Zalraria.APIClients.ConduceAPI;
using Zalraria.APIClients.UsersAPI;
using Zalraria.Droid.Helpers;
using Zalraria.Droid.Renderers;
using Zalraria.Droid.Services;
using Zalraria.Droid.Services.Facebook;
using Zalraria.Droid.Services.Firebase;
using Zalraria.Droid.Services.ImageCompressor;
using Zalraria.Helpers;
using Zalraria.Models;
using Zalraria.Models.Enums;
using Zalraria.Services.DeviceInfo;
using Zalraria.ViewModels;
using Zalraria.ViewModels.Base;
using Zalraria.Views;
using FFImageLoading.Forms.Platform;
using Java.Interop;
using Java.Lang;
using Mindscape.Raygun4Net;
using Rg.Plugins.Popup;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Zalraria.Droid
{
    /// <summary>
    /// SingleTask keeps one instance, so a zalraria link opened while the app runs reaches
    /// OnNewIntent rather than starting a new activity.
    /// </summary>
    [Activity(Label = "Zalraria", Icon = "@drawable/ic_launcher",
		  Theme = "@style/MyTheme",
		  ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
		  LaunchMode = LaunchMode.SingleTask)]
	[IntentFilter(new[] { "android.intent.action.VIEW" }, DataScheme = "zalraria", Categories = new[]
	  {
		  "android.intent.category.DEFAULT",
		  "android.intent.category.BROWSABLE"
	  })]
	public class MainActivity : FormsAppCompatActivity
	{
		// Pending file chooser callback, answered and then cleared in OnActivityResult; null when
		// no request is waiting.
		public IValueCallback mUploadMessage;
		// Request code that pairs the chooser launch with its result in OnActivityResult.
		public const int FILECHOOSER_RESULTCODE = 12;
		protected override void OnCreate(Bundle savedInstanceState)
        {
			// Set to empty rather than null because OnResume and OnPause call Equals on it.
			AppSettings.ViewActiveName = string.Empty;
			// Set before base.OnCreate, which is where FormsAppCompatActivity reads these layouts.
			ToolbarResource = Resource.Layout.Toolbar;
			TabLayoutResource = Resource.Layout.Tabs;
			base.OnCreate(savedInstanceState);

			PhoneDialerService.Activity = this;

            //Configurando raygun
            RaygunClient.Initialize("YOUR_RAYGUN_API_KEY")
               .AttachCrashReporting()
               .AttachPulse(this);

			RaygunClient.Current.SendingMessage += RaygunClient_SendingMessage;

			// Library setup and service registration come before LoadApplication so that App is
			// created with them already in place.
			CachedImageRenderer.Init(true);
			Popup.Init(this, savedInstanceState);
			Forms.Init(this, savedInstanceState);
			CarouselViewRenderer.Init();
			Acr.UserDialogs.UserDialogs.Init(this);
			Xamarin.FormsGoogleMaps.Init(this, savedInstanceState);
			Xamarin.FormsGoogleMapsBindings.Init();
			Xamarin.Essentials.Platform.Init(this, savedInstanceState);
			InitMessageCenterSubscriptions();
			RegisterPlatformDependencies();
			AnimationViewRenderer.Init();
			LoadApplication(new App());
			CheckForGooglePlayServices();

			//Setear version de la app para push de raygun
			RaygunClient.Current.ApplicationVersion = Locator.Instance.Resolve<IDeviceInfoService>().UnifiedAppVersionFormat;
		}

        // OnRestart runs only when a stopped activity returns, so TriggerOnViewResuming is raised
        // on returns to the foreground but not on first launch.
        protected override void OnRestart()
        {
			base.OnRestart();
			AppSettings.AppEnterInForegroundOnlyAndroid = true;
			AppSettings.TriggerOnViewResuming = true;
		}

		protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);
			// Lets CheckUrlInformation in the following OnResume read the newly delivered link
			// instead of the one that launched the activity.
			Intent = intent;
		}

		protected override void OnResume()
		{ 
			base.OnResume();
			CheckUrlInformation();
			AppSettings.AppEnterInForegroundOnlyAndroid = true;

			// Paired with the unsubscribes in OnPause, so these messages are handled only while
			// the activity is in the foreground.
			MessagingCenter.Subscribe<IValueCallback>(this, "OnShowFileChooser", StartFileChooserActivity);
            MessagingCenter.Subscribe<string>(this, "hidekeyboard", HideKeyboard);

			// If the active object is not a FinishRideTakePhotoView, the as cast yields null and
			// nothing is called.
			if (AppSettings.ViewActiveName.Equals("FinishRideTakePhotoView"))
            {
				var currentPage = AppSettings.ViewActiveObject as FinishRideTakePhotoView;
				currentPage?.Resume();
            }
		}

        protected override void OnPause()
        {
			AppSettings.AppEnterInForegroundOnlyAndroid = false;

			MessagingCenter.Unsubscribe<IValueCallback>(this, "OnShowFileChooser");
			MessagingCenter.Unsubscribe<string>(this, "hidekeyboard");

			if (AppSettings.ViewActiveName.Equals("FinishRideTakePhotoView"))
			{
				var currentPage = AppSettings.ViewActiveObject as FinishRideTakePhotoView;
				currentPage?.Pause();
			}
			
			base.OnPause();
		}

        protected override void OnStop()
        {
			base.OnStop();
			AppSettings.AppEnterInForegroundOnlyAndroid = false;
        }

        // The payload is ignored; the keyboard is hidden only if a view has focus, but the decor
        // view's focus is always cleared.
        private void HideKeyboard(string obj)
        {
            InputMethodManager inputMethodManager = (InputMethodManager)GetSystemService(InputMethodService);
            if (CurrentFocus != null)
                inputMethodManager.HideSoftInputFromWindow(CurrentFocus.WindowToken, HideSoftInputFlags.None);

            Window.DecorView.ClearFocus();
        }

        // Stores the callback, then opens a system chooser over a GET_CONTENT intent for openable
        // content of any MIME type.
        private void StartFileChooserActivity(IValueCallback uploadMessageCallback)
        {
			try
            {
				mUploadMessage = uploadMessageCallback;
				var i = new Intent(Intent.ActionGetContent);
				i.AddCategory(Intent.CategoryOpenable);
				i.SetType("*/*");
				var chooserIntent = new Intent(Intent.ActionChooser);
				chooserIntent.PutExtra(Intent.ExtraIntent, i);
				StartActivityForResult(chooserIntent, FILECHOOSER_RESULTCODE);
			}
			catch (System.Exception)
            {
				
            }
        }

        // Drops reports whose error message contains the case-sensitive text grpc failed: a
        // message of Status: grpc failed is not sent, while GRPC FAILED still is.
        private static void RaygunClient_SendingMessage(object sender, RaygunSendingMessageEventArgs e)
        {
			if (e.Message.Details.Error.Message.Contains("grpc failed"))
            {
				e.Cancel = true;
            }
        }

        // Acts only on the chooser's request code while a callback is pending. Null data, as on
        // cancel, passes null to the callback; otherwise it gets a one-URI array. Clearing the
        // callback afterwards makes any repeat result with the same code get ignored.
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
			if (requestCode == FILECHOOSER_RESULTCODE && mUploadMessage != null)
			{
				Locator.Instance.Resolve<MainMapViewModel>().ShowSyraRioChatView = true;
				Android.Net.Uri[] result = null;
				if (data != null && data.DataString != null)
				{
					result = new Android.Net.Uri[] { Android.Net.Uri.Parse(data.DataString) };
				}
				mUploadMessage.OnReceiveValue(result);
				mUploadMessage = null;
			}

			base.OnActivityResult(requestCode, resultCode, data);
		}

		// Forwards to both Plugin.Permissions and Xamarin.Essentials so requests made through
		// either library complete.
		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
		{
			Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}
  
        // Subscribed once for the activity's lifetime, unlike the OnResume subscriptions; the bool
        // chooses translucent or opaque.
        private void InitMessageCenterSubscriptions()
        {
			Xamarin.Forms.MessagingCenter.Instance.Subscribe<StatusBarHelper, bool>(this, "TranslucentStatusChange", this.OnTranslucentStatusRequest);
			Xamarin.Forms.MessagingCenter.Instance.Subscribe<StatusBarHelper, bool>(this, "TranslucentNavigationChange", this.OnTranslucentNavigationRequest);
		}

		private void OnTranslucentStatusRequest(StatusBarHelper helper, bool makeTranslucent)
		{
			MakeStatusBarTranslucent(makeTranslucent);
		}

		private void MakeStatusBarTranslucent(bool makeTranslucent)
		{
			// Below API level 21 the request does nothing.
			if ((int)global::Android.OS.Build.VERSION.SdkInt >= 21)
			{
				if (makeTranslucent)
				{
					this.Window.DecorView.SetFitsSystemWindows(true);
					this.SetStatusBarColor(Android.Graphics.Color.Transparent);
					this.Window.DecorView.SystemUiVisibility = (Android.Views.StatusBarVisibility)1280;
					this.Window.SetSoftInputMode(Android.Views.SoftInput.AdjustPan);
				}
				else
				{
					this.Window.DecorView.SetFitsSystemWindows(false);

					using (var value = new Android.Util.TypedValue())
					{
						// The opaque colour comes from colorPrimaryDark; if that attribute does
						// not resolve, the status bar keeps its current colour.
						if (this.Theme.ResolveAttribute(Resource.Attribute.colorPrimaryDark, value, true))
						{
							var statusBarColor = new Android.Graphics.Color(value.Data);
							this.SetStatusBarColor(statusBarColor);
						}
					}

					this.Window.DecorView.SystemUiVisibility = (Android.Views.StatusBarVisibility)0;
					this.Window.SetSoftInputMode(Android.Views.SoftInput.AdjustResize);
				}
			}
		}

		public void OnTranslucentNavigationRequest(StatusBarHelper helper, bool makeTranslucent)
		{
			MakeTraslucentNavigation(makeTranslucent);
		}
		private void MakeTraslucentNavigation(bool makeTranslucent)
		{
			if (makeTranslucent)
				this.Window.AddFlags(Android.Views.WindowManagerFlags.TranslucentNavigation);
			else
				this.Window.ClearFlags(Android.Views.WindowManagerFlags.TranslucentNavigation);

		}
        
        // SetupMockServices also calls this after resetting the locator, so it must register every
        // platform implementation.
        private void RegisterPlatformDependencies()
        {
			Locator.Instance.Register<Zalraria.Services.Notification.INotificationService, NotificationService>();
			Locator.Instance.Register<Zalraria.Services.DeviceInfo.IDeviceInfoService, DeviceInfoService>();
			Locator.Instance.Register<Zalraria.Services.ImageCompressor.IImageCompressor, ImageCompressor>();
			Locator.Instance.Register<Zalraria.Services.PhoneDialer.IPhoneDialerService, PhoneDialerService>();
			Locator.Instance.Register<Zalraria.Services.Facebook.IFacebookService, FacebookService>();
			Locator.Instance.RegisterInstance<Zalraria.Services.Firebase.IFirebaseAnalyticsService, FirebaseAnalyticsService>();
		}

		#region override BackPress
		public override void OnBackPressed()
        {
			base.OnBackPressed();
		}
		#endregion

		// Shows a long toast and returns false when Play Services is unavailable: the system's
		// error text if the user can resolve it, otherwise a fixed message.
		public bool CheckForGooglePlayServices()
		{
			var resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
			if (resultCode != ConnectionResult.Success)
			{
				if(GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
					Toast.MakeText(this, GoogleApiAvailability.Instance.GetErrorString(resultCode), ToastLength.Long).Show();
				else
					Toast.MakeText(this, "Este dispositivo no soporta Google Play Services", ToastLength.Long).Show();

				return false;
			}

			return true;
		}

        public void CheckUrlInformation()
        {
            if (this.Intent.Data != null && this.Intent.Data.PathSegments != null)
			{
				var collectionUrlData = this.Intent.Data.PathSegments;
				if (collectionUrlData != null && !string.IsNullOrEmpty(AppSettings.AccessToken)  
					&& collectionUrlData.Count > 0 && !string.IsNullOrEmpty(collectionUrlData[0]))
                {
					AppSettings.NotificationReceivedType = "NotificationLinkedView";
					AppSettings.NotificationReceivedViewModel = collectionUrlData[0];
					// Clearing the data stops the link from being handled again on the next
					// resume; without a token the data stays and is retried on a later resume.
					this.Intent.SetData(null);
                }
			}
		}

        // Export exposes this method to Java under this name.
        [Export("SetupMockServices")]
        public void SetupMockServices(string value)
		{
			// After Reset, the platform services are registered again before Build so that the
			// rebuilt locator contains them.
			AppSettings.UseFakeServices = true;
			Locator.Instance.Reset();

			RegisterPlatformDependencies();

			Locator.Instance.Build();
		}
	}
}
