/*
 * Lets the user choose the weekdays for a set of reminders as one step of a paged reminder setup,
 * then passes them on to the time page. The constructor builds seven toggleable day rows from
 * Sunday to Saturday. When editing, it pre-checks the days of the first old reminder, and it adds
 * a pager for the current step. Tapping a row flips its check. Continue requires at least one day,
 * marks every passed reminder weekly with the chosen days, and pushes ReminderTimePage with the
 * same reminders, paging values, old reminders, callback and tracked schedule ID.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NorveNex.Models.Reminders;
using NorveNex.UI.ReusableControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static System.Linq.Enumerable;

namespace NorveNex.UI.Reminders
{
    public partial class WeeklyReminderPage : EVVORIOThemedContentPage
    {
        /// <summary>
        /// Stays null unless a scheduled reminder is passed in; its ScheduleID, or null, is handed
        /// on to the time page.
        /// </summary>
        ScheduledReminder ScheduledTracker;


        ObservableCollection<DaysOfTheWeekListSource> daysOfTheWeek = new ObservableCollection<DaysOfTheWeekListSource>();
        /// <summary>
        /// These reminder objects are changed in place by Continue and handed on to the next page.
        /// </summary>
        public List<Reminder> passedRemindersList;
        /// <summary>
        /// Callback received from the previous step and passed along unchanged to ReminderTimePage.
        /// </summary>
        Action _action;
        List<Reminder> previousRemindersList;
        int CurrentPage;
        int TotalPages;

        public WeeklyReminderPage(
            List<Reminder> reminders,
            int currentpage,
            int totalpages,
            List<Reminder> oldReminders,
            Action action,
            ScheduledReminder scheduledReminder = null
            )
        {
            InitializeComponent();

            passedRemindersList = reminders;
            previousRemindersList = oldReminders;
            _action = action;
            CurrentPage = currentpage;
            TotalPages = totalpages;

            if (scheduledReminder != null)
            {
                ScheduledTracker = scheduledReminder;
            }

            // The Sunday-first order fixes each row's index, which the preselect switch below
            // relies on.
            List<Weekday> allDaysOfTheWeek = new List<Weekday> { Weekday.Sunday, Weekday.Monday, Weekday.Tuesday, Weekday.Wednesday,
                Weekday.Thursday, Weekday.Friday, Weekday.Saturday, };

            // Display names are paired with the day at the same index; the loop runs for as many
            // names as StringWeekdays returns.
            List<String> stringDays = Reminder.StringWeekdays(allDaysOfTheWeek);

            for (int i = 0; i < stringDays.Count; i++)
            {
                daysOfTheWeek.Add(new DaysOfTheWeekListSource(allDaysOfTheWeek[i], stringDays[i]));
            }

            // When editing, only the first old reminder's weekdays are read, so a non-null list
            // must hold at least one reminder; e.g. Monday and Friday check rows 1 and 5.
            if (previousRemindersList != null)
            {
                foreach (Weekday day in previousRemindersList[0].Weekdays)
                {
                    switch (day)
                    {
                        case Weekday.Sunday:
                            daysOfTheWeek[0].IsSelectedForReminder = true;
                            break;
                        case Weekday.Monday:
                            daysOfTheWeek[1].IsSelectedForReminder = true;
                            break;
                        case Weekday.Tuesday:
                            daysOfTheWeek[2].IsSelectedForReminder = true;
                            break;
                        case Weekday.Wednesday:
                            daysOfTheWeek[3].IsSelectedForReminder = true;
                            break;
                        case Weekday.Thursday:
                            daysOfTheWeek[4].IsSelectedForReminder = true;
                            break;
                        case Weekday.Friday:
                            daysOfTheWeek[5].IsSelectedForReminder = true;
                            break;
                        case Weekday.Saturday:
                            daysOfTheWeek[6].IsSelectedForReminder = true;
                            break;
                    }
                }
            }


            WeeklyStackListView.ItemsSource = null;
            WeeklyStackListView.ItemsSource = daysOfTheWeek;

            // The pager gets the page number minus one together with the total, e.g. step 2 of 3
            // gives (1, 3).
            EVVORIOPager pager = new EVVORIOPager(currentpage - 1, totalpages);
            pagerBar.Children.Add(pager);
        }

        void WeeklyStackListView_ItemSelected(System.Object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem at the end raises this event again with null, which this guard
            // ignores.
            if (e.SelectedItem == null)
            {
                return;
            }

            DaysOfTheWeekListSource selectedDayOfWeek = (DaysOfTheWeekListSource)e.SelectedItem;

            // Each tap flips the row's check, and the selection is then cleared so the same day
            // can be tapped again.
            if (selectedDayOfWeek.IsSelectedForReminder == true)
            {
                selectedDayOfWeek.IsSelectedForReminder = false;
            }
            else
            {
                selectedDayOfWeek.IsSelectedForReminder = true;
            }

            ((ListView)sender).SelectedItem = null;
        }


        async void ContinueReminderButton_Clicked(System.Object sender, System.EventArgs e)
        {
            // Days are read back from the list source in row order, so the chosen weekdays stay
            // Sunday-first; e.g. checking Friday and then Monday gives [Monday, Friday].
            List<DaysOfTheWeekListSource> presentList = WeeklyStackListView.ItemsSource.Cast<DaysOfTheWeekListSource>().ToList();
            List<Weekday> plannedReminders = new List<Weekday>();

            for (int i = 0; i < presentList.Count; i++)
            {
                if (presentList[i].IsSelectedForReminder == true)
                {
                    plannedReminders.Add(presentList[i].DayofTheWeek);
                }

            }

            // With no day chosen, the user is warned and stays on this page, and no reminder is
            // changed.
            if (plannedReminders.Count() == 0)
            {
                await DisplayAlert(AppResources.Error,
                                   AppResources.WeeklyReminder_ErrorText,
                                   AppResources.Okay);
                return;
            }
            else
            {
                // Every reminder in this step gets the Weekly type and the same weekday set.
                for (int i = 0; i < passedRemindersList.Count(); i++)
                {
                    passedRemindersList[i].Type = ReminderType.Weekly;
                    passedRemindersList[i].SetWeekdays(plannedReminders);
                }
            }

            // ScheduledTracker?.ScheduleID passes null when no scheduled reminder was given to the
            // constructor.
            await Navigation.PushAsync(new ReminderTimePage(passedRemindersList, CurrentPage, TotalPages, previousRemindersList, _action, ScheduledTracker?.ScheduleID));
        }
    }
}
