/*
 * Lets the user pick reminders from a missed group and a recent group and snooze them for a chosen
 * interval. The constructor shows only the groups that have rows, missed first. Tapping a row's
 * check toggles it and rebuilds selectedRemindersList, which SnoozeTappedAsync turns into one
 * stored SnoozeNotification before the reminder schedule is rebuilt. Tapping a row body opens
 * medication details, and isPushingChildPage tells OnDisappearing to keep the checks across that
 * visit. Any other disappearance unchecks every reminder in both groups and empties the selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NorveNex.Models.Reminders;
using NorveNex.UI.Medication;
using NorveNex.UI.ReusableControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Reminders
{
    public partial class ReminderSnoozeSelection : EVVORIOThemedContentPage
    {
        /// <summary>
        /// Reminder IDs that are currently checked, rebuilt in group order (missed, then recent) on
        /// every toggle and copied into the snooze record.
        /// </summary>
        private List<string> selectedRemindersList = new List<string>();
        private GroupedReminderMedication recentReminderGroup = new GroupedReminderMedication();
        private GroupedReminderMedication missedReminderGroup = new GroupedReminderMedication();
        /// <summary>
        /// Set just before the details page is pushed so that the OnDisappearing raised by that
        /// push keeps the user's checks; that call clears it again.
        /// </summary>
        private bool isPushingChildPage = false;



        public ReminderSnoozeSelection(GroupedReminderMedication current, GroupedReminderMedication missed)
        {
            InitializeComponent();

            ObservableCollection<GroupedReminderMedication> list = new ObservableCollection<GroupedReminderMedication>();
            recentReminderGroup = current;
            missedReminderGroup = missed;

            // Empty groups are left out so no header appears without rows; when both have rows,
            // missed reminders come first.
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
        }


        public async void ItemTapped(Object sender, ItemTappedEventArgs e)
        {
            // The list stays disabled until the push finishes so a second tap cannot open a second
            // details page; after the push the selection is cleared so the same row can be tapped
            // again.
            listOfReminders.IsEnabled = false;
            ReminderMedication thisReminderMedication = (ReminderMedication)e.Item;
            isPushingChildPage = true;
            await Navigation.PushAsync(new MedicationDetailsPage(thisReminderMedication.MedicationInfo, true));
            ((ListView)sender).SelectedItem = null;
            listOfReminders.IsEnabled = true;
        }

        async void SnoozeTappedAsync(System.Object sender, System.EventArgs e)
        {
            // Disabled for the whole handler so repeated taps cannot create duplicate snoozes;
            // every path falls through to re-enable it at the end.
            SnoozeButton.IsEnabled = false;

            if (selectedRemindersList.Count > 0)
            {
                // Before any duration is asked for, the limit is tested against the count
                // ReminderManager.InitialNotificationCount gives for all stored SnoozeNotification
                // records, plus one for this snooze.
                if (!ReminderManager.NoticationCountExceedsLimit
                    (ReminderManager.InitialNotificationCount
                     (RealmManager.Realm.All<SnoozeNotification>().ToList()) + 1))
                {
                    // Returns the tapped button text; anything other than the five durations lands
                    // in the default case below.
                    var action = await DisplayActionSheet("", "Cancel", null, "10 Minutes", "30 Minutes", "1 Hour", "4 Hours", "8 Hours");

                    DateTime result;
                    switch (action)
                    {
                        case "10 Minutes":
                            // Fire times are local clock times counted from now, e.g. "30 Minutes"
                            // chosen at 14:00 gives 14:30.
                            result = DateTime.Now.AddMinutes(10);
                            break;
                        case "30 Minutes":
                            result = DateTime.Now.AddMinutes(30);
                            break;
                        case "1 Hour":
                            result = DateTime.Now.AddHours(1);
                            break;
                        case "4 Hours":
                            result = DateTime.Now.AddHours(4);
                            break;
                        case "8 Hours":
                            result = DateTime.Now.AddHours(8);
                            break;
                        default:
                            // default(DateTime) equals DateTime.MinValue, so Cancel skips the save
                            // below and nothing is stored.
                            result = default;
                            break;
                    }

                    if (result != DateTime.MinValue)
                    {
                        // A fresh GUID string identifies each snooze, so snoozing the same
                        // reminders twice creates two separate records.
                        SnoozeNotification snoozeNotif = new SnoozeNotification
                        {
                            NotificationID = Guid.NewGuid().ToString(),
                            FireDate = result,
                        };
                        foreach (var reminderID in selectedRemindersList)
                            snoozeNotif.ReminderIDs.Add(reminderID);

                        // Realm only accepts adds inside a write transaction.
                        RealmManager.Realm.Write(() =>
                        {
                            RealmManager.Realm.Add(snoozeNotif);
                        });

                        App.CloseReminderPopupScreens(true);
                        // All ScheduledReminder records are deleted before ScheduleReminders runs,
                        // so the schedule is rebuilt from scratch rather than added to.
                        ScheduledReminder.DeleteAll();
                        ReminderManager.ScheduleReminders();
                    }
                }
                else
                {
                    await DisplayAlert("Error", "Could not snooze reminder, it would exceed the notification limit.", "Ok");
                }
            }
            else
            {
                await DisplayAlert("Select A Reminder", "Please select at least one reminder to snooze.", "OK");
            }

            SnoozeButton.IsEnabled = true;
        }

        private void OnCheckBoxCheckedChanged(System.Object sender, System.EventArgs e)
        {
            // The tapped ReminderMedication arrives as the TappedEventArgs parameter; any other
            // args type makes this cast throw.
            var tappedParameterReminder = (ReminderMedication)(((TappedEventArgs)e).Parameter);
            tappedParameterReminder.IsChecked = !tappedParameterReminder.IsChecked;
            // The selection is rebuilt from both groups after each toggle instead of patched, so
            // it matches the IsChecked flags; because it starts empty, Remove only drops an ID
            // that an earlier checked reminder in the same pass already added.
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
        }

        private async void ChangeTimesActivatedAsync(System.Object sender, System.EventArgs e)
        {
            // Passes the same group instances to the edit page; unlike ItemTapped this does not
            // set isPushingChildPage, so leaving for the edit page unchecks every reminder and
            // empties the selection.
            await Navigation.PushAsync(new ReminderEditSelection(recentReminderGroup, missedReminderGroup));
        }
    }
}
