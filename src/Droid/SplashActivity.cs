/*
 * Launcher activity that stores any notification values from the launching intent in AppSettings
 * and then hands over to MainActivity. On create it copies the intent extras when a non-empty
 * "type" extra is present. On API 21 and later it also makes the status bar transparent. On resume
 * it checks the intent's data URI for a deep link, then starts MainActivity, so both sets of
 * values are already in AppSettings when MainActivity starts. NoHistory keeps this activity off
 * the back stack, and the back button is ignored while it shows.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using Zalraria.Droid;

namespace Zalraria.Droid
{
    [Activity(Theme = "@style/MyTheme.Splash", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            GetIntentExtras();

            // SetStatusBarColor needs API level 21.
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                // Zero clears every system UI visibility flag.
                Window.DecorView.SystemUiVisibility = 0;
                Window.SetStatusBarColor(Android.Graphics.Color.Transparent);
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            CheckUrlInformation();

            InvokeMainActivity();
        }

        private void InvokeMainActivity()
        {
            var intent = new Intent(this, typeof(MainActivity));
            StartActivity(intent);
        }

        /// <summary>
        /// The empty override swallows back presses, so the user cannot leave the splash screen
        /// this way.
        /// </summary>
        public override void OnBackPressed()
        {
        }

        private void GetIntentExtras()
        {
            // Runs only when the "type" extra is non-empty; each missing key is stored as an empty
            // string, so every field is overwritten and no value from an earlier notification is
            // left behind.
            if (Intent.Extras != null && !string.IsNullOrEmpty(Intent.Extras.GetString("type")))
            {
                string type = Intent.Extras.ContainsKey("type") ? Intent.Extras.GetString("type") : "";
                string properties = Intent.Extras.ContainsKey("properties") ? Intent.Extras.GetString("properties") : "";
                string viewModel = Intent.Extras.ContainsKey("viewModel") ? Intent.Extras.GetString("viewModel") : "";
                string webViewTitle = Intent.Extras.ContainsKey("webViewTitle") ? Intent.Extras.GetString("webViewTitle") : "";
                string webViewUrl = Intent.Extras.ContainsKey("webViewUrl") ? Intent.Extras.GetString("webViewUrl") : "";
                string customerJourneyMapId = Intent.Extras.ContainsKey("customerJourneyMapId") ? Intent.Extras.GetString("customerJourneyMapId") : "";

                AppSettings.NotificationReceivedType = type;
                AppSettings.NotificationReceivedPropierties = properties;
                AppSettings.NotificationReceivedViewModel = viewModel;
                AppSettings.NotificationReceivedWebViewTitle = webViewTitle;
                AppSettings.NotificationReceivedWebViewUrl = webViewUrl;
                AppSettings.NotificationReceivedCustomerJourneyMapId = customerJourneyMapId;
            }
        }

        public void CheckUrlInformation()
        {
            // Only the first path segment is used, and only when an access token is stored; for a
            // data URI with the path /orders/12 the view model becomes "orders".
            if (Intent.Data?.PathSegments != null)
            {
                var segments = Intent.Data.PathSegments;

                if (segments != null && !string.IsNullOrEmpty(AppSettings.AccessToken) && segments.Count > 0 && !string.IsNullOrEmpty(segments[0]))
                {
                    AppSettings.NotificationReceivedType = "NotificationLinkedView";
                    AppSettings.NotificationReceivedViewModel = segments[0];
                }
            }
        }
    }
}
