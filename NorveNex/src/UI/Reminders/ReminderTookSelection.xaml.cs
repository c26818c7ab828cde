/*
 * Lets the user check off reminders from a missed group and a recent group, and shows the checked
 * count in the header as "Took (n)". Each toggle rebuilds selectedRemindersList from both groups.
 * isPushingChildPage, set before opening medication details or the edit page, stops OnDisappearing
 * from unchecking everything and resetting the header. Save rebuilds the reminder schedule and
 * then closes the reminder popup screens.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NorveNex.Models.Reminders;
using NorveNex.UI.Medication;
using NorveNex.UI.ReusableControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Reminders
{
    public partial class ReminderTookSelection : EVVORIOThemedContentPage
	{
        private List<string> selectedRemindersList = new List<string>();
        private GroupedReminderMedication recentReminderGroup = new GroupedReminderMedication();
        private GroupedReminderMedication missedReminderGroup = new GroupedReminderMedication();
        /// <summary>
        /// Set before each child page push, both details and edit, and consumed by the next
        /// OnDisappearing.
        /// </summary>
        private bool isPushingChildPage = false;


        public ReminderTookSelection(GroupedReminderMedication current, GroupedReminderMedication missed)
        {
            InitializeComponent();

            ObservableCollection<GroupedReminderMedication> list = new ObservableCollection<GroupedReminderMedication>();
            recentReminderGroup = current;
            missedReminderGroup = missed;

            // Only groups that have rows are shown, missed before recent.
            if (missedReminderGroup.Count > 0)
            {
                list.Add(missedReminderGroup);
            }
            if (recentReminderGroup.Count > 0)
            {
                list.Add(recentReminderGroup);
            }

            listOfReminders.ItemsSource = list;

            this.BindingContext = this;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (isPushingChildPage)
            {
                isPushingChildPage = false;
                return;
            }

            foreach (var reminder in recentReminderGroup)
            {
                reminder.IsChecked = false;
            }
            foreach (var reminder in missedReminderGroup)
            {
                reminder.IsChecked = false;
            }

            selectedRemindersList.Clear();
            // Because the list was just cleared, this always shows "Took (0)".
            PageHeader.Text = "Took (" + selectedRemindersList.Count.ToString() + ")";
        }


        public async void ItemTapped(System.Object sender, ItemTappedEventArgs e)
        {
            // The list is disabled during the push so only one details page opens per tap;
            // afterwards the selection is cleared so the row can be tapped again.
            listOfReminders.IsEnabled = false;
            ReminderMedication thisReminderMedication = (ReminderMedication)e.Item;
            isPushingChildPage = true;
            await Navigation.PushAsync(new MedicationDetailsPage(thisReminderMedication.MedicationInfo, true));
            ((ListView)sender).SelectedItem = null;
            listOfReminders.IsEnabled = true;
        }

		void SaveTapped(System.Object sender, System.EventArgs e)
		{
            SaveButton.IsEnabled = false;
            // Every ScheduledReminder is deleted and the schedule is rebuilt before the popup
            // screens close; the button toggle brackets this synchronous work.
            ScheduledReminder.DeleteAll();
            ReminderManager.ScheduleReminders();
            App.CloseReminderPopupScreens(true);
            SaveButton.IsEnabled = true;
        }

        private void OnCheckBoxCheckedChanged(System.Object sender, System.EventArgs e)
        {
            // Expects the tapped ReminderMedication as the TappedEventArgs parameter.
            var tappedParameterReminder = (ReminderMedication)(((TappedEventArgs)e).Parameter);
            tappedParameterReminder.IsChecked = !tappedParameterReminder.IsChecked;
            // Rebuilt from scratch on each toggle so the header count matches the IsChecked flags;
            // e.g. two missed and one recent reminder checked gives "Took (3)".
            selectedRemindersList.Clear();
            for (int x = 0; x < missedReminderGroup.Count; x++)
            {
                ReminderMedication reminder = missedReminderGroup[x];
                if (reminder.IsChecked)
                {
                    selectedRemindersList.Add(reminder.ReminderID);
                }
                else
                {
                    selectedRemindersList.Remove(reminder.ReminderID);
                }
            }
            for (int x = 0; x < recentReminderGroup.Count; x++)
            {
                ReminderMedication reminder = recentReminderGroup[x];
                if (reminder.IsChecked)
                {
                    selectedRemindersList.Add(reminder.ReminderID);
                }
                else
                {
                    selectedRemindersList.Remove(reminder.ReminderID);
                }
            }
            PageHeader.Text = "Took (" + selectedRemindersList.Count.ToString() + ")";
        }

        private async void ChangeTimesActivatedAsync(System.Object sender, System.EventArgs e)
        {
            // Keeps the checks and the header count when the user returns from the edit page.
            isPushingChildPage = true;
            await Navigation.PushAsync(new ReminderEditSelection(recentReminderGroup, missedReminderGroup));
        }
    }
}
