/*
 * Collects a single calendar date for a batch of reminders during the paged reminder setup. The
 * constructor stores the same hand-off state as the other reminder pages and limits the picker to
 * today or later. On continue, the picker text is parsed back to a date. If that works, every
 * reminder is set to one-time on that date and passed to ReminderTimePage. Empty or unparseable
 * text shows an error alert.
 */
using NorveNex.Models.Reminders;
using NorveNex.UI.ReusableControls;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace NorveNex.UI.Reminders
{
    public partial class OneTimeReminderPage : EVVORIOThemedContentPage
    {
        private ScheduledReminder ScheduledTracker;
        public List<Reminder> passedRemindersList;
        private Action _action;

        List<Reminder> previousRemindersList = new List<Reminder>();
        int CurrentPage;
        int TotalPages;
        public OneTimeReminderPage(List<Reminder> reminders, int currentpage, int totalpages, List<Reminder> oldReminders, Action action, ScheduledReminder scheduledReminder = null)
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

            OnceDatePicker.MinimumDate = DateTime.Today;
            // The text is written with ToShortDateString in the current culture, and TryParse
            // below also uses the current culture, so the default text parses back to today.
            OnceDatePicker.Text = DateTime.Today.ToShortDateString();

            EVVORIOPager Pager = new EVVORIOPager(currentpage - 1, totalpages);

            pagerBar.Children.Add(Pager);
        }

        private void ContinueReminderButton_Clicked(object sender, EventArgs e)
        {
            if(!string.IsNullOrEmpty(OnceDatePicker?.Text))
            {
                DateTime parsedDate;
                // Text that fails to parse skips this block and reaches the error alert below.
                if (DateTime.TryParse(OnceDatePicker?.Text, out parsedDate))
                {
                    for (int w = 0; w < passedRemindersList.Count(); w++)
                    {
                        passedRemindersList[w].Type = ReminderType.OneTime;
                        passedRemindersList[w].OneTimeDate = parsedDate;
                    }

                    Navigation.PushAsync(new ReminderTimePage(passedRemindersList, CurrentPage, TotalPages, previousRemindersList, _action, ScheduledTracker?.ScheduleID));
                    // Returning here stops the error alert at the end from showing after a
                    // successful push.
                    return;
                }
            }

            DisplayAlert(AppResources.Error, AppResources.OneTimeReminder_NullEntryText, AppResources.Dismiss);
        }
    }
}
