/*
 * Collects the day of the month for a batch of reminders during a paged reminder setup. The
 * constructor stores the reminders, the earlier reminder list, the callback, the page position and
 * any scheduled reminder. It fills the picker with ordinal day labels and adds a pager. On
 * continue, every reminder is set to monthly on the chosen day, and the same state moves on to
 * ReminderTimePage with the schedule ID, if any.
 */
using NorveNex.Models.Reminders;
using NorveNex.UI.ReusableControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace NorveNex.UI.Reminders
{
    public partial class MonthlyReminderPage : EVVORIOThemedContentPage
    {
        public List<Reminder> passedRemindersList;
        private ScheduledReminder ScheduledTracker;
        private Action _action;

        List<Reminder> previousRemindersList = new List<Reminder>();
        int CurrentPage;
        int TotalPages;
        public MonthlyReminderPage(List<Reminder> reminders, int currentpage, int totalpages, List<Reminder> oldReminders, Action action, ScheduledReminder scheduledReminder = null)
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

            ObservableCollection<string> daysList = new ObservableCollection<string>();

            // The upper bound is the day count plus one, so the last day is included. A 30-day
            // month gives labels "1st" to "30th", so only days that exist in the current month can
            // be picked.
            for (int i = 1; i < DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month) + 1; i++)
            {
                //Logic necessary to add the suffix "st", "nd", "rd", "th" to the dates. 
                string date;

                if(i % 10 == 1)
                {
                    date = i.ToString() + "st";
                }
                else if(i % 10 == 2)
                {
                    date = i.ToString() + "nd";
                }
                else if(i % 10 == 3)
                {
                    date = i.ToString() + "rd";
                }
                else
                {
                    date = i.ToString() + "th";
                }

                // The ones-digit rule above gives 11, 12 and 13 the wrong suffix. For example, 12
                // % 10 == 2 first gives "12nd", and this line replaces it with "12th". Other
                // values keep their rule, so 22 gives "22nd".
                if(i == 11 || i == 12 || i == 13)
                {
                    date = i.ToString() + "th";
                }

                daysList.Add(date);
            }

            MonthlyDatePicker.ItemsSource = daysList;
            // Index 0 is the 1st, so this preselects today's date.
            MonthlyDatePicker.SelectedIndex = DateTime.Today.Day - 1;

            // The pager is given the page number minus one, together with the total.
            EVVORIOPager Pager = new EVVORIOPager(currentpage - 1, totalpages);

            pagerBar.Children.Add(Pager);
        }

        private void ContinueReminderButton_Clicked(object sender, EventArgs e)
        {
            if (MonthlyDatePicker.SelectedItem != null)
            {
                for (int w = 0; w < passedRemindersList.Count(); w++)
                {
                    passedRemindersList[w].Type = ReminderType.Monthly;
                    // This reverses the index mapping, so index 0 is stored as day 1.
                    passedRemindersList[w].DayOfMonth = MonthlyDatePicker.SelectedIndex + 1;
                }

                // The schedule ID is null when no scheduled reminder was given.
                Navigation.PushAsync(new ReminderTimePage(passedRemindersList, CurrentPage, TotalPages, previousRemindersList, _action, ScheduledTracker?.ScheduleID));
            }
            else
            {
                DisplayAlert(AppResources.Error, AppResources.MonthlyReminder_NullEntryText, AppResources.Dismiss);
            }
        }
    }
}
