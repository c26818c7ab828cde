/*
 * One weekday entry for reminder setup, holding a Weekday value, its display text and whether it
 * is selected. Only the selection flag raises PropertyChanged, so bound views follow changes to
 * the selection but not to the other two properties.
 */
using NorveNex.Models.Reminders;
using System.ComponentModel;

namespace NorveNex.UI.Reminders
{
    class DaysOfTheWeekListSource : INotifyPropertyChanged
    {
        public Weekday DayofTheWeek { get; set; }

        public string StringDayofTheWeek { get; set; }

        bool isSelectedForReminder;
        public bool IsSelectedForReminder
        {
            get { return isSelectedForReminder; }
            set
            {
                // PropertyChanged is raised on every set, even when the value is unchanged.
                isSelectedForReminder = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsSelectedForReminder"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;


        public DaysOfTheWeekListSource(Weekday day, string stringDay)
        {
            DayofTheWeek = day;
            StringDayofTheWeek = stringDay;
        }

    }
}
