using Android.Content;
using Android.Telephony;
using System;
using System.Linq;
using System.Threading.Tasks;
using Zalraria.Services.PhoneDialer;
using Android.Net;
using Android.Content.PM;

namespace Zalraria.Droid.Services
{
    public class PhoneDialerService : IPhoneDialerService
    {
        /// <summary>
        /// A static property, null until assigned; DoCall returns false while it is unset.
        /// </summary>
        public static MainActivity Activity { get; set; }

        public bool DoCall(string number)
        {
            var context = Activity;
            if (context == null)
                return false;

            // ACTION_CALL dials straight away rather than opening the dialer, which needs the
            // CALL_PHONE permission.
            var intent = new Intent(Intent.ActionCall);
            intent.SetData(Android.Net.Uri.Parse("tel:" + number));
            if (IsIntentAvailable(context, intent))
            {
                context.StartActivity(intent);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when any service or activity resolves the intent. If none does, it falls
        /// back to whether the device reports a phone radio at all.
        /// </summary>
        public bool IsIntentAvailable(Context context, Intent intent)
        {
            var packageManager = context.PackageManager;

            var list = packageManager.QueryIntentServices(intent, 0)
                .Union(packageManager.QueryIntentActivities(intent, 0));
            if (list.Any())
                return true;

            var manager = TelephonyManager.FromContext(context);
            return manager.PhoneType != PhoneType.None;
        }

        public Task<bool> OpenWhatsApp(string number)
        {
            var prefilled = string.Empty;
            // When an email is stored, the message text starts with a Spanish greeting that
            // includes it; otherwise the text is empty.
            if(!string.IsNullOrEmpty(AppSettings.Email))
            {
                prefilled = $"Hola, mi correo es {AppSettings.Email} - ";
            }
            return LaunchAppByUrl($"whatsapp://send?phone={number}&text={prefilled}");
        }

        public Task<bool> LaunchAppByUrl(string url)
        {
            bool launched = false;
            try
            {
                var uri = Android.Net.Uri.Parse(url);
                var intent = new Intent(Intent.ActionView, uri);
                Activity.StartActivity(intent);

                launched = true;
            }
            catch (ActivityNotFoundException)
            {
                // An unhandled URL scheme throws ActivityNotFoundException, which becomes a false
                // result.
                launched = false;
            }

            return Task.FromResult(launched);
        }
    }
}
