/*
 * Reads and deletes Realm-stored trackers of scheduled notifications, each holding a schedule ID,
 * its reminder IDs and a fire date. A tracker whose fire date is at or before the current local
 * time counts as fired, and any fired tracker makes the reminder popup needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Realms;

namespace NorveNex.Models.Reminders
{
    public class ScheduledReminder : RealmObject
    {
        [PrimaryKey]
        public string ScheduleID { get; set; }

        public IList<string> ReminderIDs { get; }

        public DateTimeOffset FireDate { get; set; }

        public static bool ReminderPopupScreenNeeded(Realms.Realm instance)
        {
            var firedReminders = ScheduledReminder.GetFiredReminders(instance);

            return firedReminders.Count > 0;
        }

        /// <summary>
        /// Reading does not remove trackers, so every past one keeps counting as fired until it is
        /// deleted.
        /// </summary>
        public static List<ScheduledReminder> GetFiredReminders(Realms.Realm instance)
        {
            var allReminders = instance.All<ScheduledReminder>().ToList();
            var firedReminders = new List<ScheduledReminder>();

            foreach (var reminder in allReminders)
            {
                if (reminder.FireDate.LocalDateTime <= DateTime.Now)
                    firedReminders.Add(reminder);
            }

            return firedReminders;
        }

        /// <summary>
        /// The window runs from just after time up to now: with time 08:00, a tracker at 08:00 is
        /// excluded and one at 08:01 is included once now passes it. Reads through RealmManager
        /// rather than a passed instance.
        /// </summary>
        public static List<ScheduledReminder> GetRemindersFiredSince(DateTime time)
        {
            var allReminders = RealmManager.All<ScheduledReminder>().ToList();
            var firedReminders = new List<ScheduledReminder>();

            foreach (var reminder in allReminders)
            {
                var fireDate = reminder.FireDate.LocalDateTime;
                if (fireDate <= DateTime.Now && fireDate > time)
                    firedReminders.Add(reminder);
            }

            return firedReminders;
        }

        /// <summary>
        /// Uses the same case-insensitive substring matching as SnoozeNotification, and collects
        /// the IDs before deleting so the scan is not changed while it runs.
        /// </summary>
        public static void DeleteTrackerWithReminderIDs(Realm instance, List<string> reminderIDs)
        {
            var scheduleIDsToDelete = new List<string>();

            foreach (var schedule in instance.All<ScheduledReminder>())
            {
                foreach (var reminderID in schedule.ReminderIDs)
                {
                    if (reminderIDs.Any(s => reminderID.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        scheduleIDsToDelete.Add(schedule.ScheduleID);
                    }
                }
            }

            foreach (var scheduleID in scheduleIDsToDelete.Distinct().ToList())
            {
                ScheduledReminder.Delete(instance, scheduleID);
            }
        }

        public static void Delete(Realm instance, string scheduleID)
        {
            instance.Write(() =>
            {
                var realmInstance = ScheduledReminder.GetRealmInstance(instance, scheduleID);
                if (realmInstance != null)
                    instance.Remove(realmInstance);
            });
        }

        /// <summary>
        /// Removes every tracker in one write on the shared Realm; ScheduleReminders reaches this
        /// through UnscheduleAllReminders.
        /// </summary>
        public static void DeleteAll()
        {
            RealmManager.Realm.Write(() =>
            {
                RealmManager.Realm.RemoveAll<ScheduledReminder>();
            });
        }

        /// <summary>
        /// Linear case-insensitive scan by ScheduleID; returns null when nothing matches.
        /// </summary>
        public static ScheduledReminder GetRealmInstance(Realms.Realm instance, string scheduleID)
        {
            foreach (var schedule in instance.All<ScheduledReminder>())
            {
                if (schedule.ScheduleID.Equals(scheduleID, StringComparison.OrdinalIgnoreCase))
                    return schedule;
            }
            return null;
        }
    }
}
