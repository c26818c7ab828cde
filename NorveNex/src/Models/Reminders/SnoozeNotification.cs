/*
 * Persists snoozed alerts in Realm, each with its reminder IDs, a fire date and a primary-key
 * notification ID, and deletes them either by reminder or by notification ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Realms;

namespace NorveNex.Models.Reminders
{
    public class SnoozeNotification : RealmObject
    {
        public IList<string> ReminderIDs {get; }

        public DateTimeOffset FireDate { get; set; }

        [PrimaryKey]
        public string NotificationID { get; set; }

        /// <summary>
        /// Matching is by case-insensitive substring: a stored ID that contains any given ID
        /// matches, so "12" also matches "123". IDs are collected first and each is deleted once,
        /// after the scan.
        /// </summary>
        public static void DeleteNotificationWithReminderIDs(Realm instance, List<string> reminderIDs)
        {
            var notificationIDsToDelete = new List<string>();

            foreach (var snooze in instance.All<SnoozeNotification>())
            {
                foreach (var reminderID in snooze.ReminderIDs)
                {
                    if (reminderIDs.Any(s => reminderID.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        notificationIDsToDelete.Add(snooze.NotificationID);
                    }
                }
            }

            foreach (var notificationID in notificationIDsToDelete.Distinct().ToList())
            {
                SnoozeNotification.Delete(instance, notificationID);
            }
        }

        /// <summary>
        /// Finds and removes the record inside one write transaction; an unknown ID does nothing.
        /// </summary>
        public static void Delete(Realm instance, string notificationID)
        {
            instance.Write(() =>
            {
                var realmInstance = SnoozeNotification.GetRealmInstance(instance, notificationID);
                if (realmInstance != null)
                    instance.Remove(realmInstance);
            });
        }

        /// <summary>
        /// Linear case-insensitive scan that skips null IDs; returns null when nothing matches.
        /// </summary>
        public static SnoozeNotification GetRealmInstance(Realms.Realm instance, string notificationID)
        {
            foreach (var snooze in instance.All<SnoozeNotification>())
            {
                if (snooze.NotificationID != null && snooze.NotificationID.Equals(notificationID, StringComparison.OrdinalIgnoreCase))
                    return snooze;
            }
            return null;
        }
    }
}
