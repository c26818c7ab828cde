/*
 * Lists a patient's missed and current reminder groups. When a reminder is tapped, it opens the
 * medication list page for every reminder that shares its description and times of day.
 */
using NorveNex.Models.Patients;
using NorveNex.Models.Reminders;
using NorveNex.UI.ReusableControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace NorveNex.UI.Reminders
{
    public partial class ReminderEditSelection : EVVORIOThemedContentPage
    {
        public ReminderEditSelection(GroupedReminderMedication current, GroupedReminderMedication missed)
        {
            InitializeComponent();

            ObservableCollection<GroupedReminderMedication> reminderTimes = new ObservableCollection<GroupedReminderMedication>();

            // Empty groups are left out, and missed reminders are listed before current ones.
            if(missed.Count > 0)
            {
                reminderTimes.Add(missed);
            }

            if(current.Count > 0)
            {
                reminderTimes.Add(current);
            }

            listOfReminders.ItemsSource = reminderTimes;
            BindingContext = this;
        }

        public async void ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The list stays disabled until the push finishes, so further taps cannot open
            // duplicate pages.
            listOfReminders.IsEnabled = false;
            var selectedItem = e.Item as ReminderMedication;

            List<Reminder> allreminders = Reminder.GetReminders();
            // IDs are compared in lower case, so a difference in letter case still matches.
            Reminder selectedReminder = allreminders.Where(r => r.ReminderID.ToLower() == selectedItem.ReminderID.ToLower()).ToList().FirstOrDefault();
            List<Reminder> requiredReminders = allreminders.Where(x => x.Description == selectedReminder.Description && x.TimesOfDayString == selectedReminder.TimesOfDayString).ToList();
            Patient forPatient = requiredReminders[0].Patient;

            // The list page is opened as step 1 of 3. Its callback closes the reminder popup
            // screens.
            await Navigation.PushAsync(new ReminderMedicationListPage(forPatient, requiredReminders, 1, 3, () =>
            {
                App.CloseReminderPopupScreens(true);
            }, selectedItem.ScheduleTracker));

            ((ListView)sender).SelectedItem = null;
            // Clearing the selection above lets the same row be tapped again.
            listOfReminders.IsEnabled = true;
        }
    }
}
