/*
 * Receives the Firebase instance-ID event as an Android service. On each token refresh,
 * OnTokenRefresh reads the current token from FirebaseInstanceId.Instance, writes a debug log
 * entry under the mFirebaseInstanceIdService tag and hands the token to SendRegistrationToServer.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.Support.V4.App;
using Android.Util;
using Firebase.Iid;
using Firebase;
using Zalraria.Helpers;
using Zalraria.APIClients;
using Zalraria.ViewModels.Base;
using Zalraria.APIClients.NotificationAPI;
using Zalraria.Models;
using Zalraria.Services.Firebase;

namespace Zalraria.Droid
{
	[Service]
	[IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
	public class FirebaseService : FirebaseInstanceIdService
	{
		const string TAG = "mFirebaseInstanceIdService";

		public override void OnTokenRefresh()
		{
			var refreshedToken = FirebaseInstanceId.Instance.Token;
			Log.Debug(TAG, "token dispotivo actualizado");
			SendRegistrationToServer(refreshedToken);
		}

		void SendRegistrationToServer(string Token)
		{
		}
	}
}
