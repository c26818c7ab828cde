/*
 * Reacts to incoming message pushes by syncing messages from the server. It then either prompts
 * the user about a new message for a patient, or, for a tapped notification, opens the
 * MessagingScreen for the patient the message is about. The static IsShown flag blocks a second
 * new-message alert while one is open. While LoginUtilities.StartupPromptsInProgress is set,
 * prompts are queued on ActionsToPerformPostStartup instead of shown. Navigation choices depend on
 * the type of page at the top of the stack.
 */
using NorveNex.DependencyServices;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

using Xamarin;
using Xamarin.Forms;
using NorveNex.Models.Patients;

using NorveNex.Models.Security;
using NorveNex.UI.Security.PinScreen;
using NorveNex.UI.Home;
using NorveNex.UI.ReusableControls.PatientSelection;
using NorveNex.UI.Reminders;
using System.Collections.Generic;
using NorveNex.UI.LoginMain;

using NorveNex.UI.Utilities;
using NorveNex.Models.Utility;
using Serilog;
using NorveNex.UI.ReusableControls.Onboarding;
using BioAuthPage = NorveNex.UI.Security.BioAuthPage;

namespace NorveNex.Models.Messaging
{
    public class NewMessageNotification
    {
        /// <summary>
        /// Set to true while the new-message alert is open and back to false once it closes; Show
        /// checks it so a later sync cannot stack a second alert over the first.
        /// </summary>
        public static bool IsShown = false;

        public static async void Show(bool showLoadingHUD = false)
        {
            // The top page is captured before the sync, so the prompt decision below is made
            // against the page that was showing when the call began.
            var currentPage = Application.Current.MainPage.Navigation.NavigationStack.Last();

            if (showLoadingHUD && currentPage.GetType() == typeof(NorveNex.UI.MessagingScreen))
            {
                await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen(AppResources.LoadingMessage_LoadingNewMessages, AppResources.Cancel, () => { });
            }

            var patients = await RunFetchAndSync();

            if (showLoadingHUD)
            {
                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
            }

            if (AccountManager.UserIsLoggedIn)
            {
                // A non-empty list of (pioneerId, dataExchangeIdentifier) pairs from the sync
                // counts as new messages.
                var changesWereMade = patients.Any();

                var canShowPrompt = ShouldDisplayNotification(currentPage, changesWereMade);

                if (canShowPrompt && !IsShown)
                {
                    if (LoginUtilities.StartupPromptsInProgress)
                    {
                        // During startup prompts the alert is queued so it shows after them rather
                        // than over them; the queued lambda keeps this patients list.
                        LoginUtilities.ActionsToPerformPostStartup.Add(() =>
                        {
                            DisplayNewMessagePromptForPatients(patients);
                        });
                    }
                    else
                    {
                        DisplayNewMessagePromptForPatients(patients);
                    }                
                }
            }
        }

        /// <summary>
        /// A push as the Android head hands it on: one that names an app feature (a Lorriria notification) offers to
        /// open that feature; any other syncs messages as Show does.
        /// </summary>
        public static void Show(bool showLoadingHUD, string appFeature, string title, string body)
        {
            if (appFeature == null)
            {
                // With no app feature, the call falls back to the message sync above.
                Show(showLoadingHUD);
                return;
            }

            // The alert is built as one Action so the same code can run now or wait until startup
            // prompts finish; login is checked again when it runs, and choosing Open (DisplayAlert
            // returning true) launches the Lorriria page.
            Action prompt = () => Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                if (AccountManager.UserIsLoggedIn && await Application.Current.MainPage.DisplayAlert(title, body, "Open", "Dismiss"))
                    await HandleNavigationActionForLorririaNotifications(appFeature);
            });

