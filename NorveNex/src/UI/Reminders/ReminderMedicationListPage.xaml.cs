/*
 * Shows a paged step where the user picks which of a patient's medications get reminders, with the
 * medications of any existing reminders already checked. The constructor and SelectMedications
 * both call PopulateUI, which rebuilds the list from the patient's medications and checks rows
 * whose name matches a pre-selected medication. The continue handler turns each checked medication
 * into a new reminder. It passes those reminders to the frequency step, along with the page
 * counters, the original reminders, the callback action and any scheduled reminder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorveNex.Models.Medication;
using NorveNex.Models.Patients;
using NorveNex.Models.Reminders;
using NorveNex.UI.Medication;
using NorveNex.UI.ReusableControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Reminders
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReminderMedicationListPage : EVVORIOThemedContentPage
    {
        Action _action;
        Patient _patient;
        List<Reminder> _reminders;
        int currentPage;
        int totalPages;
        EVVORIOPager pager;

        /// <summary>
        /// Stays null unless the constructor receives a scheduled reminder; this page only passes
        /// it on to the frequency step.
        /// </summary>
        ScheduledReminder ScheduledTracker;

        public ReminderMedicationListPage(Patient patient, List<Reminder> reminders, int currentpage, int totalpages, Action action, ScheduledReminder scheduledReminder = null)
        {
            InitializeComponent();
            _action = action;
            _patient = patient;
            _reminders = reminders;
            currentPage = currentpage;
            totalPages = totalpages;
            if (scheduledReminder != null)
            {
                ScheduledTracker = scheduledReminder;
            }
            // If reminders is null this stays empty, so nothing starts checked.
            List<MedicationInformation> medications = new List<MedicationInformation>();
            if (reminders != null)
            {

                foreach (Reminder reminder in reminders)
                {
                    medications.Add(reminder.Medication);
                }
            }

            PopulateUI(patient, medications, currentpage, totalpages);
        }

        /// <summary>
        /// Rebuilds the list with a new pre-selection, reusing the stored patient and page counters
        /// and the existing pager.
        /// </summary>
        public void SelectMedications(List<MedicationInformation> medications)
        {
            PopulateUI(_patient, medications, currentPage, totalPages);
        }

        async void PopulateUI(Patient patient, List<MedicationInformation> PreselectedMedications, int currentpage, int totalpages)
        {
            // The pager index is zero-based while page numbers are one-based: step 2 of 4 gives
            // pager index 1.
            if (pager == null)
                pager = new EVVORIOPager(currentpage - 1, totalpages);
            else
            {
                pager.CurrentPage = (currentPage - 1);
                pager.TotalPages = totalpages;
            }
            
            // This guard stops the pager from being added a second time when PopulateUI runs
            // again.
            if(pager != null && !pagerBar.Children.Contains(pager))
                pagerBar.Children.Add(pager);

            List<MedicationListViewSource> reminderMedicationsList = new List<MedicationListViewSource>();

            var results = await patient.GetMedicationsAsync(true, true);

            if (results != null && results.Count > 0)
            {

                for (int i = 0; i < results.Count; i++)
                {
                    // Uses the item's Realm instance when GetRealmInstance returns one, otherwise
                    // the fetched item itself.
                    reminderMedicationsList.Add(new MedicationListViewSource(results[i].GetRealmInstance() ?? results[i], true, true, false, false, false));
                }
            }

            if (PreselectedMedications != null && PreselectedMedications.Count > 0)
            {
                foreach (MedicationInformation medication in PreselectedMedications)
                {
                    // Matching is by exact dispensed item name, so every row with that name is
                    // checked; pre-selected names with no row are ignored.
                    foreach (MedicationListViewSource listmedication in reminderMedicationsList.Where(x => x.MedicationItemName == medication.DispensedItemName))
                    {
                        listmedication.IsSelectedForRefill = true;
                    }
                }
            }

            //need to refresh the List view
            ReminderMedicationListView.ItemsSource = reminderMedicationsList;
        }

        void ContinueReminderButton_Clicked(object sender, EventArgs e)
        {
            var SelectedMedications = ReminderMedicationListView.ReturnedCheckedItemList();
            List<Reminder> NewReminders = new List<Reminder>();

            if (SelectedMedications.Count > 0)
            {
                foreach (MedicationInformation medication in SelectedMedications)
                {
                    // Each new reminder gets a fresh GUID string as its ID.
                    NewReminders.Add(new Reminder { ReminderID = Guid.NewGuid().ToString(), Medication = medication, Patient = _patient });
                }
                // The next step is told it is one page further on.
                Navigation.PushAsync(new ReminderFrequencySelection(NewReminders, currentPage + 1, totalPages, _reminders, _action, ScheduledTracker));
            }
            else
            {
                // When nothing is checked, no page is pushed and only this alert is shown.
                DisplayAlert(AppResources.Error, AppResources.Reminders_MedicationList_ErrorText, AppResources.Okay);
            }
        }
    }
}
