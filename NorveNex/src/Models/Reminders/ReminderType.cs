/*
 * Reminder repeat kinds numbered from 0, so Daily is the default.
 */
namespace NorveNex.Models.Reminders
{
    public enum ReminderType
    {
        Daily = 0,
        Weekly,
        Monthly,
        OneTime
    }
}
