/*
 * Keeps the stored push token current when Firebase reports a new one.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Gms.Extensions;
using Android.Util;
using Firebase.Messaging;
using NorveNex.Models.Device;
using Xamarin.Forms;

namespace NorveNex.Droid.Services
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class CustomInstanceIDService : FirebaseMessagingService
    {
        // Prefers the token fetched from FirebaseMessaging; if that fetch or the save throws, the
        // token passed to this callback is stored instead.
        public override async void OnNewToken(string newToken)
        {
            try
            {
                await SetFirebaseToken();
            }
            catch (Exception)
            {
                NotificationServiceToken.SetCurrentToken(newToken);
            }
        }

        public static async Task SetFirebaseToken()
        {
            var firebasetoken = await FirebaseMessaging.Instance.GetToken();
            // A null token is stored as null.
            NotificationServiceToken.SetCurrentToken(firebasetoken?.ToString());
        }
    }
}