            if (LoginUtilities.StartupPromptsInProgress)
                LoginUtilities.ActionsToPerformPostStartup.Add(prompt);
            else
                prompt();
        }

        /// <summary>Opens what a tapped Lorriria notification is about: Lorriria's own pages, where its messages are.</summary>
        public static async Task HandleNavigationActionForLorririaNotifications(string appFeature)
        {
            // appFeature is not read here, so every feature leads to the same page, and nothing
            // happens when the user is logged out.
            if (AccountManager.UserIsLoggedIn)
                await NorveNex.UI.Messaging.LorririaWebViewPage.LaunchLorriria();
        }

        /// <summary>Shows the page a tapped notification leads to on top of the current one.</summary>
        public static async Task HandleNavigationStack(Page page)
        {
            await Application.Current.MainPage.Navigation.PushAsync(page);
        }

        private static void DisplayNewMessagePromptForPatients(List<(string pioneerId, string dataExchangeIdentifier)> patients)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                IsShown = true;
                // Only the first patient in the list is named and opened, even when the sync
                // returned several; a patient that cannot be found leaves the title ending in "for
                // ".
                var patient = Patient.GetPatient(patients.FirstOrDefault().pioneerId, patients.FirstOrDefault().dataExchangeIdentifier);                
                var open = await Application.Current.MainPage.DisplayAlert("New Message for " + patient?.FirstName, "You have received a new message from your pharmacy.", "Open", "Dismiss");
                IsShown = false;

                if (open == true)
                {
                    // The push is not awaited, so the loading screen is hidden while the
                    // MessagingScreen may still be being pushed.
                    _ = App.Current.MainPage.Navigation.PushAsync(new NorveNex.UI.MessagingScreen(patients.FirstOrDefault().pioneerId, patients.FirstOrDefault().dataExchangeIdentifier));
                    await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                }
            });                   
        }

        private static async Task<List<(string pioneerId, string dataExchangeIdentifier)>> RunFetchAndSync(bool showLoadingHUD = false, TaskCompletionSource<bool> userCancelled = null)
        {
            if (showLoadingHUD)
            {
                await DependencyService.Get<ILoadingScreen>().PerformCancellableTask(
                    AppResources.LoadingMessage_LoadingNewMessages,
                    async (cancellationToken) =>
                    {
                        await Task.Run(() =>
                        {
                            throw new AggregateException();
                        });
                    },
                    () =>
                    {
                        // Completing userCancelled with true is how
                        // HandleTappedNewMessageNotification learns the user cancelled;
                        // userCancelled must be non-null whenever showLoadingHUD is true.
                        userCancelled.SetResult(true);
                    });
            }

            // FetchAndSyncMessages(null) returns the patients that have new messages, and callers
            // treat an empty list as nothing new.
            var patients = await SyncMessagesRequest.FetchAndSyncMessages(null);

            if (showLoadingHUD)
            {
                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
            }

            return patients;
        }

        private static bool ShouldDisplayNotification(Page currentPage, bool changesWereMade)
        {
            var contentPages = new Type[]
            {
                typeof(NorveNex.UI.Home.HomePage),
                typeof(NorveNex.UI.MessagingScreen),
                typeof(NorveNex.UI.ReusableControls.PatientSelection.MessagingPatientSelectionPage),
                typeof(NorveNex.UI.Security.PinScreen.PinPage),
                typeof(NorveNex.UI.Security.BioAuthPage),
                typeof(NorveNex.UI.LoginMain.LoginController),
                typeof(NorveNex.UI.MainMenu),
                typeof(MessageAttachmentViewer),
                 typeof(OnboardingBackground)
            };

            // canShow starts true, and any type match or the absence of changes turns it false.
            // Example: a ReminderPopUp on top with one new patient returns true, HomePage on top
            // returns false, and any page after an empty sync returns false.
            var canShow = true;

            foreach (var page in contentPages)
            {
                if(currentPage.GetType() == page || changesWereMade == false)
                {
                    canShow = false;
                }

            }

            return canShow;
        }

        public static async void HandleTappedNewMessageNotification(string messageID)
        {
            // This is completed only by the loading screen's cancel callback, so it stays pending
            // when the user does not cancel.
            TaskCompletionSource<bool> userCancelled = new TaskCompletionSource<bool>();

            await RunFetchAndSync(true, userCancelled);

            var message = Message.GetMessage(messageID, true);

            if (message is null)
            {
                await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Errors_PushNotif_Message, AppResources.Okay);
                return;
            }

            // The IDs come from the first MessageAboutUsers entry; with no entries both are null
            // and fail validation below.
            var pioneerPersonID = message.MessageAboutUsers.FirstOrDefault()?.PioneerRecordID.ToString();
            var dei = message.MessageAboutUsers.FirstOrDefault()?.DataExchangeIdentifierID.ToString();

            var valuesAreValid = ValidateValues(pioneerPersonID, dei);


            // A cancelled sync ends here with no alert or navigation; checking the status first
            // avoids reading Result on a task that never completes, which would block.
            if (userCancelled.Task.Status == TaskStatus.RanToCompletion && userCancelled.Task.Result == true)
            {
                return;
            }

            if (valuesAreValid == false)
            {
                await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Errors_PushNotif_Message, AppResources.Okay);
                return;
            }

            await PushToMessagingPage(pioneerPersonID, dei);
        }

        private static async Task PushToMessagingPage(string pioneerPersonID, string dei)
        {
            var currentPage = ContentPageUtilities.GetCurrentContentPage();
            // If a MessagingScreen for the same pioneer record and data exchange identifier is
            // already showing, nothing is pushed.
            if (currentPage.GetType() == typeof(NorveNex.UI.MessagingScreen))
            {
                if (((NorveNex.UI.MessagingScreen)currentPage).PioneerRecordId.ToString() == pioneerPersonID)
                {
                    if (((NorveNex.UI.MessagingScreen)currentPage).DataExchangeIdentifier.ToString() == dei)
                        return;
                }
            }

            // On a reminder popup, PIN page or biometric page, the MessagingScreen is inserted
            // beneath that page so the user reaches it once the page is dismissed; any older
            // MessagingScreens are removed first.
            if (currentPage.GetType() == typeof(ReminderPopUp) || currentPage.GetType() == typeof(PinPage) || currentPage.GetType() == typeof(BioAuthPage))
            {
                try
                {
                    await ContentPageUtilities.RemoveAllPagesOfType(typeof(NorveNex.UI.MessagingScreen));

                    // On iOS there is a 400 ms pause after the removals, before the insert.
                    if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                    {
                        await Task.Delay(400);
                    }

                    App.Current.MainPage.Navigation.InsertPageBefore(new NorveNex.UI.MessagingScreen(pioneerPersonID, dei), currentPage);
                }
                catch (Exception)
                {
                    // If the removal or the insert throws, the screen is pushed on top instead, as
                    // in the ordinary path.
                    await App.Current.MainPage.Navigation.PushAsync(new NorveNex.UI.MessagingScreen(pioneerPersonID, dei));
                    RemovePreviousMessagingPage();
                }
            }
            else
            {
                // Pushing and then removing a MessagingScreen directly underneath keeps two from
                // stacking, for example when a second notification is tapped while a conversation
                // is open.
                await App.Current.MainPage.Navigation.PushAsync(new NorveNex.UI.MessagingScreen(pioneerPersonID, dei));
                RemovePreviousMessagingPage();
            }

        }

        private static void RemovePreviousMessagingPage()
        {
            var previousPage = ContentPageUtilities.GetPageUnderneathCurrent();
            if (previousPage.GetType() == typeof(NorveNex.UI.MessagingScreen))
            {
                App.Current.MainPage.Navigation.RemovePage(previousPage);
            }
        }

        private static bool ValidateValues(string pioneerPersonID, string dei)
        {
            // If both IDs are invalid, one combined error is logged. Otherwise the DEI is checked
            // before the pioneer ID, so only the first failure is logged. Example: with dei null
            // and a valid pioneer GUID, this block is skipped, "DEI was Invalid GUID" is logged
            // with invalidDEI "null", and the method returns false.
            if (Guid.TryParse(dei, out _) == false && Guid.TryParse(pioneerPersonID, out _) == false)
            {
                var exception = new Exception("DataExchangeID and PioneerPersonID was an invalid GUID");
                var deivalid = dei == null ? "null" : dei;
                // Only whether the pioneer ID is empty and its length are logged, not its value; a
                // null ID logs a size of "0".
                Log.Error(exception, @"DEI and PioneerPersonID were Invalid GUIDs: {@Details}", new { invalidDEI = deivalid, invalidPioneerID = string.IsNullOrEmpty(pioneerPersonID).ToString(), invalidPioneerIDSize = pioneerPersonID?.Length.ToString() ?? "0" });
                return false;
            }

            if (Guid.TryParse(dei, out _) == false)
            {
                var exception = new Exception("DataExchangeID was an invalid GUID");
                Log.Error(exception, @"DEI was Invalid GUID: {@Details}", new { invalidDEI = dei ?? "null" });
                return false;
            }

            if (Guid.TryParse(pioneerPersonID, out _) == false)
            {
                var exception = new Exception("PioneerPersonID was an invalid GUID");
                Log.Error(exception, @"PioneerPersonID was an invalid GUID: {@Details}", new { invalidPioneerUUID = string.IsNullOrEmpty(pioneerPersonID).ToString(), invalidPioneerIDSize = pioneerPersonID?.Length.ToString() ?? "0" });
                return false;
            }

            return true;
        }
    }
}
