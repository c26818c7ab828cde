using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NorveNex.Models.Medication;
using NorveNex.Models.Patients;
using Realms;

namespace NorveNex.Models.Reminders
{
    /// <summary>
    /// A medication reminder for one patient's medication: how often (daily, weekly on some days, monthly on a
    /// day, or once on a date) and at which times of day. Reminders with the same Description and
    /// TimesOfDayString form one group on the reminder list.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class Reminder : RealmObject
    {
        [PrimaryKey]
        public string ReminderID { get; set; } = Guid.NewGuid().ToString();

        public MedicationInformation Medication { get; set; }

        public Patient Patient { get; set; }

        [Ignored]
        public ReminderType Type { get => (ReminderType)TypeValue; set => TypeValue = (int)value; }

        [Preserve]
        int TypeValue { get; set; }

        public List<DateTimeOffset> TimeOfDay { get; set; } = new List<DateTimeOffset>();

        [Preserve]
        List<int> WeekdayValues { get; set; } = new List<int>();

        [Ignored]
        public IList<Weekday> Weekdays => WeekdayValues.Select(d => (Weekday)d).ToList();

        public int DayOfMonth { get; set; }

        public DateTimeOffset OneTimeDate { get; set; }

        public DateTimeOffset OneTimeActualFireDate { get; set; }

        public void SetWeekdays(IEnumerable<Weekday> weekdays)
        {
            var days = weekdays.Distinct().OrderBy(d => d).ToList();
            WeekdayValues.Clear();
            foreach (var day in days)
                WeekdayValues.Add((int)day);
        }

        /// <summary>
        /// The day names for the given weekdays, in the device's language.
        /// </summary>
        public static List<string> StringWeekdays(List<Weekday> weekdays)
        {
            return weekdays.Select(d => CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(ToDayOfWeek(d))).ToList();
        }

        static DayOfWeek ToDayOfWeek(Weekday day) => day == Weekday.Sunday ? DayOfWeek.Sunday : (DayOfWeek)((int)day + 1);

        [Ignored]
        public string Description
        {
            get
            {
                switch (Type)
                {
                    case ReminderType.Weekly:
                        return "Weekly: " + string.Join(", ", Weekdays.Select(d => CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedDayName(ToDayOfWeek(d))));
                    case ReminderType.Monthly:
                        return "Monthly on day " + DayOfMonth;
                    case ReminderType.OneTime:
                        return "Once on " + OneTimeDate.LocalDateTime.ToString("M/d/yyyy");
                    default:
                        return "Daily";
                }
            }
        }

        [Ignored]
        public string TimesOfDayString => string.Join(", ", TimeOfDay.OrderBy(t => t.LocalDateTime.TimeOfDay).Select(t => t.LocalDateTime.ToString("h:mm tt")));

        public static List<Reminder> GetReminders()
        {
            return RealmManager.All<Reminder>().ToList();
        }
    }
}
