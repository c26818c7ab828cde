/*
 * Schedules reminders as exact Android alarms that broadcast to ReminderReceiver, and cancels
 * them. Scheduling records the alarm's notification ID in a Realm AndroidNotificationInfo and adds
 * a ScheduledReminder. RemoveLocalNotifications rebuilds matching pending intents from those IDs
 * to cancel the alarms, then deletes the info records. From API S on, exact alarms need
 * permission, which CanScheduleLocalNotifications checks and PromptForSchedulingPermissions
 * requests.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Java.Util;
using NorveNex.DependencyServices;
using NorveNex.Models.Reminders;
using Realms;
using Serilog;

namespace NorveNex.Droid.Dependencies
{
    public class LocalNotificationService : ILocalNotificationService
    {
        
        public void RemoveLocalNotifications()
        {
	        try
	        {
		        var androidNotifInfo = AndroidNotificationInfo.GetAndroidNotificationInfo(RealmManager.Realm);
                
		        if (androidNotifInfo != null && androidNotifInfo.NotificationIDsToDelete != null)
		        {
			        foreach (int notifID in androidNotifInfo.NotificationIDsToDelete)
			        {
				        Intent intent = new Intent(Application.Context, typeof(ReminderReceiver));
				        intent.SetAction("com.gardador.norvenex.REMINDER");
				        intent.AddCategory(Intent.CategoryDefault);
				        // Action, category, target class and request code must equal those used
				        // when scheduling, because PendingIntent matching ignores extras;
				        // otherwise Cancel finds no alarm.
				        PendingIntent pendingInt = PendingIntent.GetBroadcast(Application.Context, notifID, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
				        AlarmManager.Cancel(pendingInt);
			        }

			        // Only AndroidNotificationInfo records are deleted; ScheduledReminder records
			        // stay.
			        RealmManager.Realm.Write(() =>
			        {
				        RealmManager.Realm.RemoveAll<AndroidNotificationInfo>();
			        });
		        }
	        }
	        catch (Exception e)
	        {
		        // An exception in the middle of the loop skips the Realm delete, so the IDs remain
		        // for a later call.
		        Log.Error(e, "Exception in LocalNotificationService.RemoveLocalNotifications (Android)");
	        }
        }

        public void ScheduleLocalNotification(int notificationID, string title, string body, List<string> reminderIDs, DateTime firedate, Realms.Realm instance, string snoozeID = null)
        {
	        try
	        {
		        Intent intent = new Intent(Application.Context, typeof(ReminderReceiver));
		        intent.SetAction("com.gardador.norvenex.REMINDER");
		        intent.AddCategory(Intent.CategoryDefault);
		        // These extras feed ReminderReceiver and play no part in intent matching.
		        intent.PutExtra("ReminderIDs", reminderIDs.ToArray());
		        intent.PutExtra("ReminderTitle", title);
		        intent.PutExtra("NotificationID", notificationID);
		        intent.PutExtra("ReminderBody", body);
		        intent.PutExtra("SnoozeID", snoozeID);
		        // Reusing a notificationID with UpdateCurrent refreshes the extras, and setting an
		        // alarm for the same PendingIntent replaces the earlier alarm.
		        PendingIntent pendingInt = PendingIntent.GetBroadcast(Application.Context, notificationID, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

		        if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
		        {
					// Without exact-alarm permission the method returns silently, setting no alarm
					// and writing nothing to Realm.
					if (!AlarmManager.CanScheduleExactAlarms())
						return;
		        }
		        
		        // Local and Unspecified kinds use the local offset and Utc uses zero; for example,
		        // 12:00 with Kind Utc becomes the epoch milliseconds of 12:00 UTC.
		        long firedateUnixMilliseconds = new DateTimeOffset(firedate).ToUnixTimeMilliseconds();
		        
		        // RtcWakeup wakes the device, and AllowWhileIdle lets the alarm fire during Doze.
		        AlarmManager.SetExactAndAllowWhileIdle(AlarmType.RtcWakeup, firedateUnixMilliseconds, pendingInt);

		        //Add to realm to track, and to replay in the event of a reboot
		        ScheduledReminder reminder = new ScheduledReminder() {ScheduleID = Guid.NewGuid().ToString(), FireDate = firedate};
		        foreach (var reminderID in reminderIDs) reminder.ReminderIDs.Add(reminderID);

		        AndroidNotificationInfo notifInfo = AndroidNotificationInfo.GetAndroidNotificationInfo(instance);
		        // Both records are written in one transaction on the caller's Realm instance.
		        instance.Write(() =>
		        {
			        notifInfo.NotificationIDsToDelete.Add(notificationID);
			        instance.Add(reminder);		        
		        });
	        }
	        catch (Exception e)
	        {
		        Log.Error(e, "Exception in LocalNotificationService.ScheduleLocalNotification (Android): {@Details}", new {notificationID, title, body, reminderIDs = reminderIDs == null ? "NONE" : string.Join(",", reminderIDs), firedate, snoozeID = snoozeID ?? "NONE"});
	        }
        }

        public bool CanScheduleLocalNotifications()
        {
	        if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
		    {
		    	    return AlarmManager.CanScheduleExactAlarms();
		    }
		    else return true;
        }


        public void PromptForSchedulingPermissions()
        {
	        Intent permIntent = new Intent();
	        permIntent.SetAction(Android.Provider.Settings.ActionRequestScheduleExactAlarm);
	        permIntent.AddCategory(Intent.CategoryDefault);
	        // The package: URI points the settings screen at this app.
	        permIntent.SetData(Android.Net.Uri.Parse("package:" + MainActivity.Instance.PackageName));
	        permIntent.AddFlags(ActivityFlags.NoHistory);
	        permIntent.AddFlags(ActivityFlags.SingleTop);
	        MainActivity.Instance.StartActivityForResult(permIntent, MainActivity.PermissionRequestId);
        }

		/// <summary>
		/// One shared static handle, obtained from the application context.
		/// </summary>
		private static AlarmManager AlarmManager = (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);
    }
}
