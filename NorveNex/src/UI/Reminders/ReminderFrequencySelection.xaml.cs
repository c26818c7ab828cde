/*
 * Builds the reminder frequency page from four rounded buttons, each pushing the next setup page
 * with the same reminders, earlier reminders, finishing callback and optional scheduled reminder.
 * Daily goes straight to the time page with the page counts unchanged, while weekly, monthly and
 * once add a step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorveNex.Models.Reminders;
using NorveNex.UI.ReusableControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Reminders
{
    public partial class ReminderFrequencySelection : EVVORIOThemedContentPage
    {
        public ReminderFrequencySelection(List<Reminder> reminders, int currentPage, int totalPages, List<Reminder> oldReminders, Action action, ScheduledReminder scheduledReminder = null)
        {
            InitializeComponent();

            List<EVVORIORoundedButton> controls = new List<EVVORIORoundedButton>
            {
                new EVVORIORoundedButton(AppResources.ReminderFrequency_Daily_LabelText, new Action(async () =>
                {
                    // Marks every reminder in the list as daily before the time page opens; an
                    // empty list simply moves on.
                    for (int i = 0; i < reminders.Count(); i++) {
                        reminders[i].Type = ReminderType.Daily;
                    }
                    await Navigation.PushAsync(new ReminderTimePage(reminders, currentPage,  totalPages, oldReminders, action, scheduledReminder?.ScheduleID));
                }), null),
                new EVVORIORoundedButton(AppResources.ReminderFrequency_Weekly_LabelText, new Action(async () =>
                {
                    // Both counts grow by one for the extra step, so page 2 of 4 becomes 3 of 5.
                    await Navigation.PushAsync(new WeeklyReminderPage(reminders, currentPage + 1 ,totalPages + 1, oldReminders, action, scheduledReminder));
                }), null),
                new EVVORIORoundedButton(AppResources.ReminderFrequency_Monthly_LabelText, new Action(async () =>
                {
                    await Navigation.PushAsync(new MonthlyReminderPage(reminders, currentPage + 1,totalPages + 1, oldReminders, action, scheduledReminder));
                }), null),
                new EVVORIORoundedButton(AppResources.ReminderFrequency_Once_LabelText, new Action(async () =>
                {
                    await Navigation.PushAsync(new OneTimeReminderPage(reminders, currentPage + 1,totalPages + 1 , oldReminders, action, scheduledReminder));
                }), null)
            };

            buttonList.AddButtons(controls);

            // The pager receives currentPage minus one, so page 1 is passed as 0.
            EVVORIOPager pager = new EVVORIOPager((currentPage - 1), totalPages);
            pagerBar.Children.Add(pager);
        }
    }
}
