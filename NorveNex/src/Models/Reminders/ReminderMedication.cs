/*
 * Bindable row for one reminder medication. Only ImagePath and IsChecked raise PropertyChanged;
 * changes to the other auto-properties notify no binding.
 */
using System.ComponentModel;
using Xamarin.Forms;
using NorveNex.Models.Medication;

namespace NorveNex.Models.Reminders
{
    public class ReminderMedication : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        public string ReminderID { get; set; }

        public string RxName { get; set; }

        public string Description { get; set; }

        public string Directions { get; set; }

        public string BackgroundColor { get; set; }

        ImageSource _imagePath;

        private bool isChecked;

        public ImageSource ImagePath
        {
            get
            {
                return _imagePath;
            }
            set
            {
                _imagePath = value;
                // The literal name must match the property name for bound views to refresh.
                OnPropertyChanged("ImagePath");
            }
        }

        public bool HasCheckBox { get; set; }

        public bool Editable { get; set; }

        public MedicationInformation MedicationInfo { get; set; }

        public bool IsChecked
        {
            get { return this.isChecked; }
            // Raises the event directly rather than through OnPropertyChanged; like ImagePath, it
            // notifies on every set, even when the value is unchanged.
            set { this.isChecked = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked))); }
        }

        public ScheduledReminder ScheduleTracker { get; set; }

        /// <summary>The local time of day its tracker fired (the row's reminder time).</summary>
        public string ReminderTimeText => ScheduleTracker?.FireDate.LocalDateTime.ToShortTimeString();

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
