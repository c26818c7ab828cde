/*
 * Builds a pop-up list of fired medication reminders, split into a group still due now and a group
 * missed more than five minutes ago. The constructor sorts the scheduled reminders by fire date
 * and expands each one into one entry per reminder ID. It then keeps one entry per ID within each
 * group and looks each ID up in Realm to build the list rows. The same two group objects go to the
 * edit, took and snooze pages. When both groups are empty, or the user takes all, every scheduled
 * reminder is deleted, reminders are rescheduled and the pop-up screens close. Each row starts
 * with a placeholder image, which SetMedicationImage replaces from the encrypted cache or from the
 * item image service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using NorveNex.Models.Medication;
using NorveNex.Models.Reminders;
using NorveNex.UI.Medication;
using NorveNex.UI.ReusableControls;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Reminders
{
    public partial class ReminderPopUp : EVVORIOPageWithoutSwipe
    {
        /// <summary>
        /// Number of minutes a reminder may be past its fire time and still count as due now.
        /// </summary>
        const int MissingReminderThreshold = 5;
        GroupedReminderMedication recentReminderGroup = new GroupedReminderMedication { GroupHeadingName = "Medications To Take Now " };
        /// <summary>
        /// The constructor appends the latest missed fire time to this heading text.
        /// </summary>
        GroupedReminderMedication missedReminderGroup = new GroupedReminderMedication { GroupHeadingName = "Medication Missed at " };


        public ReminderPopUp(List<ScheduledReminder> scheduledReminders)
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);

            ObservableCollection<GroupedReminderMedication> remindersGroupedByHour = new ObservableCollection<GroupedReminderMedication>();

            List<ReminderIDWithFireDate> recentReminders = new List<ReminderIDWithFireDate>();
            List<ReminderIDWithFireDate> missingReminders = new List<ReminderIDWithFireDate>();

            // Sorting ascending by fire date means Last() in the grouping below keeps each ID's
            // latest occurrence.
            foreach (ScheduledReminder scheduledReminder in scheduledReminders.OrderBy(p => p.FireDate).ToList())
            {
                // Worked case: a reminder fires at 10:00 local time. At 10:04, 10:05 >= 10:04, so
                // it is recent; at 10:06 it goes to missed.
                if (scheduledReminder.FireDate.LocalDateTime.AddMinutes(MissingReminderThreshold) >= System.DateTime.Now)
                {
                    foreach (string reminderId in scheduledReminder.ReminderIDs)
                    {
                        recentReminders.Add(new ReminderIDWithFireDate
                        {
                            ReminderID = reminderId,
                            ScheduledTracker = scheduledReminder
                        });
                    }
                }
                else
                {
                    foreach (string reminderId in scheduledReminder.ReminderIDs)
                    {
                        missingReminders.Add(new ReminderIDWithFireDate
                        {
                            ReminderID = reminderId,
                            ScheduledTracker = scheduledReminder
                        });
                    }
                }
            }

            // Keeps one row per reminder ID in this group, and because the input is sorted, that
            // row carries the ID's latest scheduled tracker.
            foreach (var cleanUpObject in recentReminders.GroupBy(x => x.ReminderID).Select(x => x.Last()))
            {
                // The ID match ignores case, and an ID with no stored reminder produces no row.
                var reminderFilter = RealmManager.Realm.All<Reminder>().ToList().Where(m => m.ReminderID.ToLower() == cleanUpObject.ReminderID.ToLower()).FirstOrDefault();
                if (reminderFilter != null)
                    recentReminderGroup.Add(CreateReminderMedication(reminderFilter, true, cleanUpObject.ScheduledTracker));
            }

            foreach (var cleanUpObject in missingReminders.GroupBy(x => x.ReminderID).Select(x => x.Last()))
            {
                var reminderFilter = RealmManager.Realm.All<Reminder>().ToList().Where(m => m.ReminderID.ToLower() == cleanUpObject.ReminderID.ToLower()).FirstOrDefault();
                if (reminderFilter != null)
                    missedReminderGroup.Add(CreateReminderMedication(reminderFilter, false, cleanUpObject.ScheduledTracker));
            }

            // The missed group is listed before the recent group, and its heading gets the latest
            // local fire time among missed rows in short time format.
            if (missedReminderGroup.Count != 0)
            {
                missedReminderGroup.GroupHeadingName += missedReminderGroup.Max(r => r.ScheduleTracker.FireDate.LocalDateTime).ToShortTimeString();
                remindersGroupedByHour.Add(missedReminderGroup);
            }
            if (recentReminderGroup.Count != 0)
            {
                remindersGroupedByHour.Add(recentReminderGroup);
            }
            listOfReminders.ItemsSource = remindersGroupedByHour;
            BindingContext = this;
        }

        /// <summary>
        /// When no fired reminder matched a stored reminder, the pop-up clears all scheduled
        /// reminders, reschedules them and closes instead of showing an empty list.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (recentReminderGroup.Count == 0 && missedReminderGroup.Count == 0)
            {
                NorveNex.Models.Reminders.ScheduledReminder.DeleteAll();
                NorveNex.Models.Reminders.ReminderManager.ScheduleReminders();
                App.CloseReminderPopupScreens(true);
            }
        }

        /// <summary>
        /// Builds one list row holding the medication, its name and directions; the background
        /// string depends on whether the row is current or missed.
        /// </summary>
        public ReminderMedication CreateReminderMedication(Reminder reminder, bool isCurrentRemider, ScheduledReminder scheduledTracker)
        {
            ReminderMedication medicationListViewItem = new ReminderMedication
            {
                ReminderID = reminder.ReminderID,
                RxName = reminder.Medication.DispensedItemName,
                Directions = reminder.Medication.DirectionsTranslated,
                BackgroundColor = isCurrentRemider ? "#FFFCEB" : "#F8D2D2",
                MedicationInfo = reminder.Medication,
                IsChecked = false,
                ImagePath = ImageSource.FromFile("ic_img_unavailable.png"),
                ScheduleTracker = scheduledTracker//retain reference to scheduled tracker so we can access medid and fire date
            };
            // The image load is started but not awaited, so the row is returned showing the
            // placeholder and its ImagePath changes later.
            SetMedicationImage(reminder.Medication, medicationListViewItem);
            return medicationListViewItem;
        }

        /// <summary>
        /// The list is disabled while the details page is pushed, so repeated taps cannot open more
        /// pages; the selection is cleared once the push completes.
        /// </summary>
        public async void ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)listOfReminders).IsEnabled = false;
            await Navigation.PushAsync(new MedicationDetailsPage(((ReminderMedication)e.Item).MedicationInfo, true, false));
            ((ListView)sender).SelectedItem = null;
            ((ListView)listOfReminders).IsEnabled = true;
        }

        async private void EditButtonTapped(object sender, EventArgs e)
        {
            EditButton.IsEnabled = false;
            // More than one row across both groups opens the took selection, and one row or none
            // opens the edit selection; both get the live group objects.
            if (recentReminderGroup.Count + missedReminderGroup.Count > 1)
            {
                await Navigation.PushAsync(new ReminderTookSelection(recentReminderGroup, missedReminderGroup));
            }
            else
            {
                await Navigation.PushAsync(new ReminderEditSelection(recentReminderGroup, missedReminderGroup));
            }
            EditButton.IsEnabled = true;
        }

        /// <summary>
        /// Treats every shown reminder as taken, using the same clear, reschedule and close
        /// sequence that OnAppearing uses for an empty pop-up.
        /// </summary>
        void TookAllTapped(object sender, EventArgs e)
        {
            TookAllButton.IsEnabled = false;
            NorveNex.Models.Reminders.ScheduledReminder.DeleteAll();
            NorveNex.Models.Reminders.ReminderManager.ScheduleReminders();
            App.CloseReminderPopupScreens(true);
            TookAllButton.IsEnabled = true;
        }

        void SnoozeButtonTapped(object sender, EventArgs e)
        {
            SnoozeButton.IsEnabled = false;
            // The push is not awaited, so the button is enabled again as soon as the push starts.
            Navigation.PushAsync(new ReminderSnoozeSelection(recentReminderGroup, missedReminderGroup));
            SnoozeButton.IsEnabled = true;
        }

        /// <summary>
        /// Loads the image in two stages: first a decrypted cached file keyed by the medication's
        /// RX id, then a fresh image fetched from the item image service by NDC. The fetched image
        /// replaces the cached one only when their bytes differ.
        /// </summary>
        private async Task SetMedicationImage(MedicationInformation medication, ReminderMedication listViewItem)
        {
            var ImageWasLoaded = false;
            byte[] LoadedImageData = null;

            //try to load from file 
            try
            {
                // A failure here is only logged, and the service request below still runs.
                var imageSavedFile = Models.Security.FileHandler.LoadAndDecrypt("MedicationImages/rxImage" + medication.RxId, Models.Security.FileHandler.FileLocation.Cache);
                listViewItem.ImagePath = ImageSource.FromStream(() => new System.IO.MemoryStream(imageSavedFile));
                LoadedImageData = imageSavedFile;
                ImageWasLoaded = true;
            }
            catch (Exception exe)
            {
                Console.WriteLine("LoadImageException" + exe.Message);
                Log.Debug("LoadImageException, ReminderPopup.xaml.cs: {Message}", exe.Message);
            }


            //attempt to load the new image
            try
            {
                var response = await Models.ServiceRequests.GetItemImage.SendGetItemImageRequest(medication.NDC);
                if (response != null && response.IsError == false)
                {
                    // The image text is the second comma-separated segment of the response string,
                    // decoded from Base64; a string with no comma throws and lands in the catch
                    // below.
                    string base64 = response.String.Split(',')[1];
                    byte[] ByteData = Convert.FromBase64String(base64);
                    //if we have previously loaded an image then we need to compare it with the one we just load to see if it's different
                    //if it is then update it
                    //if the same then don't bother
                    if (LoadedImageData != null)
                    {
                        // Lengths are compared first, and the loop runs only for equal lengths,
                        // stopping at the first differing byte. For example, a 3-byte cached image
                        // against a 4-byte fetched one is different at once.
                        bool isDifferent = LoadedImageData.Length != ByteData.Length;
                        for (int i = 0; !isDifferent && i < ByteData.Length; i++)
                        {
                            if (LoadedImageData[i] != ByteData[i])
                            {
                                isDifferent = true;
                            }
                        }
                        if (isDifferent)
                        {
                            listViewItem.ImagePath = ImageSource.FromStream(() => new System.IO.MemoryStream(ByteData));
                            ImageWasLoaded = true;
                        }
                    }
                    else
                    {
                        listViewItem.ImagePath = ImageSource.FromStream(() => new System.IO.MemoryStream(ByteData));
                        ImageWasLoaded = true;
                    }

                    // The fetched bytes are written to the cache whether or not they differed from
                    // the cached copy.
                    Models.Security.FileHandler.SaveAndEncrypt("MedicationImages/rxImage" + medication.RxID, ByteData, Models.Security.FileHandler.FileLocation.Cache);
                }

            }
            catch (Exception exe)
            {
                // If the cached image loaded earlier, it stays shown despite this failure.
                if (!ImageWasLoaded)
                    listViewItem.ImagePath = ImageSource.FromFile("ic_img_unavailable.png");
                Console.WriteLine("WebService/CopyTo/SaveEncryptError" + exe?.ToString());
                Log.Debug("WebService/CopyTo/SaveEncryptError, ReminderPopup: {Message}", exe.Message);
            }

            //if we still have not loaded an image use the not avaialble image
            if (!ImageWasLoaded)
            {
                listViewItem.ImagePath = ImageSource.FromFile("ic_img_unavailable.png");
            }
        }
    }
}
