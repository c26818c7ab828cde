/*
 * Weekdays from Monday at 0, unlike System.DayOfWeek, where Sunday is 0.
 */
namespace NorveNex.Models.Reminders
{
    public enum Weekday
    {
        Monday = 0,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday,
        Sunday
    }
}
