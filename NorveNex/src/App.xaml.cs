/*
 * Runs the app's lifecycle. The constructor sets up App Center crash reporting, protects some
 * Realm types from removal, records the first installed version, and opens HomePage for a
 * signed-in user or MainMenu otherwise. OnSleep stamps LastSleepOrAuth, and OnResume compares it
 * with PinTimeout to choose between full re-authentication and a plain update; IsInForeground
 * records which of the two ran last. Reminder notifications reach LocalNotificationOpenedApp,
 * which passes foreground cases to LocalNotificationInApp to open or snooze them. Badge counts
 * follow unread messages, and incoming links are split into an action and a query for
 * DeepLinkManager.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using NorveNex.DependencyServices;
using NorveNex.Models;
using NorveNex.Models.Device;
using NorveNex.Models.DeepLinking;
using NorveNex.Models.Logging.Serilog;
using NorveNex.Models.Messaging;
using NorveNex.Models.Reminders;
using NorveNex.Models.Security.User;
using NorveNex.Models.ServiceRequests.PushNotifications;
using NorveNex.Models.Settings;
using NorveNex.UI;
using NorveNex.UI.Home;
using NorveNex.UI.Messaging;
using NorveNex.UI.Reminders;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.Security;
using NorveNex.UI.Utilities;
using NorveNex.UI.Utilities.FontSize;
using NorveNex.Models.Locations;
using Serilog;
using Telerik.XamarinForms.ConversationalUI;
using Xamarin.Essentials;
using Xamarin.Forms;
using NorveNex.Models.Utility;
using NorveNex.Models.ServiceRequests;
using Realms;
using FFImageLoading.Forms.Platform;
using Telerik.XamarinForms.Common;
using NorveNex.Models.Refill;

namespace NorveNex
{
    public partial class App : Application
    {

        /// <summary>
        /// The number of seconds the app may be away before OnResume re-authenticates. Sleeping at
        /// 10:00:00 and resuming at 10:01:01 gives 61 seconds, which is more than 60, so
        /// authentication runs; exactly 60 seconds does not trigger it.
        /// </summary>
        private const int PinTimeout = 60;
        /// <summary>
        /// Holds DateTime.MinValue until it is first set, so a resume before any sleep or
        /// SetLastSleepOrAuth call always counts as timed out.
        /// </summary>
        private DateTime LastSleepOrAuth;
        private const ThemeManager.Theme themeBlue = ThemeManager.Theme.ThemeBlue;
        private ThemeManager.Theme prevTheme;



        /// <summary>
        /// True only when the current content page implements ISecurityPage and reports that it has
        /// not authenticated yet. Any other page, or no page at all, gives false.
        /// </summary>
        public static bool ShowingSecurityPage
        {
            get
            {
                ISecurityPage cPage = ContentPageUtilities.GetCurrentContentPage() as ISecurityPage;

                if (cPage != null && !cPage.HasAuthenticated())
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Hides Application.Current with a typed view, and returns null when the running
        /// application is not an App.
        /// </summary>
        public new static App Current
        {
            get
            {
                if (Application.Current is App)
                    return Application.Current as App;
                else
                    return null;
            }
        }

        /// <summary>
        /// Set to true in OnStart and at the end of OnResume, and to false at the end of OnSleep.
        /// LocalNotificationOpenedApp reads it to decide whether to prompt.
        /// </summary>
        public static bool IsInForeground
        {
            get; set;
        }

        /// <summary>
        /// Because this property hides the base one, the toolbar reload only happens when the page
        /// is assigned through an App reference, as the constructor does. The timer fires once,
        /// since its callback returns false, and sends ReloadToolbar 555 ms after the assignment.
        /// </summary>
        public new Page MainPage
        {
            get
            {
                return base.MainPage;
            }
            set
            {
                base.MainPage = value;

                Device.StartTimer(TimeSpan.FromMilliseconds(555), () =>
                {
                    MessageCenterSenderClass.Sender.SendMessageWithBool("ReloadToolbar", true);

                    return false;
                });
            }
        }

        public App()
        {            
            InitializeComponent();

            // The App Center user ID is the device ID with GlobalUserID appended. With no session,
            // the null-conditional chain yields null, which concatenates as empty and leaves just
            // the device ID.
            AppCenter.SetUserId(DeviceID.GetDeviceID() + UserSession.GetUserSession()?.UserData?.GlobalUserID);

            try
            {
                Crashes.GetErrorAttachments = (errorReport) => LogConfig.GetErrorAttachments()?.Result;
            }
            catch (Exception e)
            {
                Log.Error(e, "Attaching log file to crash report failed.");
            }

            // This method is async void and is not awaited, so the constructor carries on while
            // the memory-warning check runs.
            LogMemoryWarning();

            DisplayInfoUtil.SetMainDisplayInfo(DeviceDisplay.MainDisplayInfo);

            //  These are all objects we don't ever want to automatically remove; even if the given
            //  Realm migration doesn't contain them in the else block.
            RealmManager.RegisterTypeForRemovalPrevention<DeviceID>();
            RealmManager.RegisterTypeForRemovalPrevention<InitiallyInstalledOnVersion>();
            RealmManager.RegisterTypeForRemovalPrevention<OnboardingStatus>();
            RealmManager.RegisterTypeForRemovalPrevention<NotificationServiceToken>();
            RealmManager.RegisterTypeForRemovalPrevention<AccountUsingSecOpt>();

            // Runs only when no record exists yet, so the version saved on the first launch is
            // kept on later launches.
            if (RealmManager.All<InitiallyInstalledOnVersion>().Count() == 0)
                InitiallyInstalledOnVersion.SaveFirstInstalledOnVersion(new InitiallyInstalledOnVersion
                {
                    FirstInstalledOnVersion = AppInfo.VersionString
                });

            //If the user is logged in, goes to Home.  If not, goes to the main menu.
            if (AccountManager.UserIsLoggedIn)
            {
                MainPage = new NavigationPage(new HomePage());

                LoginUtilities.AuthenticateAndUpdate();

                // Message syncing and device status updates wait until onboarding is complete; the
                // same check guards them in OnResume.
                if (OnboardingStatus.HasBeenCompleted())
                {
                    SyncMessagesRequest.FetchAndSyncMessages();
                    UpdateDeviceStatusInfoRequest.UpdateDeviceStatusInfo();
                }

                // Deletes locally stored messages that errored or were still pending transmission,
                // and does this only on a signed-in launch.
                PurgePendingFailedMessages();
            }
            else
            {
                MainPage = new NavigationPage(new MainMenu());
            }

            // Not awaited; the install ID is only written to the console.
            GetInstallID();

            SetBadgeCount();

            System.Console.WriteLine("REALMPATH: " + RealmManager.Realm.Config.DatabasePath);

            RealmManager.PerformPostMigrationActions();
        }

        /// <summary>
        /// Restarts the PinTimeout window that OnResume measures; OnSleep calls it only for
        /// signed-in users.
        /// </summary>
        public void SetLastSleepOrAuth()
        {
            LastSleepOrAuth = DateTime.Now;
        }

        private async void LogMemoryWarning()
        {
            if (await Crashes.HasReceivedMemoryWarningInLastSessionAsync())
            {
                // The device received low memory warning in the app's last session.
                Log.Information("App Center detected Memory Warning in last app session.");
            }
        }

        private async Task GetInstallID()
        {
            Guid? id = await AppCenter.GetInstallIdAsync();

            if (!id.HasValue)
            {
                Console.WriteLine("install id: none");
            }
            else
            {
                Console.WriteLine("install id: " + id.ToString());
            }
        }

        protected override void OnStart()
        {
            IsInForeground = true;

        Log.Debug(LogEnricher.EnrichedDataTemplate);
        }

        protected override void OnSleep()
        {
            DeepLinkManager.ReadyToFireDeepLinkAction = false;

            // Only a signed-in user gets the sleep timestamp and the popup cleanup, so a
            // signed-out sleep leaves LastSleepOrAuth unchanged. IsInForeground is cleared last.
            if (AccountManager.UserIsLoggedIn)
            {
                SetLastSleepOrAuth();

                //  Once the app goes to sleep, we always close any open Reminder prompts popups, which might be waiting for interaction
                CloseReminderPopupScreens(false);
            }

            SetBadgeCount();

            IsInForeground = false;

            Log.Debug("OnSleep");
        }

        protected override void OnResume()
        {
            // The OnResume message goes out before any authentication check, so subscribers
            // receive it on every resume.
            MessagingCenter.Instance.Send<NorveNex.App>(this, "OnResume");
            Log.Debug("OnResume");

            //Secure Flag
            if (Device.RuntimePlatform == "Android")
            {
                DependencyService.Get<NorveNex.DependencyServices.ISecureFlag>().SetSecureFlag(false);
            }

            // Full re-authentication needs a signed-in user, no unauthenticated security page
            // already on top, and more than PinTimeout seconds since LastSleepOrAuth. Inside that
            // window, a plain Update runs instead, unless authentication is already in progress.
            if (AccountManager.UserIsLoggedIn && !ShowingSecurityPage)
            {
                if(DateTime.Now - LastSleepOrAuth > TimeSpan.FromSeconds(PinTimeout))
                {

                    // Get the current theme, or set to blue if not specified
                    if (MainPage.Navigation.NavigationStack.Last() is EVVORIOThemedContentPage)
                        prevTheme = (MainPage.Navigation.NavigationStack.Last() as EVVORIOThemedContentPage).Theme;
                    else if (MainPage.Navigation.NavigationStack.Last() is HomePage)
                    {
                        // HomePage, like any page that is not a EVVORIOThemedContentPage, records
                        // blue; only a EVVORIOThemedContentPage keeps its own theme.
                        prevTheme = themeBlue;
                    }
                    else
                    {
                        prevTheme = themeBlue;
                    }

                    LoginUtilities.AuthenticateAndUpdate();

                    ThemeManager.ChangeTheme(themeBlue);

                }
                else if(!LoginUtilities.AuthenticationInProgress)
                {
                    LoginUtilities.Update();
                }
            }

            if (AccountManager.UserIsLoggedIn)
            {
                // Notification enrollment and the new-message check run on every signed-in resume,
                // whether or not re-authentication was triggered above.
                EnrollNotificationRequest.EnrollNotifications();
                NotificationService.CheckForNewMessagesEvery(1);

                if (OnboardingStatus.HasBeenCompleted())
                {
                    SyncMessagesRequest.FetchAndSyncMessages();
                    UpdateDeviceStatusInfoRequest.UpdateDeviceStatusInfo();
                }
            }

            SetBadgeCount();

            // Set only at the end, so code running during this method still sees the app as being
            // in the background.
            IsInForeground = true;
        }

        protected override void CleanUp()
        { 
            Log.CloseAndFlush();
            base.CleanUp();
        }

        /// <summary>
        /// Pushes one ReminderPopUp holding every fired reminder, and pushes nothing when none have
        /// fired.
        /// </summary>
        public static async Task ShowReminderPopup()
        {
            List<ScheduledReminder> allFiredReminders = ScheduledReminder.GetFiredReminders(RealmManager.Realm);
            if (allFiredReminders.Count > 0)
            {
                await Application.Current.MainPage.Navigation.PushAsync(new ReminderPopUp(allFiredReminders));
            }
        }

        public static async void LocalNotificationInApp(List<string> reminderIDs =  null, string snoozeID = null)
        {
            // The old snooze record is deleted before the sign-in check, so it is removed even
            // when no prompt is shown. Choosing a new snooze below recreates it under the same ID.
            if (snoozeID != null && snoozeID != "")
            {
                //  THE SNOOZE HAS FIRED OFF AGAIN INSTEAD OF BEING ACTED UPON, SO WE DELETE THE SNOOZE. 
                SnoozeNotification.Delete(RealmManager.Realm, snoozeID);
            }


            //  If a security page is showing we can't prompt
            //  OR if prompts from the login are STILL in progress, we can't prompt.
            if (AccountManager.UserIsLoggedIn && !ShowingSecurityPage && !LoginUtilities.StartupPromptsInProgress)
            {
                bool answer = await Application.Current.MainPage.DisplayAlert("Medication Reminder", "You have medications scheduled to take now.", "Open", "Snooze");
                if (answer)
                {
                    //  Open the reminder popup.
                    List<ScheduledReminder> allFiredReminders = ScheduledReminder.GetFiredReminders(RealmManager.Realm);
                    if (allFiredReminders.Count > 0)
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new ReminderPopUp(allFiredReminders));
                    }
                }
                else
                {
                    //  Check if we are close to the 64 notification limit, if so we can't snooze as the snooze would be dropped and the
                    //  user would never get a notification.
                    if (!ReminderManager.NoticationCountExceedsLimit(ReminderManager.InitialNotificationCount(RealmManager.Realm.All<SnoozeNotification>().ToList(), null, null) + 1))
                    {
                        // Reached only when the existing snooze notifications plus the one about
                        // to be added stay within the limit.
                        string selection = await Application.Current.MainPage.DisplayActionSheet("", "Cancel", null, "10 Minutes", "30 Minutes", "1 Hour", "4 Hours", "8 Hours");
                        // Choosing 30 Minutes at 14:00 gives a FireDate of 14:30; Cancel and any
                        // unlisted result fall through to DateTime.MinValue.
                        DateTime fireDate = selection switch
                        {
                            "10 Minutes" => DateTime.Now.AddMinutes(10),
                            "30 Minutes" => DateTime.Now.AddMinutes(30),
                            "1 Hour" => DateTime.Now.AddHours(1),
                            "4 Hours" => DateTime.Now.AddHours(4),
                            "8 Hours" => DateTime.Now.AddHours(8),
                            _ => DateTime.MinValue,
                        };

                        //  If we didn't get a fireDate, that means the user tapped canceled or tapped outside
                        //  the actionsheet dialog, so we just open the reminder again
                        if (fireDate == DateTime.MinValue)
                        {
                            List<ScheduledReminder> allFiredReminders = ScheduledReminder.GetFiredReminders(RealmManager.Realm);
                            if (allFiredReminders.Count > 0)
                            {
                                await Application.Current.MainPage.Navigation.PushAsync(new ReminderPopUp(allFiredReminders));
                            }
                        }
                        else
                        {

                            //  Create a Snooze Notification to mirror the ScheduledReminder
                            //  Right now we will only support one medication per snooze, in order to support
                            //  more we will need to update the In App Reminder to show a list of medications
                            SnoozeNotification snoozeNotif = new SnoozeNotification();
                            // Reuses the incoming snoozeID when one was given, which does not
                            // clash because that record was deleted at the top. Otherwise it uses
                            // a new GUID, so an empty string also gets a GUID.
                            snoozeNotif.NotificationID = snoozeID != null && snoozeID != "" ? snoozeID : Guid.NewGuid().ToString();

                            snoozeNotif.FireDate = fireDate;
                            foreach (var reminderID in reminderIDs) snoozeNotif.ReminderIDs.Add(reminderID);

                            RealmManager.Realm.Write(() =>
                            {
                                RealmManager.Realm.Add(snoozeNotif);
                            });

                            // Rescheduling runs after the snooze is written and the trackers are
                            // removed, so both changes are already in Realm when it runs.
                            ScheduledReminder.DeleteTrackerWithReminderIDs(RealmManager.Realm, reminderIDs);

                            ReminderManager.ScheduleReminders();
                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Error", "Could not snooze reminder, it would exceed the notification limit.", "Ok");

                        //  We could not snooze, so just open the reminder.
                        List<ScheduledReminder> allFiredReminders = ScheduledReminder.GetFiredReminders(RealmManager.Realm);
                        if (allFiredReminders.Count > 0)
                        {
                            await Application.Current.MainPage.Navigation.PushAsync(new ReminderPopUp(allFiredReminders));
                        }
                    }
                }
            }

        }

        public static async void CloseReminderPopupScreens(bool animated)
        {
            List<Page> reminderPopups = Current.MainPage.Navigation.NavigationStack.Where(p => p is ReminderPopUp).ToList();
            if (reminderPopups.Count > 0)
            {
                //  Because someone could have stacked multiple screens now (close the first, but not the second),
                //  we want to make sure both are closed

                int firstPopupIndex = Current.MainPage.Navigation.NavigationStack.ToList().IndexOf(reminderPopups[0]);

                // Removes every page from the first ReminderPopUp upward. With the stack Home, A,
                // Popup1, B, Popup2, the first popup is at index 2, so lastButOneIndex is 3 and
                // the loop runs twice: it removes B and then Popup1. PopAsync then pops Popup2,
                // leaving Home and A.
                int lastButOneIndex = Current.MainPage.Navigation.NavigationStack.Count - firstPopupIndex;
                // Each pass removes the page just below the top, so the top page stays in place
                // for the final pop.
                for (int i = 1; i < lastButOneIndex; i++)
                {
                    //  We have to remove instead of pop in case someone stacked a popup
                    Current.MainPage.Navigation.RemovePage(Current.MainPage.Navigation.NavigationStack[Current.MainPage.Navigation.NavigationStack.Count - 2]);
                }

                //  Now finally pop the last reminder, once everyone else is removed from the stack
                await Current.MainPage.Navigation.PopAsync(animated);
            }
        }

        /// <summary>
        /// A notification tap only prompts when a signed-in app is already in the foreground
        /// without a security page; otherwise, only the snooze record is removed.
        /// </summary>
        public static void LocalNotificationOpenedApp(List<string> reminderIDs = null, string snoozeID = null)
        {
            if (AccountManager.UserIsLoggedIn && IsInForeground && !ShowingSecurityPage)
            {
                LocalNotificationInApp(reminderIDs, snoozeID);
            }
            else
            {
                if (snoozeID != null && snoozeID != "")
                {
                    //  THE USER HAS CLICKED THE NOTIFICATION TO OPEN THE APP AND WE ARE OPENING
                    //  THE REMINDER POPUP SHEET INSTEAD OF SNOOZING IT AGAIN, THEREFORE WE DELETE THE SNOOZE.
                    SnoozeNotification.Delete(RealmManager.Realm, snoozeID);
                }
            }
        }

        /// <summary>
        /// Sets the badge to the number of unread patient messages, or to 0 when signed out so that
        /// no count remains after sign-out.
        /// </summary>
        public void SetBadgeCount()
        {
            if (AccountManager.UserIsLoggedIn)
            {
                int count = Message.GetPatientUnreadMessages().Count();
                DependencyService.Get<INotificationBadgeManager>().SetBadgeNumber(count);
            }
            else
            {
                DependencyService.Get<INotificationBadgeManager>().SetBadgeNumber(0);
            }
        }

        private void PurgePendingFailedMessages()
        {
            List<Message> allMessages = RealmManager.Realm.All<Message>().ToList();
            // Both lists are built before the write, so removing objects does not alter the
            // collection being iterated.
            List<Message> messagesToPurge = allMessages.Where(m=>m.StatusType == StatusType.Errored || m.StatusType == StatusType.PendingTransmission).ToList();
            RealmManager.Realm.Write(() =>
            {
                foreach (Message message in messagesToPurge)
                {
                    Console.WriteLine("Message Deleted:  " + message.SourceMessageID);
                    RealmManager.Realm.Remove(message);
                }
            });
        }

        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            HandleURI(uri);
            base.OnAppLinkRequestReceived(uri);
        }

        public void HandleURI(Uri uri)
        {
            // The host is lowercased before the comparison, so its case does not matter. A path of
            // /refill/open on the web host gives the action refill/open, since only leading
            // slashes are trimmed. ParseQueryString drops the query's leading question mark, so
            // id=5 becomes the key id with the value 5.
            string action;

            //web link: the action is the path
            if (uri.Host.ToLower() == "app.pharmacy-app.example")
                action = uri.LocalPath.TrimStart(new[] { '/' });
            else //custom scheme link: the action is the host
                action = uri.Host;

            NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);
            DeepLinkManager.HandleDeepLink(action, query);
        }
    }
}
