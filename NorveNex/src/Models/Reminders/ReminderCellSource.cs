using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace NorveNex.Models.Reminders
{
    /// <summary>
    /// One row of the reminder list: a group of reminders with the same schedule and times, and whether the
    /// list is in delete mode (its checkbox shown) or not.
    /// </summary>
    public class ReminderCellSource : INotifyPropertyChanged
    {
        string imageSource;
        bool isDeletable, isNotDeletable;

        public string DescriptionText { get; set; }

        public string TimeOfDayText { get; set; }

        public int NumberOfMedications { get; set; }

        public string MedicationNumberString => NumberOfMedications == 1 ? "1 medication" : NumberOfMedications + " medications";

        public string ImageSource { get => imageSource; set => Set(ref imageSource, value); }

        public bool IsDeletable { get => isDeletable; set => Set(ref isDeletable, value); }

        public bool IsNotDeletable { get => isNotDeletable; set => Set(ref isNotDeletable, value); }

        public event PropertyChangedEventHandler PropertyChanged;

        void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
