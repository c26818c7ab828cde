/*
 * Defines the app's three notification channels and reports whether the user allows notifications.
 * On Android 8.0 or later, where every notification must name a channel,
 * RegisterNotificationChannels creates the messaging, unread-reminder and medication-reminder
 * channels in one call. The public ids let code that posts notifications target these channels.
 */
using Android.Content;
using Android.Media;
using Android.OS;
using Xamarin.Forms;
using Android.App;
using static NorveNex.DependencyServices.NotificationService;
using System.Collections.Generic;

namespace NorveNex.Droid.Services
{
    public class NotificationsService : INotifications
    {
        public const string MessagingChannelId = "PRXCHANNEL";
        public const int PushNotificationId = 0;
        const string MESSAGING_CHANNEL_NAME = "NorveNex Messaging";
        const string MESSAGING_CHANNEL_DESCRIPTION = "Messaging Channel for pharmaceutical updates";

        public const string UnreadChannelId = "NorveNexUNREADMESSAGECHANNEL";
        public const int UnreadNotificationId = 111;
        const string UNREAD_CHANNEL_NAME = "NorveNex Unread Message Reminder";
        const string UNREAD_CHANNEL_DESCRIPTION = "You have unread messages from your pharmacy.";

        public const string ReminderChannelId = "NorveNexREMINDERCHANNEL";
        public const int ReminderNotificationId = 101;
        const string REMINDER_CHANNEL_NAME = "Medication Reminders";
        const string REMINDER_CHANNEL_DESCRIPTION = "NorveNex remind channel to you to remember to take your medications on time";

        /// <summary>
        /// Returns false when no NotificationManager is available. On exactly API 23 it reports
        /// true without asking, since AreNotificationsEnabled needs API 24.
        /// </summary>
        public bool RegisteredForPushNotifications() {
            NotificationManager notificationManager = NotificationManager.FromContext(MainActivity.Instance);
            bool isOn = false;
            if (notificationManager != null) {
                isOn = Build.VERSION.SdkInt == BuildVersionCodes.M || notificationManager.AreNotificationsEnabled();
            }
            return isOn;
        }

        public static void RegisterNotificationChannels(Context context) {
            // Channels exist only from API 26, so nothing is done on older versions.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O) {
                var messagingNotificationChannel = new NotificationChannel(MessagingChannelId, MESSAGING_CHANNEL_NAME, NotificationImportance.High) {
                    Description = MESSAGING_CHANNEL_DESCRIPTION
                };

                // Low importance means these reminders do not pop up on screen, unlike the two
                // High channels.
                var unreadNotificationChannel = new NotificationChannel(UnreadChannelId, UNREAD_CHANNEL_NAME, NotificationImportance.Low) {
                    Description = UNREAD_CHANNEL_DESCRIPTION
                };
                // this sets the notification to be silent rather than emitting the default notification sound on send
                unreadNotificationChannel.SetSound(null, null);
                // this sets the notification to show a numbered badge on adaptive icons
                unreadNotificationChannel.SetShowBadge(true);

                var reminderNotificationChannel = new NotificationChannel(ReminderChannelId, REMINDER_CHANNEL_NAME, NotificationImportance.High) {
                    Description = REMINDER_CHANNEL_DESCRIPTION
                };

                var notificationManager = NotificationManager.FromContext(context);
                var notificationChannels = new List<NotificationChannel>() { messagingNotificationChannel, unreadNotificationChannel, reminderNotificationChannel };
                // Android keeps a channel's importance and sound once it is created. Re-running
                // this therefore only refreshes names and descriptions, and changing importance
                // here does not reach existing installs.
                notificationManager?.CreateNotificationChannels(notificationChannels);
            }
        }
    }
}
