/*
 * Declares an empty class holding only a parameterless constructor.
 */
namespace NorveNex.Models.Reminders
{
    public class ReminderNotifiationViewModel
    {
        public ReminderNotifiationViewModel()
        {
        }
    }
}
