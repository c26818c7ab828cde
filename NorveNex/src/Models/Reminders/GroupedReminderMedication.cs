/*
 * An observable collection of reminder medication rows that carries a heading name for its group.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;
using NorveNex.Models.Medication;
using NorveNex.Models.Reminders;


namespace NorveNex.Models.Reminders
{
    public class GroupedReminderMedication : ObservableCollection<ReminderMedication>
    {
        public string GroupHeadingName { get; set; }
    }
}
