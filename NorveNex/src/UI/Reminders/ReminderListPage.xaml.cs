/*
 * Lists the stored reminders, one row per group of reminders that share a description and
 * time-of-day string, and lets the user delete groups or open the edit and create flows. Each time
 * the page appears, SetListView reloads reminders from storage, sorts them, collapses them into
 * groups and binds the rows. The page's mode lives only in button text: a delete button reading
 * Cancel or a bottom button titled Delete means delete mode, and the handlers compare these
 * against resource strings. Deleting a row removes every stored reminder that matches it, clears
 * their snooze notifications and trackers by ID, then reschedules reminders.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NorveNex.UI.ReusableControls;
using NorveNex.Models.Patients;
using System;
using NorveNex.Models.Reminders;
using NorveNex.UI.UIStandards;
using NorveNex.Models.Locations;
using NorveNex.UI.ReusableControls.PatientSelection;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NorveNex.Models.Settings;

namespace NorveNex.UI.Reminders
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReminderListPage : EVVORIOThemedContentPage
    {
        #region Properties

        /// <summary>
        /// Rows bound to ReminderListView. SetListView replaces this instance, so every change to
        /// it is followed by rebinding ItemsSource.
        /// </summary>
        ObservableCollection<ReminderCellSource> ReminderCollection = new ObservableCollection<ReminderCellSource>();
        /// <summary>
        /// Stored reminders, loaded once by the initializer and reloaded before lookups and after
        /// deletions. The edit flow reads matching reminders from this list.
        /// </summary>
        List<Reminder> RealmRemindersList = Reminder.GetReminders();
        /// <summary>
        /// Holds the first reminder of each group, one per visible row, and is kept in step as rows
        /// are deleted.
        /// </summary>
        List<Reminder> GroupedRemindersList = new List<Reminder>();

        #endregion

        #region Constructors

        public ReminderListPage()
        {
            InitializeComponent();

            explanationBox.Text = AppResources.SetReminder_LabelText;

            // The collection was just created by its initializer, so this sets the empty-state
            // text before any data is loaded. SetListView decides later whether the label is
            // visible.
            if (ReminderCollection == null || ReminderCollection.Count == 0)
            {
                label.Text = AppResources.NoReminder_LabelText;
                label.FontSize = 18;
            }

            OnboardingStatus.ReportIfStillIncomplete();
        }

        #endregion

        #region Functions

        public void SetListView()
        {
            // The rows and the reminder list are rebuilt from scratch on every call, so nothing
            // from an earlier call carries over.
            ReminderCollection = new ObservableCollection<ReminderCellSource>();
            RealmRemindersList = Reminder.GetReminders();

            // Sorting comes before grouping, so rows appear in the sorted order of each group's
            // first member.
            RealmRemindersList = SortReminders(RealmRemindersList);

            //Create list with remindes grouped by the same description and time of day
            GroupedRemindersList = new List<Reminder>();
            foreach (Reminder scheduled in RealmRemindersList)
            {
                // The matches include the reminder itself, so a reminder with no twin gives a
                // count of 1.
                List<Reminder> remindersWithSameData = RealmRemindersList.Where(x => x.Description == scheduled.Description && x.TimesOfDayString == scheduled.TimesOfDayString).ToList();

                bool exist = false;
                // A reminder with a count of 1 is always added. A reminder with a larger count is
                // skipped once an earlier member of its group is already in GroupedRemindersList.
                if (remindersWithSameData.Count > 1)
                {
                    if (GroupedRemindersList.Where(x => x.Description == scheduled.Description && x.TimesOfDayString == scheduled.TimesOfDayString).ToList().Count > 0)
                    {
                        exist = true;
                    }
                }

                if (!exist)
                {
                    // Example: "Aspirin" at 8:00 twice and "Vitamin" at 21:00 once. The first
                    // Aspirin adds a row with NumberOfMedications 2, the second is skipped, and
                    // Vitamin adds a row with 1, giving two rows.
                    GroupedRemindersList.Add(scheduled);

                    // New rows start unchecked and outside delete mode. IsDeletable and
                    // IsNotDeletable are always set as opposites.
                    ReminderCollection.Add(new ReminderCellSource()
                    {
                        DescriptionText = scheduled.Description,
                        TimeOfDayText = scheduled.TimesOfDayString,
                        NumberOfMedications = remindersWithSameData.Count,
                        ImageSource = "ic_unselected_checkbox.png",
                        IsDeletable = false,
                        IsNotDeletable = true
                    });
                }
            }

            this.ReminderListView.ItemsSource = ReminderCollection;

            // With no rows, the empty label is shown and the delete button is disabled, so delete
            // mode cannot be entered on an empty list.
            if (ReminderCollection == null || ReminderCollection.Count == 0)
            {
                label.Text = AppResources.NoReminder_LabelText;
                label.FontSize = 18;
                label.IsVisible = true;
                deleteButton.IsEnabled = false;

            }
            else
            {
                label.IsVisible = false;
                deleteButton.IsEnabled = true;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloading on each appearance makes changes made on pushed pages show up when
            // navigation returns here.
            SetListView();
        }


        //Function to sort remiders (Take to medicine reminders with the same dose are grouped together)
        List<Reminder> SortReminders(List<Reminder> reminders)
        {
            // Builds the result by insertion: each incoming reminder goes in at an index equal to
            // the number of already-sorted entries whose Type is not greater and whose first
            // TimeOfDay is strictly earlier.
            List<Reminder> sortedReminders = new List<Reminder>();
            foreach (Reminder reminder in reminders)
            {
                // The first reminder simply starts the list.
                if (sortedReminders.Count == 0)
                {
                    sortedReminders.Add(reminder);
                }
                else
                {
                    int index = 0;
                    foreach (Reminder reminderSorted in sortedReminders)
                    {
                        // TimeOfDay[0] is read for both sides, so every reminder needs at least
                        // one time. Example: sorted [X type 1 at 9:00], incoming Y type 1 at 8:00;
                        // X is not earlier, so index stays 0 and Y goes in front of X.
                        if (reminderSorted.Type <= reminder.Type && DateTimeOffset.Compare(reminderSorted.TimeOfDay[0], reminder.TimeOfDay[0]) < 0)
                        {
                            index++;
                        }
                    }

                    if (index <= sortedReminders.Count)
                    {
                        sortedReminders.Insert(index, reminder);
                    }
                    else
                    {
                        sortedReminders.Add(reminder);
                    }
                }
            }

            return sortedReminders;
        }


        #region Event handlers

        private void NavButton_Clicked(object sender, EventArgs e)
        {
            // The delete button reading Delete means normal mode, so this branch enters delete
            // mode: the button becomes Cancel and the bottom button turns into a red Delete
            // action.
            if (deleteButton.Text == AppResources.Delete)
            {
                deleteButton.Text = AppResources.Cancel;
                bottomButton.ButtonBackgroundColor = ColorConstants.DeleteRedButtonBackground;
                bottomButton.ArrowsColor = ColorConstants.DeleteRedButtonArrows;
                bottomButton.TitleText = AppResources.Delete;

                // Flips every row to show its checkbox instead of its normal content.
                foreach (ReminderCellSource cellSource in ReminderCollection)
                {
                    cellSource.IsDeletable = true;
                    cellSource.IsNotDeletable = false;
                }

                // Setting ItemsSource to null and then back makes the list view rebuild its cells
                // from the changed row objects. The same pair appears wherever rows change.
                this.ReminderListView.ItemsSource = null;
                this.ReminderListView.ItemsSource = ReminderCollection;
            }
            else
            {

                // Leaves delete mode and restores the bottom button to its create-new look and
                // text.
                deleteButton.Text = AppResources.Delete;
                bottomButton.ButtonBackgroundColor = ColorConstants.ButtonPrimaryColor1;
                bottomButton.ArrowsColor = ColorConstants.ButtonDefaultArrows;
                bottomButton.TitleText = AppResources.CreateNewReminder_ButtonText;

                foreach (ReminderCellSource cellSource in ReminderCollection)
                {
                    cellSource.IsDeletable = false;
                    cellSource.IsNotDeletable = true;
                    // Clears every check mark, so the next delete mode starts with nothing
                    // selected.
                    cellSource.ImageSource = "ic_unselected_checkbox.png";
                }

                this.ReminderListView.ItemsSource = null;
                this.ReminderListView.ItemsSource = ReminderCollection;
            }
        }

        private void ReminderListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var selectedReminder = e.Item as ReminderCellSource;


            // In delete mode a tap only toggles the row's checkbox image. That image path is the
            // selection state that BottomButton_Clicked later reads.
            if (deleteButton.Text == AppResources.Cancel)
            {
                if (selectedReminder.ImageSource == "ic_unselected_checkbox.png")
                {
                    selectedReminder.ImageSource = "ic_checked_checkbox.png";
                }
                else
                {
                    selectedReminder.ImageSource = "ic_unselected_checkbox.png";
                }
                this.ReminderListView.ItemsSource = null;
                this.ReminderListView.ItemsSource = ReminderCollection;
            }
            else
            {
               //Go to edit screen
               List<Reminder> selectedReminders = RealmRemindersList.Where(x => x.Description == selectedReminder.DescriptionText && x.TimesOfDayString == selectedReminder.TimeOfDayText).ToList();
               // All reminders in a group share a description and time string. The patient comes
               // from the first match, which needs at least one stored reminder still matching the
               // row.
               Patient patient = selectedReminders[0].Patient;

               // Opens the editor with the whole group. The completion action removes each page
               // sitting just below the top until this page is directly below it, then pops the
               // top page. Example: stack [this, A, B, C] loses B, then A, leaving [this, C], and
               // popping C returns here.
               Navigation.PushAsync(new ReminderMedicationListPage((Patient)patient, selectedReminders, 1, 3, new Action(async () =>
                {
                    while (Navigation.NavigationStack[Navigation.NavigationStack.Count - 2] != this)
                    {
                        Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                    }

                    await Navigation.PopAsync();
                })));
            }

            ((Xamarin.Forms.ListView)sender).SelectedItem = null;
        }


        #region Create new / Delete buttons

        private void BottomButton_Clicked(object sender, EventArgs e)
        {
            // The bottom button titled Delete means delete mode, so this branch deletes the
            // checked rows. Any other title starts creating a reminder.
            if (bottomButton.TitleText == AppResources.Delete)
            {
                int numberSelected = 0;

                // Checked rows are removed from this copy, because the original collection cannot
                // change while it is being iterated.
                ObservableCollection<ReminderCellSource> tempcollection = new ObservableCollection<ReminderCellSource>(ReminderCollection);

                foreach (ReminderCellSource cellSource in ReminderCollection)
                {
                    // Reloading on each pass keeps the matching below from picking up reminders
                    // already removed for an earlier row.
                    RealmRemindersList = Reminder.GetReminders();

                    if (cellSource.ImageSource == "ic_checked_checkbox.png")
                    {
                        numberSelected++;

                        //Select all the reminders with same dose
                        List<Reminder> remindersGroupedToDelete = GroupedRemindersList.Where(x => x.Description == cellSource.DescriptionText && x.TimesOfDayString == cellSource.TimeOfDayText).ToList();
                        // Selects every stored reminder in the row's group, so deleting one row
                        // can remove several reminders.
                        List<Reminder> remindersToDelete = RealmRemindersList.Where(x => x.Description == cellSource.DescriptionText && x.TimesOfDayString == cellSource.TimeOfDayText).ToList();

                        List<string> reminderIDs = new List<string>();
                        foreach (var rReminder in remindersToDelete)
                        {
                            reminderIDs.Add(rReminder.ReminderID);


                            // Each reminder is removed in its own write transaction. Its ID is
                            // collected first for the cleanup that follows.
                            RealmManager.Realm.Write(() =>
                            {
                                RealmManager.Realm.Remove(rReminder);
                            });

                        }

                        // Removes the snooze notifications and trackers that belong to the deleted
                        // reminders.
                        if (reminderIDs.Count > 0)
                        {
                            SnoozeNotification.DeleteNotificationWithReminderIDs(RealmManager.Realm, reminderIDs);
                            ScheduledReminder.DeleteTrackerWithReminderIDs(RealmManager.Realm, reminderIDs);
                        }

                        tempcollection.Remove(cellSource);

                        // Drops the group's representative so GroupedRemindersList keeps one entry
                        // per remaining row.
                        if (remindersGroupedToDelete.Count > 0)
                        {
                            GroupedRemindersList.Remove(remindersGroupedToDelete[0]);
                        }

                    }
                }

                if (numberSelected > 0)
                {
                    // The delete button still reads Cancel here, so this call leaves delete mode
                    // on the old rows before the pruned copy replaces them.
                    NavButton_Clicked(sender, e);
                    ReminderCollection = new ObservableCollection<ReminderCellSource>(tempcollection);

                    this.ReminderListView.ItemsSource = null;
                    this.ReminderListView.ItemsSource = ReminderCollection;
                }
                else
                {
                    // With nothing checked, an alert is shown and the page stays in delete mode.
                    // The early return skips rescheduling.
                    DisplayAlert(AppResources.SelectReminder_AlertTitle, AppResources.NoRemindersSelected_AlertText, AppResources.Okay);
                    return;
                }

                // When the last row is deleted, the empty-state label is shown and the delete
                // button is disabled.
                if (ReminderCollection == null || ReminderCollection.Count == 0)
                {
                    label.Text = AppResources.NoReminder_LabelText;
                    label.FontSize = 18;
                    label.IsVisible = true;
                    deleteButton.IsEnabled = false;
                }

                RealmRemindersList = Reminder.GetReminders();
                // Reminders are rescheduled after storage changes so the schedule reflects the
                // deletions.
                ReminderManager.ScheduleReminders();
            }
            else
            {
                CreateNewReminder();
            }
        }


        private async void CreateNewReminder()
        {
            // The user first picks a location. The callback then loads that location's patients
            // and branches on how many there are.
            await ExistingLocationSelectionPage.ChooseLocation(Navigation,
                                                         async (Location Location) =>
                                                         {
                                                             var patients = await Location.GetPatientsAsync(true);

                                                             // With several patients, a selection list is shown
                                                             // without an everyone option, and the first chosen
                                                             // patient is used.
                                                             if (patients.Count > 1)
                                                             {
                                                                 var patientSelect = new PatientSelectionList(AppResources.PS_Reminder, Location, showEveryoneOption: false);

                                                                 await PatientSelectionList.ChoosePatient(patientSelect, async (List<Patient> patientList) =>
                                                                 {
                                                                     // Passing null instead of a reminder list opens the
                                                                     // editor to create a reminder rather than edit one.
                                                                     // The completion action unwinds the stack back to
                                                                     // this page, as in the edit flow.
                                                                     await Navigation.PushAsync(new ReminderMedicationListPage(patientList.FirstOrDefault(), null, 1, 3, new Action(async () =>
                                                                     {
                                                                         while (Navigation.NavigationStack[Navigation.NavigationStack.Count - 2] != this)
                                                                         {
                                                                             Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                                                                         }

                                                                         await Navigation.PopAsync();
                                                                     })));
                                                                 });
                                                             }
                                                             else if (patients.Count == 1)
                                                             {
                                                                 // With exactly one patient the selection step is
                                                                 // skipped. With none, the error alert below is shown
                                                                 // instead.
                                                                 await Navigation.PushAsync(new ReminderMedicationListPage(patients[0], null, 1, 3, new Action(async () =>
                                                                 {
                                                                     while (Navigation.NavigationStack[Navigation.NavigationStack.Count - 2] != this)
                                                                     {
                                                                         Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                                                                     }

                                                                     await Navigation.PopAsync();
                                                                 })));
                                                             }
                                                             else
                                                             {
                                                                 await DisplayAlert(AppResources.AdvancedResponse_DefaultErrorTitle, AppResources.NoPatientsFound_AlertText, AppResources.Okay);
                                                             }
                                                         }, instructionText: AppResources.LocationSelectionPage_InstructionText);


        }

        /// <summary>
        /// Handles the per-row context menu action, whose CommandParameter carries the row. It
        /// deletes that row's group the same way BottomButton_Clicked does, without entering delete
        /// mode.
        /// </summary>
        private void Delete_Clicked(object sender, EventArgs e)
        {
            RealmRemindersList = Reminder.GetReminders();
            var menuItem = ((MenuItem)sender);
            ReminderCellSource cellSource = (ReminderCellSource)menuItem.CommandParameter;

            // Finds the group's representative so it can be dropped from GroupedRemindersList
            // after the deletion.
            List<Reminder> scheduledReminderGreped = GroupedRemindersList.Where(x => x.Description == cellSource.DescriptionText && x.TimesOfDayString == cellSource.TimeOfDayText).ToList();

            //Select all the reminders with same dose
            List<Reminder> remindersToDelete = RealmRemindersList.Where(x => x.Description == cellSource.DescriptionText && x.TimesOfDayString == cellSource.TimeOfDayText).ToList();

            List<string> reminderIDs = new List<string>();
            foreach (var rReminder in remindersToDelete)
            {
                reminderIDs.Add(rReminder.ReminderID);

                RealmManager.Realm.Write(() =>
                {
                    RealmManager.Realm.Remove(rReminder);
                });

            }

            if (reminderIDs.Count > 0)
            {
                SnoozeNotification.DeleteNotificationWithReminderIDs(RealmManager.Realm, reminderIDs);
                ScheduledReminder.DeleteTrackerWithReminderIDs(RealmManager.Realm, reminderIDs);
            }

            // The row can be removed straight from the bound collection because nothing is
            // iterating over it here.
            ReminderCollection.Remove(cellSource);

            if (scheduledReminderGreped.Count > 0)
            {
                GroupedRemindersList.Remove(scheduledReminderGreped[0]);
            }

            // Shows the empty state once the last row is deleted.
            if (ReminderCollection == null || ReminderCollection.Count == 0)
            {
                label.Text = AppResources.NoReminder_LabelText;
                label.FontSize = 18;
                label.IsVisible = true;
                deleteButton.IsEnabled = false;
            }

            RealmRemindersList = Reminder.GetReminders();

            // Reschedules reminders from the updated store after the deletions.
            ReminderManager.ScheduleReminders();
        }

        #endregion


        #endregion

        #endregion
    }
}
