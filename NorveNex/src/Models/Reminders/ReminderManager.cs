/*
 * Rebuilds every pending medication notification from the reminders and snoozes stored in Realm.
 * ScheduleReminders clears all notifications and merges reminders that share a description and
 * times into groups. It checks the total against a per-platform cap, then schedules future snoozes
 * and each group's next occurrence. Repeating occurrences are kept as NotificationItems, and
 * ScheduleRemaining fills the leftover slots by stepping them forward one period at a time. The
 * public counting methods apply the same per-group formula outside a run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NorveNex.DependencyServices;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorveNex.Models.Reminders
{
    public class ReminderManager
    {
        /// <summary>
        /// Pending-notification cap: 64 on iOS, 50 elsewhere. A run whose count exceeds it
        /// schedules nothing, and slots left below it go to later repeats.
        /// </summary>
        private static int MaximumNotifications = DeviceInfo.Platform == DevicePlatform.iOS ? 64 : 50;
        private static string ReminderTitle = "Medication Reminder";
        private static string ReminderBody = "It's time to take your medication. Tap to see details.";
        /// <summary>
        /// Shared by all runs: each ScheduleReminders call cancels the previous source and makes a
        /// new one, which ScheduleRemaining also reads. Task.Run skips a queued task whose token is
        /// already cancelled.
        /// </summary>
        private static CancellationTokenSource TokenSource;

        /// <summary>
        /// Clears, loads, groups and counts, then stops if the count is over the cap or there is
        /// nothing to schedule. Otherwise it schedules snoozes, then each group's next occurrence,
        /// then fills the leftover slots. The running value count is the first argument of each
        /// schedule call and starts at 0.
        /// </summary>
        public static async Task ScheduleReminders()
        {
            if (TokenSource != null)
                TokenSource.Cancel();

            TokenSource = new CancellationTokenSource();
            var token = TokenSource.Token;

            await Task.Run(() =>
            {
                //first delete all previous scheduled reminders:
                UnscheduleAllReminders();

                //obtain a list of all current reminders
                var rList = RealmManager.Realm.All<Reminder>().ToList();

                //group all of the reminders
                var reminderGroups = new List<ReminderGroup>();
                // Reminders sharing Description and TimesOfDayString become one group and share
                // its notifications; the group's first reminder supplies its type and days.
                reminderGroups = ReminderManager.GroupReminders(rList);

                var snoozeGroup = RealmManager.Realm.All<SnoozeNotification>().ToList();

                //Determine the total number of notifications that woud be scheduled by default
                var initialCount = ReminderManager.InitialNotificationCount(snoozeGroup, reminderGroups);
                // The tested total is initialCount, which already holds the future snoozes: 45
                // group notifications and 5 future snoozes give 50, which is not above a cap of 50.
                if (ReminderManager.NoticationCountExceedsLimit(initialCount) || (reminderGroups.Count <= 0 && snoozeGroup.Count <= 0))
                    return;

                // Holds the first occurrences of daily, weekly and monthly notifications for
                // ScheduleRemaining to step forward; one-time notifications are never added, so
                // they are never repeated.
                var notificationList = new List<NotificationItem>();
                var count = 0;

                //snoozeNotifications:
                foreach (var snooze in snoozeGroup)
                {
                    if (token.IsCancellationRequested)
                        return;

                    // Past snoozes are removed from Realm instead of scheduled, and they do not
                    // advance count.
                    if (snooze.FireDate.LocalDateTime <= DateTime.Now)
                    {
                        SnoozeNotification.Delete(RealmManager.Realm, snooze.NotificationID);
                        continue;
                    }

                    DependencyService.Get<ILocalNotificationService>().ScheduleLocalNotification(count, ReminderTitle, ReminderBody, new List<string>(snooze.ReminderIDs), snooze.FireDate.LocalDateTime, RealmManager.Realm, snooze.NotificationID ?? Guid.NewGuid().ToString());
                    count++;
                }

                foreach (var reminderGroup in reminderGroups)
                {
                    if (token.IsCancellationRequested)
                        return;

                    switch (reminderGroup.ReminderPrototype.Type)
                    {
                        case ReminderType.Daily:
                            foreach (var time in reminderGroup.ReminderPrototype.TimeOfDay)
                            {
                                // Today's date plus the time's local hour, minute and second; if
                                // that is already past it moves to tomorrow, e.g. at 14:00 a 09:30
                                // time gives tomorrow 09:30.
                                var fireDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day) + new TimeSpan(time.LocalDateTime.Hour, time.LocalDateTime.Minute, time.LocalDateTime.Second);
                                if (fireDate <= new DateTimeOffset(DateTime.Now))
                                    fireDate = fireDate.AddDays(1.0);
                                notificationList.Add(new NotificationItem { ReminderIDs = reminderGroup.ReminderIDs, ReminderType = reminderGroup.ReminderPrototype.Type, FireDate = fireDate });
                                DependencyService.Get<ILocalNotificationService>().ScheduleLocalNotification(count, ReminderTitle, ReminderBody, reminderGroup.ReminderIDs, fireDate, RealmManager.Realm);
                                count++;
                            }

                            break;
                        case ReminderType.Monthly:
                            foreach (var time in reminderGroup.ReminderPrototype.TimeOfDay)
                            {
                                // The day of month is clamped to the current month's length, so
                                // day 31 in April gives April 30. If that is past, the next month
                                // is used with the day clamped to its own length: May 31.
                                var fireDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, Math.Min(reminderGroup.ReminderPrototype.DayOfMonth, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month))) + new TimeSpan(time.LocalDateTime.Hour, time.LocalDateTime.Minute, time.LocalDateTime.Second);
                                if (fireDate <= new DateTimeOffset(DateTime.Now))
                                {
                                    var nextMonth = DateTime.Now.AddMonths(1);
                                    fireDate = new DateTime(nextMonth.Year, nextMonth.Month, Math.Min(reminderGroup.ReminderPrototype.DayOfMonth, DateTime.DaysInMonth(nextMonth.Year, nextMonth.Month))) + fireDate.TimeOfDay;
                                }
                                notificationList.Add(new NotificationItem { ReminderIDs = reminderGroup.ReminderIDs, ReminderType = reminderGroup.ReminderPrototype.Type, FireDate = fireDate, DayOfMonth = reminderGroup.ReminderPrototype.DayOfMonth });
                                DependencyService.Get<ILocalNotificationService>().ScheduleLocalNotification(count, ReminderTitle, ReminderBody, reminderGroup.ReminderIDs, fireDate, RealmManager.Realm);
                                count++;
                            }

                            break;
                        case ReminderType.OneTime:
                            var actualFireDate = reminderGroup.ReminderPrototype.OneTimeActualFireDate;
                            // An unset OneTimeActualFireDate, whose DateTime equals new
                            // DateTime(), means the reminder has not been scheduled yet; once it
                            // is set, the reminder is scheduled again only while that stored date
                            // is still in the future.
                            if (actualFireDate.DateTime == new DateTime() || actualFireDate.LocalDateTime > DateTimeOffset.Now)
                            {
                                var latestFireDate = new DateTime();
                                foreach (var time in reminderGroup.ReminderPrototype.TimeOfDay)
                                {
                                    // Built from OneTimeDate's date plus the time of day; a past
                                    // result is moved forward one day, once, e.g. OneTimeDate
                                    // today at 08:00 checked at 10:00 gives tomorrow 08:00.
                                    var fireDate = new DateTime(reminderGroup.ReminderPrototype.OneTimeDate.Year, reminderGroup.ReminderPrototype.OneTimeDate.Month, reminderGroup.ReminderPrototype.OneTimeDate.Day) + new TimeSpan(time.LocalDateTime.Hour, time.LocalDateTime.Minute, time.LocalDateTime.Second);
                                    if (fireDate <= new DateTimeOffset(DateTime.Now))
                                        fireDate = fireDate.AddDays(1.0);
                                    // Every reminder in the group stores the latest of these dates
                                    // for later runs, so the stored date stays in the future while
                                    // any of the group's notifications is pending.
                                    if (fireDate > latestFireDate)
                                    {
                                        latestFireDate = fireDate;
                                        foreach (var reminderID in reminderGroup.ReminderIDs)
                                        {
                                            SetFiredOnceDate(reminderID, fireDate, RealmManager.Realm);
                                        }
                                    }

                                    DependencyService.Get<ILocalNotificationService>().ScheduleLocalNotification(count, ReminderTitle, ReminderBody, reminderGroup.ReminderIDs, fireDate, RealmManager.Realm);
                                    count++;
                                }
                            }
                            break;
                        case ReminderType.Weekly:
                            foreach (var time in reminderGroup.ReminderPrototype.TimeOfDay)
                            {
                                foreach (var weekday in reminderGroup.ReminderPrototype.Weekdays)
                                {
                                    var baseTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day) + new TimeSpan(time.LocalDateTime.Hour, time.LocalDateTime.Minute, time.LocalDateTime.Second);
                                    // Shifts baseTime forward (target − today + 7) % 7 days, from
                                    // 0 to 6, e.g. today Wednesday (3) and target Monday (1) give
                                    // (1 − 3 + 7) % 7 = 5 days. The default arm handles Sunday and
                                    // any other Weekday value.
                                    var fireDate = weekday switch
                                    {
                                        Weekday.Monday => baseTime.AddDays(((int)DayOfWeek.Monday - (int)baseTime.DayOfWeek + 7) % 7),
                                        Weekday.Tuesday => baseTime.AddDays(((int)DayOfWeek.Tuesday - (int)baseTime.DayOfWeek + 7) % 7),
                                        Weekday.Wednesday => baseTime.AddDays(((int)DayOfWeek.Wednesday - (int)baseTime.DayOfWeek + 7) % 7),
                                        Weekday.Thursday => baseTime.AddDays(((int)DayOfWeek.Thursday - (int)baseTime.DayOfWeek + 7) % 7),
                                        Weekday.Friday => baseTime.AddDays(((int)DayOfWeek.Friday - (int)baseTime.DayOfWeek + 7) % 7),
                                        Weekday.Saturday => baseTime.AddDays(((int)DayOfWeek.Saturday - (int)baseTime.DayOfWeek + 7) % 7),
                                        _ => baseTime.AddDays(((int)DayOfWeek.Sunday - (int)baseTime.DayOfWeek + 7) % 7),
                                    };
                                    // A shift of 0 with the time already past lands on today, so
                                    // the date moves a week ahead.
                                    if (fireDate <= new DateTimeOffset(DateTime.Now))
                                        fireDate = fireDate.AddDays(7.0);
                                    notificationList.Add(new NotificationItem { ReminderIDs = reminderGroup.ReminderIDs, ReminderType = reminderGroup.ReminderPrototype.Type, FireDate = fireDate });
                                    DependencyService.Get<ILocalNotificationService>().ScheduleLocalNotification(count, ReminderTitle, ReminderBody, reminderGroup.ReminderIDs, fireDate, RealmManager.Realm);
                                    count++;
                                }
                            }

                            break;
                    }
                }

                // Leftover slots under the cap, e.g. 12 initial notifications on a cap of 50 leave
                // 38 extra repeats.
                var remainingNotificationCount = MaximumNotifications - initialCount;
                if (remainingNotificationCount > 0 && notificationList.Count > 0 && !token.IsCancellationRequested)
                    ScheduleRemaining(remainingNotificationCount, notificationList);
            }, TokenSource.Token);
        }

        /// <summary>
        /// Spends the budget round-robin over notificationList, advancing each item's FireDate in
        /// place by a day, week or month and scheduling it, until the budget reaches zero. The
        /// first argument, cap minus remaining, counts up from initialCount: with cap 50,
        /// initialCount 47 and daily items A and B, index 47 is A's second day, 48 is B's second
        /// day and 49 is A's third day.
        /// </summary>
        private static async Task ScheduleRemaining(int remainingNotificationCount, List<NotificationItem> notificationList)
        {
            var token = TokenSource.Token;
            await Task.Run(() =>
            {

                while (remainingNotificationCount > 0)
                {
                    foreach (var item in notificationList)
                    {
                        if (token.IsCancellationRequested)
                            return;
                        switch (item.ReminderType)
                        {
                            case ReminderType.Daily:
                                item.FireDate = item.FireDate.AddDays(1.0);
                                DependencyService.Get<ILocalNotificationService>().ScheduleLocalNotification(MaximumNotifications - remainingNotificationCount, ReminderTitle, ReminderBody, item.ReminderIDs, item.FireDate, RealmManager.Realm);
                                if (--remainingNotificationCount == 0)
                                    return;

                                break;
                            case ReminderType.Monthly:
                                var nextMonth = item.FireDate.AddMonths(1);
                                item.FireDate = new DateTime(nextMonth.Year, nextMonth.Month, Math.Min(item.DayOfMonth, DateTime.DaysInMonth(nextMonth.Year, nextMonth.Month))) + nextMonth.TimeOfDay;
                                DependencyService.Get<ILocalNotificationService>().ScheduleLocalNotification(MaximumNotifications - remainingNotificationCount, ReminderTitle, ReminderBody, item.ReminderIDs, item.FireDate, RealmManager.Realm);
                                if (--remainingNotificationCount == 0)
                                    return;
                                break;
                            case ReminderType.Weekly:
                                item.FireDate = item.FireDate.AddDays(7.0);
                                DependencyService.Get<ILocalNotificationService>().ScheduleLocalNotification(MaximumNotifications - remainingNotificationCount, ReminderTitle, ReminderBody, item.ReminderIDs, item.FireDate, RealmManager.Realm);
                                if (--remainingNotificationCount == 0)
                                    return;
                                break;
                        }
                    }
                }
            }, TokenSource.Token);

        }

        /// <summary>
        /// Scans all reminders for a case-insensitive ID match, writes the date in its own Realm
        /// transaction and stops at the first match; an unknown ID changes nothing.
        /// </summary>
        private static void SetFiredOnceDate(string reminderID, DateTimeOffset firedate, Realms.Realm instance)
        {
            foreach (var reminder in instance.All<Reminder>())
            {
                if (reminder.ReminderID.Equals(reminderID, StringComparison.OrdinalIgnoreCase))
                {
                    instance.Write(() =>
                    {
                        reminder.OneTimeActualFireDate = firedate;
                    });
                    return;
                }
            }
        }


        // unschedule all local notifications and tracking data
        public static void UnscheduleAllReminders()
        {
            ScheduledReminder.DeleteAll();
            DependencyService.Get<ILocalNotificationService>().RemoveLocalNotifications();
        }

        /// <summary>
        /// Counts what a run schedules before fill-in: weekdays × times for a weekly group (Mon,
        /// Wed, Fri at two times gives 6), times of day for any other group, plus each future
        /// snooze. One-time groups are counted even when a run would skip them. A null
        /// reminderGroups means all stored reminders are loaded and grouped.
        /// </summary>
        public static int InitialNotificationCount(List<SnoozeNotification> snoozeGroup, List<ReminderGroup> reminderGroups = null, List<string> reminderIDsToIgnore = null)
        {
            List<ReminderGroup> groups = new List<ReminderGroup>();
            if (reminderGroups == null)
                groups = ReminderManager.GroupReminders(RealmManager.Realm.All<Reminder>().ToList());
            else
                groups = reminderGroups;

            var count = 0;

            var groupsToRemove = new List<ReminderGroup>();
            if (reminderIDsToIgnore != null)
            {
                // A group is dropped when any of its IDs is in reminderIDsToIgnore, matched
                // exactly and case-sensitively by List.Contains.
                groupsToRemove = groups.Where(x => x.ReminderIDs.Any(reminderID => reminderIDsToIgnore.Contains(reminderID))).ToList();
            }

            if (groupsToRemove.Count > 0)
            {
                // When reminderGroups was passed in, groups is that same list, so dropped groups
                // are also removed from the caller's list.
                foreach (var groupToRemove in groupsToRemove)
                    groups.Remove(groupToRemove);
            }

            foreach (var reminderGroup in groups)
            {
                if (reminderGroup.ReminderPrototype.Type == ReminderType.Weekly)
                    count += reminderGroup.ReminderPrototype.Weekdays.Count * reminderGroup.ReminderPrototype.TimeOfDay.Count;
                else
                    count += reminderGroup.ReminderPrototype.TimeOfDay.Count;

            }


            //Determine the quantity of snooze notifications to schedule
            foreach (var snooze in snoozeGroup)
            {
                if (snooze.FireDate.LocalDateTime > DateTime.Now)
                    count++;
            }

            return count;
        }

        public static bool NoticationCountExceedsLimit(int initialCount)
        {
            // Strictly greater: a count equal to the cap, such as 64 on iOS, is allowed.
            return initialCount > ReminderManager.MaximumNotifications;
        }

        /// <summary>
        /// Builds groups in input order. Each reminder either joins the existing group whose
        /// prototype has the same Description and TimesOfDayString, or starts a new group as its
        /// prototype. The first reminder of a matching set therefore decides the group's type,
        /// weekdays and day of month. E.g. A and B sharing both values and C differing give [A, B]
        /// with prototype A, and [C].
        /// </summary>
        public static List<ReminderGroup> GroupReminders(List<Reminder> reminders)
        {
            var reminderGroups = new List<ReminderGroup>();

            foreach (var reminder in reminders)
            {
                // Both comparisons are ordinal, case-sensitive string equality; the list includes
                // the reminder itself, so a count above 1 means it has a partner.
                var matchingReminders = reminders.Where(x => x.Description == reminder.Description && x.TimesOfDayString == reminder.TimesOfDayString).ToList();

                var addReminderWasHandled = false;
                if (matchingReminders.Count > 1)
                {
                    var matchingReminderGroups = reminderGroups.Where(x => x.ReminderPrototype.Description == reminder.Description && x.ReminderPrototype.TimesOfDayString == reminder.TimesOfDayString).ToList();
                    if (matchingReminderGroups.Count > 0)
                    {
                        foreach (var group in matchingReminderGroups)
                        {
                            group.ReminderIDs.Add(reminder.ReminderID);
                        }
                        addReminderWasHandled = true;
                    }
                }

                if (!addReminderWasHandled)
                    reminderGroups.Add(new ReminderGroup { ReminderIDs = new List<string>() { reminder.ReminderID }, ReminderPrototype = reminder });
            }

            return reminderGroups;
        }

        //count the total number of notifications that would be scheduled for a list of reminders
        public static int CountNotificationsFor(List<Reminder> reminders)
        {
            var reminderGroups = new List<ReminderGroup>();
            reminderGroups = ReminderManager.GroupReminders(reminders);

            var count = 0;

            foreach (var reminderGroup in reminderGroups)
            {
                if (reminderGroup.ReminderPrototype.Type == ReminderType.Weekly)
                    count += reminderGroup.ReminderPrototype.Weekdays.Count * reminderGroup.ReminderPrototype.TimeOfDay.Count;
                else
                    count += reminderGroup.ReminderPrototype.TimeOfDay.Count;
            }

            return count;
        }
    }

    /// <summary>
    /// Working record for one repeating notification: ScheduleRemaining overwrites FireDate with
    /// each later occurrence, and ReminderIDs refers to the group's own list rather than a copy.
    /// </summary>
    public class NotificationItem
    {
        public List<string> ReminderIDs { get; set; }

        public DateTime FireDate { get; set; }

        public ReminderType ReminderType { get; set; }

        public int DayOfMonth { get; set; }

    }

    /// <summary>
    /// One notification target: ReminderPrototype supplies the schedule used for every ID in
    /// ReminderIDs.
    /// </summary>
    public class ReminderGroup
    {
        public List<string> ReminderIDs { get; set; }

        public Reminder ReminderPrototype { get; set; }
    }

}
