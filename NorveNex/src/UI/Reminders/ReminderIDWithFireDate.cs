/*
 * Pairs one reminder ID with the scheduled reminder entry it came from.
 */
using NorveNex.Models.Reminders;

namespace NorveNex.UI.Reminders
{
    public class ReminderIDWithFireDate
    {
        public ScheduledReminder ScheduledTracker { get; set; }
        public string ReminderID { get; set; }
    }
}
