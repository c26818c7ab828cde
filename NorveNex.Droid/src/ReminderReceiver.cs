using System.Linq;
using Android.App;
using Android.Content;
using AndroidX.Core.App;
using NorveNex.Droid.Services;

namespace NorveNex.Droid
{
    /// <summary>
    /// Receives the reminder alarms LocalNotificationService sets. With the app on screen the reminder goes to it at
    /// once (App.LocalNotificationOpenedApp); otherwise it is posted as a notification, and tapping that opens the app
    /// with the same reminder (MainActivity hands it to the same method).
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new[] { "com.gardador.norvenex.REMINDER" }, Categories = new[] { Intent.CategoryDefault })]
    public class ReminderReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var reminderIDs = intent.GetStringArrayExtra("ReminderIDs")?.ToList();
            var snoozeID = intent.GetStringExtra("SnoozeID");

            if (App.IsInForeground)
            {
                App.LocalNotificationOpenedApp(reminderIDs, snoozeID);
                return;
            }

            int notificationID = intent.GetIntExtra("NotificationID", NotificationsService.ReminderNotificationId);
            var open = new Intent(context, typeof(MainActivity));
            open.PutExtra("ReminderIDs", intent.GetStringArrayExtra("ReminderIDs"));
            open.PutExtra("SnoozeID", snoozeID);
            var notification = new NotificationCompat.Builder(context, NotificationsService.ReminderChannelId)
                .SetContentTitle(intent.GetStringExtra("ReminderTitle"))
                .SetContentText(intent.GetStringExtra("ReminderBody"))
                .SetSmallIcon(Android.Resource.Drawable.IcPopupReminder)
                .SetPriority(NotificationCompat.PriorityHigh)
                .SetContentIntent(PendingIntent.GetActivity(context, notificationID, open, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable))
                .SetAutoCancel(true)
                .Build();
            NotificationManager.FromContext(context).Notify(notificationID, notification);
        }
    }
}
