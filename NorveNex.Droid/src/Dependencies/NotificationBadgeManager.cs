using Android.App;
using Android.Content;
using AndroidX.Core.App;
using NorveNex.DependencyServices;
using NorveNex.Droid.Services;

namespace NorveNex.Droid.Dependencies
{
    /// <summary>
    /// Android shows an app's badge from its notifications: the number is that of the unread-messages notification,
    /// on the channel that shows badges. The notification is posted while the number is above 0 and taken away at 0.
    /// </summary>
    public class NotificationBadgeManager : INotificationBadgeManager
    {
        /// <summary>The number on the app's icon.</summary>
        public static int BadgeNumber { get; private set; }

        public void SetBadgeNumber(int number)
        {
            if (number == BadgeNumber)
                return;
            BadgeNumber = number;

            var context = Application.Context;
            var notificationManager = NotificationManager.FromContext(context);
            if (number <= 0)
            {
                notificationManager.Cancel(NotificationsService.UnreadNotificationId);
                return;
            }

            var open = PendingIntent.GetActivity(context, NotificationsService.UnreadNotificationId, new Intent(context, typeof(MainActivity)), PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            var notification = new NotificationCompat.Builder(context, NotificationsService.UnreadChannelId)
                .SetContentTitle("NorveNex")
                .SetContentText("You have unread messages from your pharmacy.")
                .SetNumber(number)
                .SetSmallIcon(Android.Resource.Drawable.IcDialogEmail)
                .SetContentIntent(open)
                .SetAutoCancel(true)
                .Build();
            notificationManager.Notify(NotificationsService.UnreadNotificationId, notification);
        }
    }
}
