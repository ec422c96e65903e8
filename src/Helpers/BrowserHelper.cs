/*
 * Opens the app's store page in an external browser and returns the launch result; on platforms
 * other than iOS and Android it opens nothing and returns false.
 */
using System.Threading.Tasks;
using Zalraria.Models;
using Zalraria.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Zalraria.Helpers
{
    public static class BrowserHelper
    {
        public static async Task<bool> OpenAppStore(bool forReview = false)
        {
            var uriString = string.Empty;

            // On iOS, forReview adds the write-review action to the store link. Android uses the
            // same link either way.
            if (Device.RuntimePlatform == Device.iOS)
                uriString = forReview ? "itms-apps://itunes.apple.com/app/scooter-app/id0000000000?action=write-review" : "itms-apps://itunes.apple.com/app/scooter-app/id0000000000";
            else if (Device.RuntimePlatform == Device.Android)
                uriString = "https://play.google.com/store/apps/details?id=com.example.scooters";

            if (string.IsNullOrEmpty(uriString))
                return false;

            var options = new BrowserLaunchOptions
            {
                LaunchMode = BrowserLaunchMode.External
            };

            var result = await Browser.OpenAsync(new System.Uri(uriString), options);
            return result;
        }
    }
}
