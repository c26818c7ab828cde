/*
 * Most tests sign in, open Home's Reminders, save reminders with SaveTimes, and read the
 * scheduling result from the phone's output, where each save writes an "[alarms set]" line. A
 * refused save shows up as an error alert, staying on the time page, and no further "[alarms set]"
 * line. Firing is awaited in real time with WaitFor, since times set with At are only seconds
 * ahead. The last test calls ReminderManager directly to check how notifications are counted
 * against the limit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using NorveNex.Models.Reminders;
using Xunit;

namespace NorveNex.Tests
{
    /// <summary>
    /// Medication reminders from Home's Reminders button: create, change and delete them, the alarms they set
    /// on the phone, and the alert and popup when one fires. The app decides what has fired by this
    /// machine's clock, which the phone's `clock` does not move: a reminder meant to fire is set seconds ahead and the
    /// phone waits for it.
    /// </summary>
    public class ReminderTests
    {
        static string Text(string key) => StartupTests.Text(key);

        /// <summary>
        /// The days are in Sunday-first order, and passing the whole array to Weekly checks all
        /// seven.
        /// </summary>
        static readonly string[] Week = { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };

        /// <summary>Jane on Home, then the reminder list and its Create button, with the medications checked.</summary>
        static async Task<Phone> NewReminder(Backend backend, params string[] medications)
        {
            // The empty-list label must show, so each test starts with no reminders.
            var phone = await Accounts.SignInJane(backend);
            phone.Tap("button: " + Text("HomePageReminder_ButtonText"));
            Assert.Contains(Text("NoReminder_LabelText"), phone.Screen);
            Create(phone, medications);
            return phone;
        }

        static void Create(Phone phone, params string[] medications)
        {
            phone.Tap("tap: " + Text("CreateNewReminder_ButtonText"));
            // With no medication given, Lisinopril is used. Each name taps its item, which toggles
            // its check.
            foreach (var medication in medications.DefaultIfEmpty("Lisinopril"))
                phone.Tap("item: " + medication);
            phone.Tap("tap: Continue");
        }

        static void Weekly(Phone phone, params string[] days)
        {
            phone.Tap("tap: " + Text("ReminderFrequency_Weekly_LabelText"));
            foreach (var day in days)
                phone.Tap("item: " + day);
            phone.Tap("tap: Continue");
        }

        /// <summary>Types the times into the 1st, 2nd ... alert entries and saves.</summary>
        static string SaveTimes(Phone phone, params string[] times)
        {
            for (int i = 0; i < times.Length; i++)
                phone.Send($"type {phone.Number(new[] { "1st", "2nd", "3rd", "4th", "5th", "6th" }[i] + " Alert") + 1} {times[i]}");
            return phone.Tap("tap: Save Reminder");
        }

        /// <summary>
        /// Seconds are kept so that a reminder set a few seconds ahead has an exact moment, such as
        /// 9:05:07 PM. The invariant culture fixes the AM/PM text.
        /// </summary>
        static string At(DateTime time) => time.ToString("h:mm:ss tt", CultureInfo.InvariantCulture);

        /// <summary>Lets the phone run in real time until just after the moment.</summary>
        static string WaitFor(Phone phone, DateTime moment) =>
            phone.Send(FormattableString.Invariant($"wait {Math.Max(0.5, (moment - DateTime.Now).TotalSeconds + 1):0.0}"));

        /// <summary>The phone's last line about the alarms set.</summary>
        static string Alarms(Phone phone) => phone.Output.Last(l => l.StartsWith("[alarms set]"));

        static string NextDaily(int hour, int minute)
        {
            // A time today that is now or already past rolls to tomorrow. At 10:00, NextDaily(8,
            // 0) gives tomorrow's date at 08:00.
            var at = DateTime.Today.AddHours(hour).AddMinutes(minute);
            return (at <= DateTime.Now ? at.AddDays(1) : at).ToString("yyyy-MM-dd HH:mm");
        }

        [Fact]
        public async Task WeeklyReminderNeedsADayThenFillsTheAlarmLimitAndAOneTimeReminderInThePastIsRefused()
        {
            await using var backend = await Backend.Start();
            using var phone = await NewReminder(backend);
            // Continue with no day checked gives the weekly error, and the days are then checked
            // on the same page.
            Weekly(phone);
            Assert.Contains("[alert] Error: " + Text("WeeklyReminder_ErrorText"), phone.Screen);
            phone.Send("answer OK");
            foreach (var day in new[] { "Monday", "Wednesday", "Friday" })
                phone.Tap("item: " + day);
            phone.Tap("tap: Continue");

            var list = SaveTimes(phone, "9:00 AM", "9:00 PM");
            Assert.Contains("page: ReminderListPage", list);
            Assert.Contains("item: 1 medication | Weekly: Mon, Wed, Fri | 9:00 AM, 9:00 PM", list);
            // Only the prefix is checked, because the next alarm depends on when the test runs.
            Assert.StartsWith("[alarms set] 50, next ", Alarms(phone));

            Create(phone, "Atorvastatin");
            phone.Tap("tap: " + Text("ReminderFrequency_Once_LabelText"));
            // With yesterday's date every time has passed, so the save must be refused.
            phone.Type("entry: ", DateTime.Today.AddDays(-1).ToString("M/d/yyyy", CultureInfo.InvariantCulture));
            phone.Tap("tap: Continue");
            var screen = SaveTimes(phone, "9:00 AM");
            Assert.Contains("[alert] Error: " + Text("TimeSelectionReminder_TimePassed_ErrorText"), screen);
            Assert.Contains("page: ReminderTimePage", screen);
            Assert.Single(phone.Output, l => l.StartsWith("[alarms set]"));  // nothing scheduled anew

            // for today, a first time still ahead does not let a second time that has passed through
            phone.Send("answer OK", "answer OK");  // the passed-time alerts above
            // Going back must leave no pending prompt, so that the date can be typed again.
            Assert.DoesNotContain("waiting: ", phone.Send("back"));
            phone.Type("entry: ", DateTime.Today.ToString("M/d/yyyy", CultureInfo.InvariantCulture));
            phone.Tap("tap: Continue");
            screen = SaveTimes(phone, "11:59 PM", "12:00 AM");  // the day's last minute, then its start
            // 11:59 PM is still ahead unless the test runs in the day's last minute, so the
            // refusal comes from 12:00 AM.
            Assert.Contains("[alert] Error: " + Text("TimeSelectionReminder_TimePassed_ErrorText"), screen);
            Assert.Contains("page: ReminderTimePage", screen);
            Assert.Single(phone.Output, l => l.StartsWith("[alarms set]"));
        }

        [Fact]
        public async Task ChangingAReminderTimeMovesItsAlarmsAndDeletingItNeedsItCheckedAndCancelsThem()
        {
            await using var backend = await Backend.Start();
            string dataDir;
            // The first phone is disposed at the end of this block, before a second phone starts
            // on the same data folder as the restart.
            using (var first = await NewReminder(backend))
            {
                first.Tap("tap: " + Text("ReminderFrequency_Daily_LabelText"));
                SaveTimes(first, "8:00 AM");
                Assert.Equal("[alarms set] 50, next " + NextDaily(8, 0), Alarms(first));
                dataDir = first.DataDir;
            }

            // after a restart (the profile downloaded again) the reminder keeps its medication
            using var phone = new Phone(backend, dataDir);
            phone.Tap("button: " + Text("HomePageReminder_ButtonText"));
            // Tapping the saved reminder opens it for editing, and Atorvastatin is then added to
            // the checked medications.
            phone.Tap("item: 1 medication | Daily | 8:00 AM");
            phone.Tap("item: Atorvastatin");
            phone.Tap("tap: Continue");
            phone.Tap("tap: " + Text("ReminderFrequency_Daily_LabelText"));
            // The entry shows the saved time in its own format, with a space after the colon.
            Assert.Contains("entry: 8: 00 AM", phone.Screen);
            var list = SaveTimes(phone, "9:30 AM");
            // the restarted phone asks again for the notification permission
            list = phone.Tap("tap: Turn On Notifications");
            // There are up to three rounds: the permission prompt is allowed and any other alert
            // is answered with its first option, until the list returns.
            for (int i = 0; i < 3 && !list.Contains("page: ReminderListPage"); i++)
                list = phone.Send(list.Contains("waiting: [permission]") ? "answer allow" : "answer 1");
            Assert.Contains("item: 2 medications | Daily | 9:30 AM", list);
            Assert.DoesNotContain("8:00 AM", list);
            // The alarms must be rescheduled for 9:30 rather than left at 8:00.
            Assert.Equal("[alarms set] 50, next " + NextDaily(9, 30), Alarms(phone));

            // The Delete link enters selection mode, and Delete with nothing selected is refused.
            phone.Tap("link: Delete");
            phone.Tap("tap: Delete");
            Assert.Contains($"[alert] {Text("SelectReminder_AlertTitle")}: {Text("NoRemindersSelected_AlertText")}", phone.Screen);
            phone.Send("answer OK");
            phone.Tap("item: 2 medications | Daily");
            list = phone.Tap("tap: Delete");
            Assert.Contains(Text("NoReminder_LabelText"), list);
            // Removing the only reminder must leave no alarm set at all.
            Assert.Equal("[alarms set] none", Alarms(phone));
            Assert.Contains("page: HomePage", phone.Send("back"));
        }

        [Fact]
        public async Task ReminderPastTheNotificationLimitIsRefused()
        {
            await using var backend = await Backend.Start();
            using var phone = await NewReminder(backend);
            Weekly(phone, Week);
            SaveTimes(phone, "6:00 AM", "8:00 AM", "10:00 AM", "12:00 PM", "2:00 PM", "4:00 PM");  // 42 notifications
            Assert.StartsWith("[alarms set] 50, next ", Alarms(phone));

            // The limit counts the new reminder's notifications together with those of the
            // reminder already saved.
            Create(phone, "Atorvastatin");
            Weekly(phone, "Monday", "Tuesday");
            var screen = SaveTimes(phone, "7:00 AM", "9:00 AM", "11:00 AM", "1:00 PM", "3:00 PM");  // 10 more: 52 > 50
            Assert.Contains("[alert] Error: " + Text("TimeSelectionReminder_ReminderLimitExceeded_ErrorText"), screen);
            Assert.Contains("page: ReminderTimePage", screen);
            Assert.Single(phone.Output, l => l.StartsWith("[alarms set]"));  // nothing scheduled anew
        }

        [Fact]
        public async Task FiredReminderAlertOpensThePopupOnCancelAndSnoozesForTheChosenTime()
        {
            await using var backend = await Backend.Start();
            using var phone = await NewReminder(backend, "Lisinopril", "Atorvastatin");
            phone.Tap("tap: " + Text("ReminderFrequency_Daily_LabelText"));
            // The first time is six seconds ahead and the second eight seconds after it, so the
            // two fire one after the other.
            DateTime first = DateTime.Now.AddSeconds(6), second = first.AddSeconds(8);
            SaveTimes(phone, At(first), At(second));

            var fired = WaitFor(phone, first);
            Assert.Contains("[broadcast] com.gardador.norvenex.REMINDER to ReminderReceiver", fired);
            Assert.Contains("[alert] Medication Reminder: You have medications scheduled to take now. [Open] [Snooze]", fired);
            // Snooze on the alert opens the duration sheet, and Cancel there opens the popup
            // instead of snoozing.
            Assert.Contains("[sheet]  [10 Minutes] [30 Minutes] [1 Hour] [4 Hours] [8 Hours] [Cancel]", phone.Send("answer Snooze"));
            var popup = phone.Send("answer Cancel");
            Assert.Contains("page: ReminderPopUp", popup);
            Assert.Contains("group: Medications To Take Now", popup);
            Assert.Contains("item: Atorvastatin Calcium 20 mg tablet", popup);
            Assert.Contains("item: Lisinopril 10 mg tablet", popup);

            // Snooze on the popup with no reminder selected is refused.
            phone.Tap("button: " + Text("ReminderScreen_Snooze"));
            phone.Tap("tap: " + Text("ReminderScreen_Snooze"));
            Assert.Contains("[alert] Select A Reminder: Please select at least one reminder to snooze.", phone.Screen);
            phone.Send("answer OK");
            phone.Send("back");
            // Took All closes the popup and returns to the reminder list.
            Assert.Contains("page: ReminderListPage", phone.Tap("button: " + Text("ReminderScreen_TookAll")));

            Assert.Contains("[alert] Medication Reminder", WaitFor(phone, second));
            phone.Send("answer Snooze");
            // The expected time is taken before the answer and compared to the minute, so it fails
            // only if a minute boundary passes in between.
            var snoozed = DateTime.Now.AddHours(1);
            phone.Send("answer 1 Hour");
            Assert.Equal($"[alarms set] 50, next {snoozed:yyyy-MM-dd HH:mm}", Alarms(phone));
            // Moving the phone's clock past the snoozed time makes that alarm go off without
            // waiting in real time.
            fired = phone.Send("clock +61");
            Assert.Contains($"[alarm] {snoozed:yyyy-MM-dd HH:mm}", fired);
            Assert.Contains("[alert] Medication Reminder", fired);
        }

        [Fact]
        public async Task SnoozeThatReachesTheNotificationLimitStillSetsTheAlarms()
        {
            await using var backend = await Backend.Start();
            using var phone = await NewReminder(backend);
            var start = DateTime.Now;
            Weekly(phone, Week);
            // Six times, one to six hours after the start, on all seven days make 42
            // notifications.
            SaveTimes(phone, Enumerable.Range(1, 6).Select(h => At(start.AddHours(h))).ToArray());  // 42 notifications

            Create(phone, "Atorvastatin");
            Weekly(phone, Week);
            // One more time on every day brings the total to 49, and that time is the next alarm.
            var due = DateTime.Now.AddSeconds(6);
            SaveTimes(phone, At(due));  // 7 more: 49
            Assert.Equal($"[alarms set] 50, next {due:yyyy-MM-dd HH:mm}", Alarms(phone));

            Assert.Contains("[alert] Medication Reminder", WaitFor(phone, due));
            Assert.Contains("[10 Minutes]", phone.Send("answer Snooze"));
            // Two candidate times, taken before and after the answer, cover a minute boundary
            // passed during it.
            var snoozed = DateTime.Now.AddMinutes(10);
            phone.Send("answer 10 Minutes");
            // the snooze makes 50, which the limit still takes
            Assert.Contains(Alarms(phone), new[] { snoozed, DateTime.Now.AddMinutes(10) }.Select(t => $"[alarms set] 50, next {t:yyyy-MM-dd HH:mm}"));
        }

        [Fact]
        public void WeeklyCountsDaysTimesTimesAndRemindersSharingDaysAndTimesCountOnce()
        {
            // Each local reminder has the given days and the same two times, 9:00 and 21:00 UTC.
            Reminder Weekly(params Weekday[] days)
            {
                var reminder = new Reminder { Type = ReminderType.Weekly };
                reminder.SetWeekdays(days);
                reminder.TimeOfDay.AddRange(new[] { new DateTimeOffset(2026, 1, 1, 9, 0, 0, TimeSpan.Zero), new DateTimeOffset(2026, 1, 1, 21, 0, 0, TimeSpan.Zero) });
                return reminder;
            }

            var reminders = new List<Reminder> { Weekly(Weekday.Monday, Weekday.Wednesday, Weekday.Friday), Weekly(Weekday.Friday, Weekday.Monday, Weekday.Wednesday), Weekly(Weekday.Sunday) };
            // The first two reminders share days, given in another order, and times, so they count
            // once: three days by two times is 6, and Sunday by two times is 2. Counted
            // separately, the total would be 14.
            Assert.Equal(6 + 2, ReminderManager.CountNotificationsFor(reminders));
            // The limit is inclusive: 50 notifications are allowed and 51 exceed it.
            Assert.False(ReminderManager.NoticationCountExceedsLimit(50));
            Assert.True(ReminderManager.NoticationCountExceedsLimit(51));
        }
    }
}
