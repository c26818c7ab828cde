using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NorveNex.DependencyServices;
using NorveNex.Models.Reminders;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NorveNex.UI.ReusableControls;

namespace NorveNex.UI
{
    /// <summary>
    /// The Reminder Page for setting times with a subsection for previously saved
    /// times in reminders
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReminderTimePage : EVVORIOThemedContentPage
    {
        /// <summary>
        /// <see cref="ReminderTimePage"/> collection to list the most common times for reminders
        /// </summary>
        private ObservableCollection<ReminderTimeListViewSource> FirstReminderTimeCollection
            = new ObservableCollection<ReminderTimeListViewSource>();

        /// <summary>
        /// <see cref="ReminderTimePage"/> collection to list the less common times for reminders
        /// </summary>
        private ObservableCollection<ReminderTimeListViewSource> SecondreminderTimeCollection
            = new ObservableCollection<ReminderTimeListViewSource>();

        /// <summary>
        /// List of the new <see cref="Reminder"/>s to be saved
        /// </summary>
        private List<Reminder> NewReminders;

        /// <summary>
        /// <see cref="List{Reminder}"/> of previously saved reminders to edit and display.  Can
        /// be <c>null</c> if they are all brand new
        /// </summary>
        private List<Reminder> PrevReminders;

        /// <summary>
        /// The action to do upon returning
        /// </summary>
        private Action Action;

        /// <summary>
        /// Resource to track this reminder's relationship with its <see cref="ScheduledReminder"/>
        /// </summary>
        private ScheduledReminder ScheduledTracker;

        /// <summary>
        /// Flag to determine if all previous reminder times have been validated.  Used only for <see cref="Reminder"/>s
        /// of <see cref="ReminderType.OneTime"/>.
        /// </summary>
        private bool AllPreviousReminderTimesSet = false;

        /// <summary>
        /// Counter to keep track of processed PreviousReminderTimes processed
        /// </summary>
        private int PreviousReminderTimesCounter = 0;

        /// <summary>
        /// Sets up the view from the parameters passed in
        /// </summary>
        /// <param name="passedReminders">Reminders being built (can&apos;t be <c>null</c>)</param>
        /// <param name="currentpage">The current page in the process of setting up reminders</param>
        /// <param name="totalpages">The total pages needed to set up reminders</param>
        /// <param name="previousReminders">Reminders that were previously set, only needed for editing. Can be <c>null</c></param>
        /// <param name="action">Action to be performed once this page has been popped off the navigation stack</param>
        /// <param name="scheduledReminder">Only passed in for reminder editing.  Can be <c>null</c></param>
        public ReminderTimePage(List<Reminder> passedReminders, int currentpage, int totalpages, List<Reminder> previousReminders, Action action,
            ScheduledReminder scheduledReminder = null)
        {
            InitializeComponent();

            Action = action;

            EVVORIOPager pager = new EVVORIOPager(currentpage, totalpages);
            Grid.SetRow(pager, 0);
            bottomBar.Children.Add(pager);

            if(scheduledReminder != null)
            {
                ScheduledTracker = scheduledReminder;
            }

            NewReminders = passedReminders;
            PrevReminders = previousReminders;

            FirstReminderTimeCollection.Add(new ReminderTimeListViewSource(1));

            // starting at 1 because one is created above
            for (int counter = 1; counter < 6; counter++)
            {
                SecondreminderTimeCollection.Add(new ReminderTimeListViewSource(counter + 1));
            }

            if (PrevReminders != null)
            {
                bool firstRow = true;

                for (int index = 0; index < PrevReminders[0].TimeOfDay.Count; index++)
                {
                    // the first saved time goes in the first list, the rest in the second
                    if (firstRow)
                    {
                        FirstReminderTimeCollection[0].AlertTime = 
                            PrevReminders[0].TimeOfDay[index].ToLocalTime().ToString("h: mm tt");
                        firstRow = false;
                    }
                    else
                    {
                        SecondreminderTimeCollection[index - 1].AlertTime = 
                            PrevReminders[0].TimeOfDay[index].ToLocalTime().ToString("h: mm tt");
                    }
                }
            }
            else
            {
                // new reminders, no need to check previous
                AllPreviousReminderTimesSet = true;
            }

            firstTimeListView.ItemsSource = FirstReminderTimeCollection;
            secondTimeListView.ItemsSource = SecondreminderTimeCollection;
        }

        /// <summary>
        /// Validates the <see cref="Reminder"/> time(s) to ensure they are set where necessary,
        /// or saves them if everything is OK to proceed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            bool emptyFirstTime = false;
            bool setAddtlTimes = true;
            bool timePassed = false;

            // second time fields only show up if a first time is set so the user
            // shouldn't be able to set the second time without setting a first time
            // However they may set the first time and not set the second time
            emptyFirstTime = String.IsNullOrEmpty(FirstReminderTimeCollection[0].AlertTime);

            if (!emptyFirstTime && 
                NewReminders[0].Type.Equals(ReminderType.OneTime) &&
                DateTime.TryParse(FirstReminderTimeCollection[0].AlertTime, out _))
            {
                timePassed = NewReminders[0].OneTimeDate.Date
                    .Add(DateTime.Parse(FirstReminderTimeCollection[0].AlertTime).TimeOfDay)
                    < DateTime.Now;
            }

            foreach (var element in SecondreminderTimeCollection)
            {
                if(element.AlertTime != null && element.AlertTime != "")
                {
                    setAddtlTimes = false;

                    if (NewReminders[0].Type.Equals(ReminderType.OneTime) &&
                        DateTime.TryParse(element.AlertTime, out _))
                    {
                        if (NewReminders[0].OneTimeDate.Date
                            .Add(DateTime.Parse(element.AlertTime).TimeOfDay)
                            < DateTime.Now)
                        {
                            timePassed = true;
                        }
                    }
                }
            }

            // emptyFirstTime AND !setAddtlTimes catches the case where both first and
            // second times are empty. The second is for where the first time was
            // left empty but not the second time
            if(!emptyFirstTime || (!setAddtlTimes && !emptyFirstTime))
            {
                // time has been set, let's check if it has passed if it's a one time reminder
                if(!timePassed || !NewReminders[0].Type.Equals(ReminderType.OneTime))
                {
                    bool timeValidationSuccess = true;

                    foreach(var reminder in NewReminders)
                    {
                        reminder.TimeOfDay.Clear();

                        foreach(ReminderTimeListViewSource element in firstTimeListView.ItemsSource)
                        {
                            if(!String.IsNullOrEmpty(element.AlertTime) && DateTime.TryParse(element.AlertTime, out _))
                            {
                                reminder.TimeOfDay.Add(Convert.ToDateTime(element.AlertTime));
                            }
                            else
                            {
                                timeValidationSuccess = false;
                            }
                        }
                        foreach (ReminderTimeListViewSource element in secondTimeListView.ItemsSource)
                        {
                            if (!String.IsNullOrEmpty(element.AlertTime) && DateTime.TryParse(element.AlertTime, out _))
                            {
                                if (!reminder.TimeOfDay.Contains(Convert.ToDateTime(element.AlertTime)))
                                {
                                    reminder.TimeOfDay.Add(Convert.ToDateTime(element.AlertTime));
                                }
                                else
                                {
                                    timeValidationSuccess = false;
                                }

                            }
                        }
                    }

                    // list of reminder ids, used to subtract from the total count
                    // since they'll be replaced with a new id
                    List<String> existingReminderIdList = new List<String>();

                    if (PrevReminders != null)
                    {
                        foreach(Reminder reminder in PrevReminders)
                        {
                            existingReminderIdList.Add(reminder.ReminderID);
                        }
                    }

                    // reminder manager will also handle when it fires
                    bool notificationLimit =
                        ReminderManager.NoticationCountExceedsLimit(ReminderManager.InitialNotificationCount(
                            RealmManager.Realm.All<SnoozeNotification>().ToList(), null, existingReminderIdList)
                            + ReminderManager.CountNotificationsFor(NewReminders));

                    if (!notificationLimit && timeValidationSuccess)
                    {
                        // it's fine, proceed to save and leave the page
                        if (PrevReminders != null)
                        {
                            // get rid of the existing reminders
                            foreach (var reminder in PrevReminders)
                            {
                                // if there is a snooze tied to the previous reminder
                                // that snooze should be removed
                                List<SnoozeNotification> snoozeNotifications =
                                    RealmManager.Realm.All<SnoozeNotification>().ToList();

                                if(snoozeNotifications.Count > 0)
                                {
                                    foreach(SnoozeNotification snooze in snoozeNotifications)
                                    {
                                        if (snooze.ReminderIDs.Contains(reminder.ReminderID))
                                        {
                                            RealmManager.Realm.Write(() =>
                                            {
                                                snooze.ReminderIDs.Remove(reminder.ReminderID);

                                                if(snooze.ReminderIDs.Count == 0)
                                                {
                                                    RealmManager.Realm.Remove(snooze);
                                                }
                                            });
                                        }
                                    }
                                }

                                RemoveReminderHandleTracker(reminder);
                            }
                        }

                        foreach (var reminder in NewReminders)
                        {
                            SaveReminder(reminder);
                        }

                        ILoadingScreen loadingScreen = DependencyService.Get<ILoadingScreen>();
                        await loadingScreen.ShowLoadingScreen(AppResources.LoadingMessage_SaveReminder, null, null);
                        await ReminderManager.ScheduleReminders();
                        await loadingScreen.HideLoadingScreen();

                        Action.Invoke();
                    }
                    else
                    {
                        if (timeValidationSuccess)
                        {
                            await DisplayAlert(AppResources.Error, AppResources.TimeSelectionReminder_ReminderLimitExceeded_ErrorText, AppResources.Okay);
                        }
                        else
                        {
                            await DisplayAlert(AppResources.Error, AppResources.TimeSelectionReminder_InvalidReminderTimeSet, AppResources.Okay);
                        }
                    }
                }
                else
                {
                    // both set but time has passed for the first
                    await DisplayAlert(AppResources.Error, AppResources.TimeSelectionReminder_TimePassed_ErrorText, AppResources.Okay);
                }
            }
            else
            {
                if (emptyFirstTime && setAddtlTimes)
                {
                    await DisplayAlert(AppResources.Error, AppResources.TimeSelectionReminder_NoReminderSet_ErrorText, AppResources.Okay);
                }
                else
                {
                    // addtl times are set but no first time
                    if (emptyFirstTime)
                    {
                        await DisplayAlert(AppResources.Error, AppResources.TimeSelectionReminder_NoFirstReminderSet_ErrorText, AppResources.Okay);
                    }
                    else
                    {
                        if (timePassed && NewReminders[0].Type.Equals(ReminderType.OneTime))
                        {
                            await DisplayAlert(AppResources.Error, AppResources.TimeSelectionReminder_TimePassed_ErrorText, AppResources.Okay);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves reminder passed in. If a reminder with the same
        /// medication and description are found, this consolidates
        /// in order to reduce redundancy and save notification space
        /// </summary>
        private void SaveReminder(Reminder reminder)
        {
            List<Reminder> realmList = RealmManager.All<Reminder>().ToList();

            DuplicateReminderCheck(realmList, reminder, () =>
            {
                List<Reminder> duplicateReminderList = realmList.Where(r => 
                    r.Medication.ID == reminder.Medication.ID 
                    && r.Type == reminder.Type 
                    && r.Description == reminder.Description)
                    .ToList();

                if (duplicateReminderList.Count > 0)
                {
                    // consolidate
                    List<TimeSpan> allTimes = new List<TimeSpan>();
                    List<String> oldReminderIds = new List<String>();

                    // iterate through others, and the current one
                    // to compile the new list
                    foreach (Reminder r in duplicateReminderList)
                    {
                        foreach (DateTimeOffset time in r.TimeOfDay)
                        {
                            allTimes.Add(time.ToLocalTime().TimeOfDay);
                        }
                        oldReminderIds.Add(r.ReminderID);
                    }

                    foreach (DateTimeOffset time in reminder.TimeOfDay)
                    {
                        // conversion and truncating necessary to have uniform entries
                        allTimes.Add(time.ToLocalTime().TimeOfDay);
                    }


                    // get rid of duplicate times AND sort
                    List<TimeSpan> allTimesSorted = allTimes.Distinct().OrderBy(x => x).ToList();

                    // break into lists of 6 entries to create consolidated reminders for
                    // layout purposes
                    List<List<TimeSpan>> timesOrganized = new List<List<TimeSpan>>();

                    for (int i = 0; i < allTimesSorted.Count; i += 6)
                    {
                        timesOrganized.Add(allTimesSorted.GetRange(i, Math.Min(6, allTimesSorted.Count - i)));
                    }

                    List<Reminder> newConsolidatedReminders = new List<Reminder>();

                    foreach (List<TimeSpan> day in timesOrganized)
                    {
                        Reminder newReminder = new Reminder
                        {
                            ReminderID = Guid.NewGuid().ToString(),
                            DayOfMonth = reminder.DayOfMonth,
                            OneTimeActualFireDate = reminder.OneTimeActualFireDate,
                            OneTimeDate = reminder.OneTimeDate,
                            Medication = reminder.Medication,
                            Patient = reminder.Patient,
                            Type = reminder.Type,
                        };
                        newReminder.SetWeekdays(reminder.Weekdays);

                        List<DateTimeOffset> newTimeOfDaySet = new List<DateTimeOffset>();

                        foreach (TimeSpan thisDay in day)
                        {
                            newTimeOfDaySet.Add(new DateTimeOffset(
                                DateTime.Now.Date).Add(thisDay));
                        }
                        ((List<DateTimeOffset>)newReminder.TimeOfDay).AddRange(newTimeOfDaySet);
                        newConsolidatedReminders.Add(newReminder);
                    }

                    List<SnoozeNotification> snoozeNotifications =
                        RealmManager.Realm.All<SnoozeNotification>().ToList();

                    // handle snooze
                    if (snoozeNotifications.Count > 0)
                    {
                        foreach (SnoozeNotification snooze in snoozeNotifications)
                        {
                            foreach (String id in oldReminderIds)
                            {
                                if (snooze.ReminderIDs.Contains(id))
                                {
                                    RealmManager.Realm.Write(() =>
                                    {
                                        snooze.ReminderIDs.Remove(id);

                                        // arbitrarily just add the first consolidated
                                        // new one ID because it doesn't matter
                                        // which one manages the snooze
                                        snooze.ReminderIDs.Add(newConsolidatedReminders[0].ReminderID);
                                    });
                                }
                            }
                        }
                    }

                    // save new consolidated reminders
                    foreach (Reminder r in duplicateReminderList)
                    {
                        RemoveReminderHandleTracker(r);
                    }
                    foreach (Reminder r in newConsolidatedReminders)
                    {
                        SaveReminderToRealmHandleTracker(r);
                    }
                }
                else
                {
                    // no redundant reminders found - save as normal
                    SaveReminderToRealmHandleTracker(reminder);
                }
            });
        }

        /// <summary>
        /// Helper to <see cref="SaveReminder"/> to perform
        /// the saving and handle the 
        /// <see cref="ScheduledReminder"/> tracker
        /// </summary>
        private void SaveReminderToRealmHandleTracker(Reminder reminder)
        {
            RealmManager.Realm.Write(() =>
            {
                RealmManager.Realm.Add(reminder, false);

                if(ScheduledTracker != null)
                {
                    ScheduledTracker.ReminderIDs.Add(reminder.ReminderID);
                }
            });
        }

        /// <summary>
        /// Helper to <see cref="SaveReminder"/> to perform removal
        /// and handle the 
        /// <see cref="ScheduledReminder"/> tracker
        /// </summary>
        private void RemoveReminderHandleTracker(Reminder reminder)
        {
            RealmManager.Realm.Write(() =>
            {
                if (ScheduledTracker != null)
                {
                    ScheduledTracker.ReminderIDs.Remove(reminder.ReminderID);
                }

                RealmManager.Realm.Remove(reminder);
            });
        }

        private void DuplicateReminderCheck(List<Reminder> realmList, Reminder reminder, Action action)
        {
            List<Reminder> dupeCheckList = realmList.Where(x =>
                x.Medication.ID == reminder.Medication.ID &&
                x.Description == reminder.Description &&
                x.TimesOfDayString == reminder.TimesOfDayString
                ).ToList();

            // The count to make sure this isn't an edited reminder that is
            // just having the text changed but the time remains the same
            if (dupeCheckList.Count == 0 && action != null)
                action.Invoke();
        }

        /// <summary>
        /// Subotask for when the text is changed in an entry to validate the entry
        /// as a time if needed
        /// </summary>
        private void datePickerEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(NewReminders[0].Type == ReminderType.OneTime)
            {
                if (AllPreviousReminderTimesSet)
                {
                    DateTime now = DateTime.Now;

                    if (e.NewTextValue != null && e.NewTextValue != "" &&
                        DateTime.TryParse(e.NewTextValue, out _))
                    {
                        if (NewReminders[0].OneTimeDate.Date
                            .Add(DateTime.Parse(e.NewTextValue).TimeOfDay) < now)
                        {
                            DisplayAlert(AppResources.Error, AppResources.TimeSelectionReminder_TimePassedSingular_ErrorText, AppResources.Okay);
                        }
                    }
                }
                else
                {
                    // first there are two empty entry fields by default which are bypassed here
                    // to avoid the skipping the second read of PreviousReminderTimes coupled with False always being set
                    // to AllPreviousReminderTimesSet so the first check of a time occurs in 
                    // this method if TimesOfDay actually contains any date (otherwise the first entry might
                    // already have a time and it would be ignored)
                    if (PrevReminders != null && PreviousReminderTimesCounter 
                        <= PrevReminders[0].TimeOfDay.Count)
                    {
                        if(PreviousReminderTimesCounter 
                            == PrevReminders[0].TimeOfDay.Count)
                        {
                            AllPreviousReminderTimesSet = true;
                        }
                        else
                        {
                            PreviousReminderTimesCounter++;
                        }
                    }
                }
            }
        }
    }
}
