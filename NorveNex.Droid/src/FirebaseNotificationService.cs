/*
 * Receives each Firebase Cloud Messaging message and hands it to NewMessageNotification.Show. If
 * the message has an AppFeature data key, it passes true, that key's value and the notification's
 * title and body; otherwise it passes false and nulls.
 */
using Android.App;
using Android.Util;
using Firebase.Messaging;
using Serilog;
using NorveNex.Models.Device;

namespace NorveNex.Droid
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseNotificationService : FirebaseMessagingService
    {

        public override void OnMessageReceived(RemoteMessage message)
        {
            if (message.Data.ContainsKey("AppFeature"))
            {
                // GetNotification() returns null for data-only messages, so title and body are
                // then null.
                Models.Messaging.NewMessageNotification.Show(true, message.Data["AppFeature"], message.GetNotification()?.Title, message.GetNotification()?.Body);
            }
            else
            {
                Models.Messaging.NewMessageNotification.Show(false, null, null, null);
            }
        }
    }
}
