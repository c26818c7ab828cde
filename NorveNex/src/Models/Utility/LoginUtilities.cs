/*
 * Handles what follows a sign-in or app entry, keeping every step's shared data in static members.
 * A login result enters at CheckLoginResponse, which either pushes account validation or the
 * legacy-migration notice, or continues into SettingsPinCreation, where optional PIN or
 * security-option pages come before PerformInitialInfoDownload and the home page. On later entry
 * AuthenticateAndUpdate puts a biometric or PIN page in front of Update, which refreshes settings,
 * profile and hours. ShowStartupPrompts chains notification permission, startup webcalls, the
 * update prompt, terms of use and SMS terms. SMS terms run through legal-language pages,
 * acceptance, sending a registration code and checking it. Location IDs, SmsTerms and Settings
 * must be filled by earlier steps before later requests read them.
 */
using System;
using System.Threading.Tasks;
using Serilog;
using NorveNex.Models.ServiceRequests.Security;
using Xamarin.Forms;
using NorveNex.UI.Wizards;
using System.Collections.Generic;
using NorveNex.Models.Security.User;
using NorveNex.Models.Settings;
using NorveNex.DependencyServices;
using NorveNex.Models.Registration;
using NorveNex.UI.Home;
using NorveNex.Models.Security;
using System.Threading;
using NorveNex.Resources;
using System.Linq;
using NorveNex.Models.Patients.Profile;
using NorveNex.Models.ServiceRequests;
using NorveNex.Framework;
using NorveNex.Models.ServiceRequests.Locations;
using NorveNex.Models.ServiceRequests.PushNotifications;
using NorveNex.Models.ServiceStatus;
using Xamarin.Essentials;
using NorveNex.UI.Security;
using NorveNex.UI.Security.PinScreen;
using NorveNex.Models.Extensions;
using NorveNex.Models.Device;
using NorveNex.Models.ServiceRequests.ValidationCode;
using NorveNex.Models.Locations;
using NorveNex.Models.DeepLinking;

namespace NorveNex.Models.Utility
{
    /// <summary>
    /// Only static members, so every flow reads and writes the same state. Whichever caller stored
    /// location, terms or settings values last supplies them to every later request and page.
    /// </summary>
    public class LoginUtilities
    {
        /// <summary>
        /// Set to true just before a biometric or PIN page is pushed in AuthenticateAndUpdate.
        /// Cleared at the end of Update, or in the completion of its initial-download branch.
        /// </summary>
        public static bool AuthenticationInProgress = false;
        /// <summary>
        /// Set to true only after RegistrationService accepts a code request. While it is true,
        /// PerformSmsValidationWorkflow skips sending and goes straight to code entry.
        /// ShowSMSTermsIfNeeded sets it back to false before each SMS-terms round and again after a
        /// code is validated.
        /// </summary>
        public static bool RegistrationCodeHasBeenSent = false;

        /// <summary>
        /// Kept by CheckLoginResponse so that SecurityUpgradeNotice_ButtonClickedAsync, which runs
        /// later on a button tap after CheckLoginResponse has returned, can pass the failed
        /// response and password to the registration controller.
        /// </summary>
        private static AuthenticationResult LegacyAccountLoginResponse { get; set; }
        private static string LegacyPassword { get; set; } = null;

        /// <summary>
        /// Replaced by ShowSMSTermsAcceptanceExplainationPage, by GetMobileVersionSettings, by
        /// PerformStartupWebcalls and by ShowSMSTermsIfNeeded. ShowSmsTerms and
        /// SmsExplanation_ButtonClicked read its members without a null check, so it must be filled
        /// before either runs. The startup paths fall back to a new SmsTerms when the response has
        /// none.
        /// </summary>
        private static SmsTerms SmsTerms { get; set; }
        /// <summary>
        /// Filled either by ShowSMSTermsAcceptanceExplainationPage or by
        /// PopulateLocationProperties. AcceptSMSTerms, SendRegistrationCode and
        /// ValidateRegistrationCode call .Value on LocationDEI and PioneerPersonID, so both must be
        /// non-null before those requests run or .Value throws InvalidOperationException.
        /// </summary>
        private static Guid? LocationID { get; set; } = null;
        private static Guid? LocationDEI { get; set; } = null;
        private static Guid? PioneerPersonID { get; set; } = null;
        /// <summary>
        /// Substituted for the #PharmacyName# placeholder in SMS legal pages, but only when it is
        /// non-empty.
        /// </summary>
        private static string LocationName { get; set; } = null;
        /// <summary>
        /// Called by GetMobileVersionSettings with the new SmsTerms on success, or with null when
        /// the request fails and no wait-time page took over. It is invoked without a null check,
        /// so ShowSMSTermsAcceptanceExplainationPage has to set it first.
        /// </summary>
        private static Action<SmsTerms> MobileVersionSettingsAction { get; set; }
        /// <summary>
        /// Supplies RegistrationCodeAlphabet to the code-entry screen. It is set by
        /// ShowSMSTermsAcceptanceExplainationPage, and overwritten by ShowStartupPrompts once the
        /// startup webcalls succeed.
        /// </summary>
        public static RegistrationSettings Settings { get; set; }

        /// <summary>
        /// Returns true only when a follow-up page (account validation or the legacy upgrade
        /// notice) has been pushed, and the caller should stop there. Both shown errors and a
        /// successful login return false. On success, SettingsPinCreation is started without
        /// awaiting, so false comes back while PIN setup and the download are still running.
        /// </summary>
        public static async Task<bool> CheckLoginResponse(AuthenticationResult response, string password = null, bool optInForAccountAuthentication = false)
        {
            if (response.IsError)
            {
                // Only an error whose user data is invalid and whose result is
                // AccountInformationNotValid leads to ValidateAccount. The password from this
                // attempt is captured so the retry after validation can reuse it.
                if (!response.IsUserDataValid && response.ResultCode == ServiceResult.AccountInformationNotValid)
                {
                    await App.Current.MainPage.Navigation.PushAsync(new UI.LoginMain.ValidateAccount(async (username) =>
                    {
                        // The failed sign-in left no session: the validated account signs in again, which continues as a sign-in does
                        await new UI.LoginMain.LoginController().CheckUsersCredentials(username, password);
                    }));

                    // Tells the caller that navigation has moved to the validation page, so it
                    // shows no alert of its own.
                    return true;
                }
                else if (response.ResultCode == ServiceResult.MigrateNorveNexLegacyUser)
                {
                    // Both values outlive this call. The notice's button handler reads them only
                    // when the user taps, which is after this method has returned.
                    LoginUtilities.LegacyAccountLoginResponse = response;
                    LoginUtilities.LegacyPassword = password;

                    //An account that has not had its data migrated to the Term 1.0 standards
                    BaseWizardPage legacyAccountPage = new BaseWizardPage("SecurityUpgradeNoticeExplanationPage", new ExplanationContentArea(), true, false);
                    // Tapping the notice hands the stored response and password to registration
                    // and starts the registration wizard.
                    legacyAccountPage.ButtonClicked += SecurityUpgradeNotice_ButtonClickedAsync;
                    await App.Current.MainPage.Navigation.PushAsync(legacyAccountPage);

                    Log.Information("Started Legacy User Migration. Details: {@Details}", new { date = DateTime.Now.ToString("MM/dd/yyyy HH:mm tt") });
                    return true;
                }
                else
                {
                    // Any other error first checks the service status. A Maintenance status shows
                    // that status message instead of the login error. A null status response falls
                    // back to the login error text.
                    ServiceStatusResponse maintenanceResponse = await ServiceStatusManager.GetCurrentStatus();
                    if (maintenanceResponse != null && maintenanceResponse.Status == StatusType.Maintenance)
                    {
                        ShowAlert(null, maintenanceResponse.StatusMessage, null);
                    }
                    else
                    {
                        // An empty ErrorMessage is replaced by the default error message inside
                        // ShowAlert.
                        ShowAlert(null, response.ErrorMessage, null);
                    }
                    return false;
                }
            }

            // Reached only when response.IsError is false: the login-success audit comes first,
            // then PIN or security-option setup and the data download.
            AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.LoginSuccess);

            // This Task is not awaited, so the false returned below does not wait for the download
            // or the home-page push.
            SettingsPinCreation("Downloading account information...", optInForAccountAuthentication);

            return false;
        }

        /// <summary>
        /// Runs when the legacy upgrade notice's button is clicked. It relies on CheckLoginResponse
        /// having stored the response and password, and then hands control to the registration
        /// controller singleton.
        /// </summary>
        private static void SecurityUpgradeNotice_ButtonClickedAsync(object sender, BaseWizardPageButtonClickEventArgs args)
        {
            UI.Registration.OnboardingWizard.RegistrationController.RegistrationControllerInstance.SetLegacyAccountProperties(LoginUtilities.LegacyAccountLoginResponse, LoginUtilities.LegacyPassword);
            UI.Registration.OnboardingWizard.RegistrationController.RegistrationControllerInstance.ShowRegistration();
        }

        /// <summary>
        /// Any null or empty argument is replaced by a resource default. For example,
        /// ShowAlert(null, "", null) shows the default title, the default message and the standard
        /// OK text. The alert is posted to the main thread and not awaited, so this method returns
        /// before the user dismisses it.
        /// </summary>
        private static void ShowAlert(string title, string message, string buttonText)
        {
            if (string.IsNullOrEmpty(title))
            {
                title = AppResources.AdvancedResponse_DefaultErrorTitle;
            }
            if (string.IsNullOrEmpty(message))
            {
                message = AppResources.AdvancedResponse_DefaultErrorMessage;
            }
            if (string.IsNullOrEmpty(buttonText))
            {
                buttonText = AppResources.StandardButtons_Ok;
            }
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                await UI.Utilities.ContentPageUtilities.GetCurrentContentPage().DisplayAlert(title, message, buttonText);
            });
        }

        /// <summary>
        /// Picks one of three routes, and each one ends in PerformInitialInfoDownload followed by
        /// GoToHomePage when the download succeeds. Opting in pushes PIN creation first. An account
        /// already registered with AccountUsingSecOpt gets the SecurityOptions page. Any other
        /// account downloads at once. The UserData and GlobalUserID lookups below the opt-in branch
        /// assume a current session.
        /// </summary>
        public static async Task SettingsPinCreation(string LoadingMessage = "Checking for updates...", bool optInForAccountAuthentication = false)
        {
            // The App Center user ID is the device ID followed by the global user ID. If the
            // session or user data is null, the ?. chain yields null and the concatenation leaves
            // only the device ID.
            Microsoft.AppCenter.AppCenter.SetUserId(DeviceID.GetDeviceID() + UserSession.GetUserSession()?.UserData?.GlobalUserID);
            LegacyAccountInfoMigration.ClearLegacyAccountData();

            if (optInForAccountAuthentication)
            {
                await App.Current.MainPage.Navigation.PushAsync(new PinCreation(PinCreation.PinCreationPages.CreatePin, false, () =>
                {
                    // Runs after the PIN is created. It records the account's global user ID in
                    // the same store that UsesSecOpt queries in the next branch, and then starts
                    // the download.
                    AccountUsingSecOpt.Add(UserSession.GetUserSession().UserData.GlobalUserID);
                    PerformInitialInfoDownload(LoadingMessage, () =>
                    {
                        GoToHomePage();
                    });
                }));
            }
            else if (AccountUsingSecOpt.UsesSecOpt(UserSession.GetUserSession().UserData.GlobalUserID))
            {
                // The security-options page continues to the download and the home page through
                // its completion callback.
                SecurityOptions secOptPage = new SecurityOptions(() =>
                {
                    PerformInitialInfoDownload(LoadingMessage, () =>
                    {
                        GoToHomePage();
                    });
                });
                // With the back button hidden, finishing the security-options page is the only way
                // forward from it.
                NavigationPage.SetHasBackButton(secOptPage, false);
                await App.Current.MainPage.Navigation.PushAsync(secOptPage);
            }
            else
            {
                PerformInitialInfoDownload(LoadingMessage, () =>
                {
                    GoToHomePage();
                });
            }
        }

        /// <summary>
        /// The settings request runs inside a cancellable loading screen. Only a non-error settings
        /// response goes on to download the profile, enroll notifications, start message sync and
        /// update hours. Cancellation, a null response or an error shows a retry alert instead of
        /// calling completion, so completion runs only after an attempt that succeeds.
        /// </summary>
        public static async Task PerformInitialInfoDownload(string LoadingMessage, Action completion)
        {
            // Both locals are captured by the lambdas and read after the loading task has
            // finished, so they carry the result and the cancel state out of
            // PerformCancellableTask.
            SettingsResponse settings = null;
            bool userCanceled = false;
            await DependencyService.Get<ILoadingScreen>().PerformCancellableTask(LoadingMessage, async (token) =>
            {
                settings = await SettingsRequest.Settings(token);
                if (settings != null && !settings.IsError)
                {
                    await ProfileInfoManager.DownloadProfileInfo();
                    await EnrollNotificationRequest.EnrollNotifications();
                    Messaging.SyncMessagesRequest.FetchAndSyncMessages();
                    HoursRequest.UpdateAllHours();
                }
            }, () =>
            {
                // Called by the loading screen when the user cancels. The flag routes this attempt
                // to the retry alert.
                userCanceled = true;
            });

            // The loading screen is hidden only on the paths where the user did not cancel.
            if (!userCanceled)
            {
                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
            }

            // For example, a cancel with settings still null shows only the failure resource text.
            // An error response adds a space and its ErrorMessage after that text.
            if (userCanceled || settings == null || settings.IsError)
            {
                string retryMessage = AppResources.Client_InitialProfileDownloadFailedMessage;
                if (settings != null)
                {
                    retryMessage += " " + settings.ErrorMessage;
                }
                Action leftButtonAction = () =>
                {
                    AccountManager.Logout("PerformInitialInfoDownload");
                };
                Page currentPage = UI.Utilities.ContentPageUtilities.GetCurrentContentPage();
                string leftButtonActionText = AppResources.Client_LogoutButton;
                // When the current page is the login wizard page, the left button reads Cancel and
                // its action is empty, so the alert just closes and the user stays on that page.
                // On any other page the left button logs out.
                if (currentPage is BaseWizardPage wizardPage && wizardPage.ResourceTypeName == UI.LoginMain.LoginController.PageName)
                {
                    leftButtonActionText = AppResources.Cancel;
                    leftButtonAction = () => { };
                }
                // DisplayAlert returns true for its accept button, which here is the left Logout
                // or Cancel button. Retry is the cancel button, so it returns false and takes the
                // else branch.
                if (await App.Current.MainPage.DisplayAlert("", retryMessage, leftButtonActionText, AppResources.Client_RetryButton))
                {
                    leftButtonAction();
                }
                else
                {
                    // Each retry is a new nested call with the same message and completion.
                    // Completion runs once, inside whichever attempt succeeds.
                    await PerformInitialInfoDownload(LoadingMessage, completion);
                }
            }
            else
            {
                completion();
            }
        }

        /// <summary>
        /// Async void, so callers cannot await it. Everything below the current page is removed
        /// before HomePage is pushed on top.
        /// </summary>
        public static async void GoToHomePage()
        {
            UI.Utilities.ContentPageUtilities.WipeStackUnderneathCurrentPage();
            await App.Current.MainPage.Navigation.PushAsync(new UI.Home.HomePage());
            // ShowStartupPrompts checks HomePageShown, so it has to come after the awaited push,
            // not before.
            LoginUtilities.ShowStartupPrompts();
        }

        /// <summary>
        /// The stored authentication type selects the gate. For biometric or PIN, the flag is set
        /// and a page is pushed whose success callback removes every page of that type and then
        /// runs Update. Any other type runs Update straight away, without setting the flag.
        /// </summary>
        public static async Task AuthenticateAndUpdate()
        {
            AuthenticationType authType = await AuthenticationSettings.GetAuthenticationType();
            if (authType == AuthenticationType.BioAuthentication)
            {
                AuthenticationInProgress = true;
                await App.Current.MainPage.Navigation.PushAsync(new BioAuthPage(async () =>
                {
                    await UI.Utilities.ContentPageUtilities.RemoveAllPagesOfType(typeof(BioAuthPage));
                    Update();
                }));
            }
            else if (authType == AuthenticationType.Pin)
            {
                AuthenticationInProgress = true;
                //Loging into app using local pin through PinPage
                await App.Current.MainPage.Navigation.PushAsync(new PinPage(async () =>
                {
                    await UI.Utilities.ContentPageUtilities.RemoveAllPagesOfType(typeof(PinPage));
                    Update();
                }));
            }
            else
            {
                Update();
            }
        }

        /// <summary>
        /// When no locations are cached, it runs the full initial download and returns at once, and
        /// the rest of the work happens in that download's completion. Otherwise it shows startup
        /// prompts, refreshes settings, starts a profile download and, when settings succeed,
        /// decides on message sync and refreshes hours.
        /// </summary>
        public static async Task Update()
        {
            //I don't think this should ever be true, but better safe than sorry
            if (LocationManager.GetAllLocations().Count() == 0)
            {
                // The Task from the download is not awaited. The return below runs straight away,
                // and prompts, polling, clearing the flag and the deep link wait in the
                // completion, which only a successful download reaches.
                LoginUtilities.PerformInitialInfoDownload(AppResources.LoadingMessage_InitialInformationDownload, async () =>
                {
                    ShowStartupPrompts();
                    NotificationService.CheckForNewMessagesEvery(1);
                    LoginUtilities.AuthenticationInProgress = false;
                    await DeepLinking.DeepLinkManager.RunDeepLinkAction();
                });
                return;
            }

            // ShowStartupPrompts makes its own webcalls, so it starts before this method's
            // settings refresh.
            LoginUtilities.ShowStartupPrompts();

            // Keep track of how many patients we already have before we download the latest info
            int prePatientCount = LocationManager.GetAllPatientsCount();

            // Update system settings and location info
            SettingsResponse settings = await SettingsRequest.Settings(CancellationToken.None);

            // Try to download the latest account info after logging in

            // Handle this on a separate thread, since using the results are optional
            _ = ProfileInfoManager.DownloadProfileInfo();

            // The settings call can change the cached patients, so the count taken before it is
            // compared with a fresh one. For example, 2 patients before and 3 after triggers
            // FetchAndSyncMessages, while 2 and 2 skips it. Hours are refreshed whenever settings
            // succeed.
            if (!settings.IsError)
            {
                //Hours are only downloaded after logging in the first time. This updates the hours on all subsequent logins.
                int postPatientCount = LocationManager.GetAllPatientsCount();
                if (prePatientCount != postPatientCount)
                {
                    Messaging.SyncMessagesRequest.FetchAndSyncMessages();
                }
                
                HoursRequest.UpdateAllHours();
            }

            // Polling starts and the flag clears whether or not the settings request failed.
            NotificationService.CheckForNewMessagesEvery(1);
            LoginUtilities.AuthenticationInProgress = false;
        }

        /// <summary>
        /// Shows a page that allows the user to choose from one of the validation contact options available to them.
        /// </summary>
        /// <returns></returns>
        public static async Task ShowMultipleNumbersPageIfNeeded(List<ValidationPhoneNumber> validationPhoneNumbers, bool hasBackButton, bool hasLogoutButton, Action<ValidationPhoneNumber> completion)
        {
            // When the user is not logged in it returns without showing anything and without
            // invoking completion.
            if (!AccountManager.UserIsLoggedIn)
            {
                return;
            }
            // A null list and an empty list both lead to NoPhoneNumber. That prompt's callback
            // pops it and runs this method again with the list it supplies.
            if (validationPhoneNumbers != null)
            {
                if (validationPhoneNumbers?.Count == 0)
                {
                    // What if the person is technically already registered but they forgot their cell phone? they can still fill out the registration because they gave us their registration code, but they will have no way of validating
                    await UI.MissingPhoneNumberPrompt.NoPhoneNumber(async phoneList =>
                    {
                        await App.Current.MainPage.Navigation.PopAsync();
                        await LoginUtilities.ShowMultipleNumbersPageIfNeeded(phoneList, hasBackButton, hasLogoutButton, completion);
                    }, hasBackButton, true);
                }
                else if (validationPhoneNumbers?.Count == 1)
                {
                    // A single number is stored as PersistentSMSPhone inside a Realm write, and
                    // completion fires at once without showing any selection page.
                    RealmManager.Write(() =>
                    {
                        AccountUser.Current.PersistentSMSPhone = validationPhoneNumbers[0].PhoneNumber;
                    });
                    completion?.Invoke(validationPhoneNumbers[0]);
                }
                else if ((App.Current.MainPage.Navigation.NavigationStack.LastOrDefault() as BaseWizardPage)?.ResourceTypeName == "MultiplePhoneSelectionPage")
                {
                    ((((App.Current.MainPage.Navigation.NavigationStack.LastOrDefault() as BaseWizardPage)?.ContentView) as UI.Registration.OnboardingWizard.WizardContentAreas.ValidationCodeSelectionOptions))?.RefreshView(validationPhoneNumbers);
                }
                else
                {
                    // Reached with two or more numbers when the top page is not already a
                    // MultiplePhoneSelectionPage. If it were, that page's view would be refreshed
                    // with the new list instead of a second page being pushed.
                    UI.Registration.OnboardingWizard.WizardContentAreas.ValidationCodeSelectionOptions validateView = new UI.Registration.OnboardingWizard.WizardContentAreas.ValidationCodeSelectionOptions(validationPhoneNumbers, null, hasBackButton, hasLogoutButton, completion);
                    BaseWizardPage validateLoginCode = new BaseWizardPage("MultiplePhoneSelectionPage", validateView, hasBackButton, false);
                    // The primary button stores the view's formatted cell number and builds a
                    // ValidationPhoneNumber from FormattedCell and CellGuid for completion.
                    // Tapping it again invokes completion again.
                    validateLoginCode.ButtonClicked += (s, e) =>
                    {
                        RealmManager.Write(() =>
                        {
                            AccountUser.Current.PersistentSMSPhone = validateView.FormattedCell;
                        });
                        completion?.Invoke(new ValidationPhoneNumber() { PhoneNumber = validateView.FormattedCell, PatientPhoneID = validateView.CellGuid });
                    };

                    // The second button depends on NumberOfValidContacts, which may differ from
                    // the list length. For example, 1 valid contact hides it, 2 show it with its
                    // default text, and 3 or more show it with the alternate title set below.
                    if (UI.Registration.OnboardingWizard.WizardContentAreas.ValidationCodeSelectionOptions.NumberOfValidContacts(validationPhoneNumbers) >= 2)
                    {
                        validateLoginCode.Button2BackgroudColor = UI.UIStandards.ColorConstants.ButtonPrimaryColor7;
                        validateLoginCode.Button2Clicked += async (s, e) =>
                        {
                            await UI.MissingPhoneNumberPrompt.WrongPhoneNumber(async phoneList =>
                            {
                                await App.Current.MainPage.Navigation.PopAsync();
                                await LoginUtilities.ShowMultipleNumbersPageIfNeeded(phoneList, hasBackButton, hasLogoutButton, completion);
                            }, hasBackButton, hasLogoutButton);
                        };
                    }
                    else
                    {
                        validateLoginCode.button2.IsVisible = false;
                    }

                    if (UI.Registration.OnboardingWizard.WizardContentAreas.ValidationCodeSelectionOptions.NumberOfValidContacts(validationPhoneNumbers) >= 3)
                    {
                        validateLoginCode.button2.TitleText = AppResources.MultiplePhoneSelectionPage_Button2TextAlternate;
                    }

                    await App.Current.MainPage.Navigation.PushAsync(validateLoginCode);
                }
            }
            else
            {
                await UI.MissingPhoneNumberPrompt.NoPhoneNumber(async phoneList =>
                {
                    await App.Current.MainPage.Navigation.PopAsync();
                    await LoginUtilities.ShowMultipleNumbersPageIfNeeded(phoneList, hasBackButton, hasLogoutButton, completion);
                }, hasBackButton, true);
            }
        }
        /// <summary>
        /// Does nothing when the user is logged out. Otherwise it adds a toolbar item that asks for
        /// confirmation and logs out on Yes. Each call adds another item, so a page passed in twice
        /// gets two buttons.
        /// </summary>
        public static void AddLogoutButtonIfNeeded(Page page)
        {
            if (AccountManager.UserIsLoggedIn)
            {
                ToolbarItem logoutButton = new ToolbarItem()
                {
                    Text = AppResources.Client_LogoutButton,
                    Order = ToolbarItemOrder.Primary,
                    Priority = 0
                };
                logoutButton.Clicked += async (s, e) =>
                {
                    if (await App.Current.MainPage.DisplayAlert("", AppResources.Client_LogoutQuestion, AppResources.Client_Yes, AppResources.Client_No))
                    {
                        await AccountManager.Logout("AddLogoutButtonIfNeeded");
                    }
                };
                page.ToolbarItems.Add(logoutButton);
            }
        }
        /// <summary>
        /// Shows an informational page prompting the user about SMS. Will trigger a WebCall that retrieves a legal document to display which the user must accept. Included are additional delegate functions which can be used depending on the workflow for a given scenario.
        /// </summary>
        /// <returns></returns>
        public static async Task ShowSMSTermsAcceptanceExplainationPage(Guid? locationID, Guid? locationDEI, Guid? pioneerPersonID, string cellNumber, List<ValidationPhoneNumber> phoneNumbers, string locationName, Action<SmsTerms> mobileVersionSettingsAction, Action<bool, string> smsAcceptedTermsAction, RegistrationSettings settings, bool userRequestingPasswordReset = false, ContactPreference? contactPreference = null, string email = null, string formattedContactPreference = null, bool makeMobileVersionSettingsCall = true)
        {
            // Stores every location and terms argument in static state that the later SMS steps
            // read. SmsTerms starts as the settings' terms, or null when settings is null. With
            // makeMobileVersionSettingsCall false nothing else happens: no page is shown and no
            // callback fires.
            LocationID = locationID;
            LocationDEI = locationDEI;
            PioneerPersonID = pioneerPersonID;
            LocationName = locationName;
            MobileVersionSettingsAction = mobileVersionSettingsAction;
            Settings = settings;
            SmsTerms = settings?.SmsTerms;

            // The fetched terms replace the seeded SmsTerms. The explanation page is shown before
            // MobileVersionSettingsAction runs.
            if (makeMobileVersionSettingsCall)
            {
                // Get all the required fields
                 await GetMobileVersionSettings(smsAcceptedTermsAction, cellNumber, phoneNumbers, userRequestingPasswordReset, contactPreference, email, formattedContactPreference);
            }
        }

        /// <summary>
        /// Only this method's first call can have showSMSAcceptanceExplanationPage false. The retry
        /// below passes no value for it, so a retried call always shows the SMS page.
        /// </summary>
        private static async Task GetMobileVersionSettings(Action<bool, string> smsAcceptedTermsAction, string phoneNumber, List<ValidationPhoneNumber> phoneNumbers, bool userRequestingPasswordReset = false, ContactPreference? contactPreference = null, string email = null, string formattedContactPreference = null, bool showSMSAcceptanceExplanationPage = true)
        {
            await DependencyService.Get<ILoadingScreen>().PerformCancellableTask(AppResources.LoadingMessage_RegistrationSettings, async (token) =>
            {
                AdvancedResponse<MobileVersionSettingResult> result = await SettingsService.MobileVersionSettingsGet(await MobileSettingsServiceRequest.Create(LocationDEI, phoneNumber), token);
                // After a cancel it returns without hiding the screen, showing terms or calling
                // MobileVersionSettingsAction.
                if (token.IsCancellationRequested)
                {
                    return;
                }
                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                if (result.IsSuccessful)
                {
                    SmsTerms = result.Result.SmsTerms;
                    if (showSMSAcceptanceExplanationPage)
                    {
                        await LoginUtilities.ShowSmsTerms(phoneNumber, smsAcceptedTermsAction, phoneNumbers, null, userRequestingPasswordReset, contactPreference, email, formattedContactPreference);
                    }
                    // Runs after the awaited push of the SMS explanation page, with the terms that
                    // were just stored.
                    LoginUtilities.MobileVersionSettingsAction(SmsTerms);
                }
                else
                {
                    Func<Task> RetryLogic = async () =>
                    {
                        await didPopWaitTimeSecondsPage();
                        await GetMobileVersionSettings(smsAcceptedTermsAction, phoneNumber, phoneNumbers, userRequestingPasswordReset, contactPreference, email, formattedContactPreference);
                    };
                    Action<MobileVersionSettingResult, AdvancedResponse<MobileVersionSettingResult>, ActionType> handler = LoginUtilities.GenerateActionHandler<MobileVersionSettingResult>(RetryLogic);
                    // HandleResponse reports whether a wait-time page took over. If it did,
                    // MobileVersionSettingsAction is not called now, and a Retry chosen later pops
                    // that page and runs the whole request again.
                    bool waitTimeTaken = await result.HandleResponse(App.Current.MainPage, completion: handler);
                    if (waitTimeTaken)
                    {
                        return;
                    }
                    LoginUtilities.MobileVersionSettingsAction(null);
                    return;
                }
            });
        }
        /// <summary>
        /// Shows an informational page prompting the user about SMS. Included are optional parameters which can be used depending on the workflow for a given scenario.
        /// </summary>
        /// <returns></returns>
        public static async Task ShowSmsTerms(string phoneNumber, Action<bool, string> smsAcceptedTermsAction, List<ValidationPhoneNumber> phoneNumbers = null, string phoneNumberID = null, bool userRequestingPasswordReset = false, ContactPreference? contactPreference = null, string email = null, string formattedContactPreference = null, bool hasBackButton = true)
        {
            // SmsTerms must be set before this runs. The page text is its UserLanguage, or the
            // resource default when that is empty. The primary button starts the legal-page
            // sequence. A wrong-number button appears only when a phone ID is given, and it
            // restarts number selection.
            string contentText = string.IsNullOrEmpty(SmsTerms.UserLanguage) ? AppResources.SMSAcceptanceExplanationPage_ContentText : SmsTerms.UserLanguage;
            ExplanationContentArea contentArea = new ExplanationContentArea(null, (contentText, true));
            UI.Registration.SMSTermsExplanation messageExplanationPage = new UI.Registration.SMSTermsExplanation("SMSAcceptanceExplanationPage", contentArea, hasBackButton);
            // Back only pops this page and starts no other step.
            messageExplanationPage.CustomBackButtonAction = async () =>
            {
                await App.Current.MainPage.Navigation.PopAsync();
            };
            messageExplanationPage.ButtonClicked += async (o, e) =>
            {
                await SmsExplanation_ButtonClicked(o, e, smsAcceptedTermsAction, phoneNumber, phoneNumberID, phoneNumbers, userRequestingPasswordReset, contactPreference, email, formattedContactPreference);
            };
            if (phoneNumberID != null)
            {
                messageExplanationPage.Button2.IsVisible = true;
                messageExplanationPage.Button2Clicked += async (s, e) =>
                {
                    await UI.MissingPhoneNumberPrompt.WrongPhoneNumber(async phoneList =>
                    {
                        await App.Current.MainPage.Navigation.PopAsync(); //popping SMS terms pages
                        await App.Current.MainPage.Navigation.PopAsync(); //popping phone selection pages
                        // The new selection restarts ShowSmsTerms with the chosen number and its
                        // ID and no list, so the next tap takes the phone-ID path in
                        // SmsExplanation_ButtonClicked.
                        await LoginUtilities.ShowMultipleNumbersPageIfNeeded(phoneList, hasBackButton, true, async (selected) =>
                        {
                            await LoginUtilities.ShowSmsTerms(selected.PhoneNumber, smsAcceptedTermsAction, null, selected?.PatientPhoneID?.ToString(), userRequestingPasswordReset, contactPreference, email, formattedContactPreference, hasBackButton);
                        });
                    }, hasBackButton, true);
                };
            }
            await App.Current.MainPage.Navigation.PushAsync(messageExplanationPage);
        }

        /// <summary>
        /// With a phone ID it pages through LegalLanguage. The Token of the page that was tapped
        /// gives the next page number, and it accepts once past the last entry. For example, with 2
        /// entries: the explanation page has no int token, so page 1 is shown; tapping page 1 shows
        /// page 2; tapping page 2 makes page 3, and since 3 &gt; 2 AcceptSMSTerms runs. With 0
        /// entries the first tap accepts.
        /// </summary>
        private static async Task SmsExplanation_ButtonClicked(Object sender, BaseWizardPageButtonClickEventArgs args, Action<bool, string> smsAcceptedTermsAction, string phoneNumber, string phoneNumberID = null, List<ValidationPhoneNumber> phoneNumbers = null, bool userRequestingPasswordReset = false, ContactPreference? contactPreference = null, string email = null, string formattedContactPreference = null)
        {
            if (phoneNumberID != null)
            {
                int page = 1;
                // Only an int Token counts. A missing token, or one of another type, leaves page
                // at 1.
                if (args.Page?.Token != null)
                {
                    if (args.Page?.Token is int i)
                    {
                        page = i + 1;
                    }
                }

                if (page <= SmsTerms.LegalLanguage.Count())
                {
                    int index = page - 1;
                    ExplanationContentArea contentArea = new ExplanationContentArea() { ContentText = SmsTerms.LegalLanguage.ToList()[index], ImageVisible = false };
                    BaseWizardPage termsPage = new BaseWizardPage("SMSAcceptancePage", contentArea, true, false);
                    // Each placeholder is replaced only when its value is non-empty. Otherwise the
                    // literal placeholder text stays in the page.
                    if (!string.IsNullOrEmpty(LocationName))
                    {
                        contentArea.ContentText = contentArea.ContentText.Contains("#PharmacyName#") ? contentArea.ContentText.Replace("#PharmacyName#", LocationName) : contentArea.ContentText;
                    }

                    if (!string.IsNullOrEmpty(phoneNumber))
                    {
                        contentArea.ContentText = contentArea.ContentText.Contains("#PhoneNumber#") ? contentArea.ContentText.Replace("#PhoneNumber#", phoneNumber) : contentArea.ContentText;
                    }

                    // The next tap reads this token and shows the following entry, or accepts when
                    // none is left.
                    termsPage.Token = page;
                    termsPage.ButtonClicked += async (object sender2, BaseWizardPageButtonClickEventArgs args2) =>
                    {
                        await SmsExplanation_ButtonClicked(sender2, args2, smsAcceptedTermsAction, phoneNumber, phoneNumberID, phoneNumbers, userRequestingPasswordReset, contactPreference, email, formattedContactPreference);
                    };
                    termsPage.ButtonText = AppResources.BaseWizardPage_AcceptText;
                    termsPage.Button2BackgroudColor = UI.UIStandards.ColorConstants.RedButtonBackground;
                    termsPage.Button2ArrowColor = UI.UIStandards.ColorConstants.RedButtonArrows;
                    // Declining leads to the DontAgreeToSMSTermsPage explanation, whose button
                    // pops back to this terms page.
                    termsPage.Button2Clicked += SMSTermsDeclined_ButtonClicked;

                    LoginUtilities.AddLogoutButtonIfNeeded(termsPage);

                    await App.Current.MainPage.Navigation.PushAsync(termsPage);
                }
                else
                {
                    await AcceptSMSTerms(phoneNumber, phoneNumberID, smsAcceptedTermsAction, contactPreference, email);
                }

            }
            else if (phoneNumbers != null)
            {
                // Without an ID, the phone number is matched against the list. A match runs this
                // method again with the matched PatientPhoneID, so the paging above starts. No
                // match shows an error alert.
                ValidationPhoneNumber matchingNumber = MatchPhoneNumberWithList(phoneNumber, phoneNumbers);
                if (matchingNumber != null)
                {
                    await SmsExplanation_ButtonClicked(sender, args, smsAcceptedTermsAction, phoneNumber, matchingNumber?.PatientPhoneID?.ToString(), phoneNumbers, userRequestingPasswordReset, contactPreference, email, formattedContactPreference);
                }
                else
                {
                    await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.MultiplePhoneSelectionPage_ErrorNoMatchingNumbers, AppResources.Okay);
                }
            }
            else
            {
                await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.MultiplePhoneSelectionPage_ErrorNoNumbersInList, AppResources.Okay);
            }
        }

        /// <summary>
        /// Needs PioneerPersonID and LocationDEI already set. A Retry chosen in HandleResponse runs
        /// this whole method again. It moves on only when no wait time was returned, the response
        /// is not an error and the loading task was not cancelled. Then it writes the audit events
        /// and starts validation.
        /// </summary>
        public static async Task AcceptSMSTerms(string phoneNumber, string phoneNumberID, Action<bool, string> smsAcceptedTermsAction, ContactPreference? contactPreference = null, string email = null)
        {
            bool waitTimeReturned = false;
            bool accepted = false;
            await DependencyService.Get<ILoadingScreen>().PerformCancellableTask(AppResources.Accepting_SMSTerms, async (token) =>
            {
                AdvancedResponse<ServiceResult?> response = await NorveNex.ServiceRequests.Legal.AcceptSMSTermsRequest.AcceptSMSTerms(LoginUtilities.PioneerPersonID.Value.ToString(), LoginUtilities.LocationDEI.Value.ToString(), phoneNumberID, LoginUtilities.SmsTerms?.SmsTermsID);

                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

                waitTimeReturned = await response.HandleResponse(App.Current.MainPage, completion: async (ServiceResult? serviceResult, AdvancedResponse<ServiceResult?> advancedResponse, ActionType actionType) =>
                {
                    await LoginUtilities.AcceptSMSTerms(phoneNumber, phoneNumberID, smsAcceptedTermsAction, contactPreference, email);
                });
                // Read after the loading task finishes. A cancel or an error response leaves it
                // false, which stops the method before any audit.
                accepted = !response.IsError && !token.IsCancellationRequested;
            });

            if (waitTimeReturned || !accepted)
            {
                return;
            }
            AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.SmsTermsAccepted);
            // SmsTermsAccepted is always written. The login and account-recovery events are added
            // only when their conditions hold, so one acceptance can write up to three events.
            if (AccountManager.UserIsLoggedIn)
            {
                AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.LoginAcceptSmsTerms);
            }
            if (UI.Registration.OnboardingWizard.RegistrationController.RegistrationControllerInstance.ComingFromAccountRecovery)
            {
                AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.AccountRecoverySmsTerms);
            }
            await PerformSmsValidationWorkflow(phoneNumber, phoneNumberID, smsAcceptedTermsAction, contactPreference, email);
        }

        /// <summary>
        /// Matches a full 10-digit number against list entries that hold 7 digits: the area code
        /// plus the last four. listAreaCode and listLast4 hold parts of the phoneNumber argument.
        /// For example, "(555) 123-4567" strips to 5551234567, giving "555" and "4567". A list
        /// entry "555-4567" strips to 5554567, gives the same parts, and matches. The first match
        /// is returned. Null or no match returns null.
        /// </summary>
        public static ValidationPhoneNumber MatchPhoneNumberWithList(string phoneNumber, List<ValidationPhoneNumber> numbersList)
        {
            if (numbersList != null)
            {
                foreach (ValidationPhoneNumber number in numbersList)
                {
                    string listPhoneNumberStripped = number?.PhoneNumber?.StripNonNumericCharacters();
                    string cellPhoneNumberStripped = phoneNumber?.StripNonNumericCharacters();

                    string listAreaCode = null;
                    string listLast4 = null;
                    // A phoneNumber argument that does not strip to exactly 10 digits leaves both
                    // parts null, so no entry can match.
                    if (cellPhoneNumberStripped?.ToCharArray()?.Count() == 10)
                    {
                        listAreaCode = cellPhoneNumberStripped.Substring(0, 3);
                        listLast4 = cellPhoneNumberStripped.Substring(6, 4);
                    }
                    if (listPhoneNumberStripped?.ToCharArray()?.Count() == 7 && listAreaCode != null && listLast4 != null)
                    {
                        string numberAreaCode = listPhoneNumberStripped.Substring(0, 3);
                        string numberLast4 = listPhoneNumberStripped.Substring(3, 4);

                        if (numberAreaCode == listAreaCode && listLast4 == numberLast4)
                        {
                            return number;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The code is sent only if one has not been sent already. A true result means a wait-time
        /// page took over, and the method stops. A false result, whether the send succeeded or
        /// failed without a wait time, goes on to the entry screen.
        /// </summary>
        public static async Task PerformSmsValidationWorkflow(string phoneNumber, string phoneNumberID, Action<bool, string> completion, ContactPreference? contactPreference = null, string email = null)
        {
            if (!RegistrationCodeHasBeenSent && await SendRegistrationCode(phoneNumberID, contactPreference, email))
            {
                return;
            }
            await ShowRegistrationCodeEntryScreen(phoneNumber, phoneNumberID, completion, contactPreference, email);
        }

        /// <summary>
        /// Sends a registration code to the given phone number. Usually this will use SMS, but the ContactPreference can alternatively be set to CallMe. Also, it is possible to use email instead of a phoneNumber
        /// </summary>
        /// <returns>Returns True if a wait time was pulled, False if it wasn't</returns>
        public static async Task<bool> SendRegistrationCode(string phoneNumberID, ContactPreference? contactPreference = null, string email = null, Guid? globalUserID = null, string username = null)
        {
            // An empty phone ID is only logged, and the request is still sent. The return value is
            // true when HandleResponse reports a wait time.
            if (string.IsNullOrEmpty(phoneNumberID))
            {
                Log.Information("Phone Number ID is null before sending validation code. Details: {@Details}", new { date = DateTime.Now.ToString("MM/dd/yyyy HH:mm tt"), });
            }
            bool waitTimeReturned = false;
            await DependencyService.Get<ILoadingScreen>().PerformCancellableTask(AppResources.LoadingMessage_SendingRegistrationCode, async (token) =>
            {
                AdvancedResponse<ServiceResult> result = await RegistrationService.RequestRegistrationCode(new SendValidationCodeRequest(LoginUtilities.LocationDEI.Value, LoginUtilities.PioneerPersonID.Value, LoginUtilities.SmsTerms, contactPreference, email, phoneNumberID, globalUserID, username), token);
                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

                Func<Task> RetryLogic = async () =>
                {
                    // Retry returns to CellEmailExplanationPage when that page is in the stack. If
                    // it is not, one page is popped. In either case popped is true when the
                    // wait-time page was on top, and no code is sent again. Only when that page
                    // was not on top is the code requested again.
                    bool popped = await didPopWaitTimeSecondsPage(App.Current.MainPage.Navigation.NavigationStack.ToList().Where(p => p is BaseWizardPage && ((BaseWizardPage)p).ResourceTypeName == "CellEmailExplanationPage").FirstOrDefault());
                    if (!popped)
                    {
                        await SendRegistrationCode(phoneNumberID, contactPreference, email, globalUserID, username);
                    }
                };
                Action<ServiceResult, AdvancedResponse<ServiceResult>, ActionType> handler = GenerateActionHandler<ServiceResult>(RetryLogic);

                waitTimeReturned = await result.HandleResponse(App.Current.MainPage, completion: handler);

                // The sent flag is set only for a non-error result, after HandleResponse has
                // finished.
                if (!result.IsError)
                {
                    AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.RegistrationCodeSent);
                    LoginUtilities.RegistrationCodeHasBeenSent = true;
                }
            });

            return waitTimeReturned;
        }

        public static async Task ShowRegistrationCodeEntryScreen(string phoneNumber, string phoneNumberID, Action<bool, string> smsAcceptedTermsAction, ContactPreference? contactPreference = null, string email = null, string formattedContactPreference= null, string username = null, Guid? globalUserId = null)
        {
            // Shows the last four characters of phoneNumber, so phoneNumber must be non-null with
            // at least 4 characters. For example, "5551234567" shows "4567". Settings must be set,
            // because its RegistrationCodeAlphabet is read here.
            UI.Registration.OnboardingWizard.WizardContentAreas.RegistrationCodeEntryContentView entryContent = new UI.Registration.OnboardingWizard.WizardContentAreas.RegistrationCodeEntryContentView(phoneNumber.Substring(phoneNumber.Length - 4), Settings.RegistrationCodeAlphabet.ToList(), formattedContactPreference);

            BaseWizardPage validateLoginCode = new BaseWizardPage(entryContent);
            // The view checks the typed text and raises ValidateRegistrationCode, which the
            // handler below sends to the server.
            validateLoginCode.ButtonClicked += (object sender, BaseWizardPageButtonClickEventArgs e) =>
            {
                entryContent.ValidateCode(entryContent.entryField.Text);
            };
            validateLoginCode.Button2BackgroudColor = UI.UIStandards.ColorConstants.ButtonPrimaryColor7;
            // The second button requests a new code and then resets the form.
            validateLoginCode.Button2Clicked += async (object sender, BaseWizardPageButtonClickEventArgs e) =>
                {
                    await LoginUtilities.SendRegistrationCode(phoneNumberID, contactPreference, email, globalUserId, username);
                    ((UI.Registration.OnboardingWizard.WizardContentAreas.RegistrationCodeEntryContentView)e.ContentView).ResetForm(true);
                };
            entryContent.ValidateRegistrationCode += async (object sender, UI.Registration.OnboardingWizard.WizardContentAreas.RegistrationCodeEntryContentView.ValidateRegistrationCodeEventArgs e) =>
            {
                await LoginUtilities.ValidateRegistrationCode(e.RegistrationCode, e.ContentView, smsAcceptedTermsAction, phoneNumberID, username, globalUserId);
            };
            LoginUtilities.AddLogoutButtonIfNeeded(validateLoginCode);
            await App.Current.MainPage.Navigation.PushAsync(validateLoginCode);
        }

        /// <summary>
        /// Writes the decline audit event and pushes an explanation page whose button pops back to
        /// the terms page. The decline does not end the flow.
        /// </summary>
        private static async void SMSTermsDeclined_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs args)
        {
            AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.SmsTermsDeclined);
            BaseWizardPage page1 = new BaseWizardPage("DontAgreeToSMSTermsPage", new ExplanationContentArea(), true, false);
            page1.ButtonClicked += (object sender2, BaseWizardPageButtonClickEventArgs args2) =>
            {
                App.Current.MainPage.Navigation.PopAsync();
            };
            LoginUtilities.AddLogoutButtonIfNeeded(page1);
            await App.Current.MainPage.Navigation.PushAsync(page1);
        }

        /// <summary>
        /// A non-null patientPhoneID must be in Guid format, or new Guid throws FormatException. A
        /// wait-time result returns early and leaves DeepLinkValidationCode unchanged. Every other
        /// outcome resets the form and clears it. Only a non-error RecordUpdated result calls
        /// smsAcceptedTermsAction with true and the code.
        /// </summary>
        private static async Task ValidateRegistrationCode(string registrationCode, UI.Registration.OnboardingWizard.WizardContentAreas.RegistrationCodeEntryContentView contentView, Action<bool, string> smsAcceptedTermsAction, string patientPhoneID, string username = null, Guid? globalUserId = null)
        {
            Guid? patientPhoneIDGuid = null;
            if (patientPhoneID != null)
            {
                patientPhoneIDGuid = new Guid(patientPhoneID);
            }
            await DependencyService.Get<ILoadingScreen>().PerformCancellableTask(AppResources.LoadingMessage_CheckingValidationCode, async (token) =>
            {
                AdvancedResponse<ServiceResult?> result = await RegistrationService.ValidateCode(new ServiceRequests.ValidationCode.ValidateCodeRequest(LoginUtilities.LocationDEI.Value, LoginUtilities.PioneerPersonID.Value, LoginUtilities.SmsTerms, registrationCode, patientPhoneIDGuid, LoginUtilities.LocationID, username, globalUserId?.ToString()), token);
                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

                Func<Task> RetryLogic = async () =>
                {
                    await didPopWaitTimeSecondsPage();
                    contentView.ResetForm(false);
                };

                Action<ServiceResult?, AdvancedResponse<ServiceResult?>, ActionType> handler = LoginUtilities.GenerateActionHandler<ServiceResult?>(RetryLogic);

                Action<ServiceResult?, AdvancedResponse<ServiceResult?>> completion = (serviceResult, advacedServiceResult) =>
                {
                    contentView.ResetForm(false);
                };
                // failureCompletion resets the form so a rejected code can be typed again. The
                // Retry handler first pops any wait-time page.
                if (await result.HandleResponse(App.Current.MainPage, completion: handler, failureCompletion: completion))
                {
                    return;
                }
                else
                {
                    if (!result.IsError && result.Result == ServiceResult.RecordUpdated)
                    {
                        AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.ValidationCodeSuccess);
                        contentView.ResetForm(false);
                        smsAcceptedTermsAction(
                            true, registrationCode);
                    }
                    else
                    {
                        // Do this so the user can try again
                        contentView.ResetForm(false);
                    }
                }

                UI.Registration.OnboardingWizard.WizardContentAreas.RegistrationCodeEntryContentView.DeepLinkValidationCode = null;
            });
        }

        /// <summary>
        /// Turns the user's choice in HandleResponse into navigation. MainMenu pops to the root.
        /// Retry starts retryLogic, and the Task it returns is not awaited. Any other action type
        /// does nothing.
        /// </summary>
        public static Action<T, AdvancedResponse<T>, ActionType> GenerateActionHandler<T>(Func<Task> retryLogic)
        {
            Action<T, AdvancedResponse<T>, ActionType> handler = (T s, AdvancedResponse<T> advancedResponse, ActionType actionType) =>
            {
                if (actionType == ActionType.MainMenu)
                {
                    App.Current.MainPage.Navigation.PopToRootAsync();
                }
                else if (actionType == ActionType.Retry)
                {
                    retryLogic?.Invoke();
                }
            };

            return handler;
        }

        /// <summary>
        /// Acts only when the current page is a BaseWizardPage named
        /// InformationMismatchTimeoutPage. It then pops to pageToPopTo when one is given, or pops
        /// one page otherwise. The result is true exactly when that page was on top, whichever pop
        /// was used.
        /// </summary>
        public static async Task<bool> didPopWaitTimeSecondsPage(Page pageToPopTo = null)
        {
            Page currentPage = UI.Utilities.ContentPageUtilities.GetCurrentContentPage();
            bool onWaitTimePage = false;
            if (currentPage is BaseWizardPage wizardPage)
            {
                onWaitTimePage = wizardPage.ResourceTypeName == "InformationMismatchTimeoutPage";
            }
            if (onWaitTimePage && pageToPopTo != null)
            {
                await UI.Utilities.ContentPageUtilities.PopToPage(pageToPopTo);
            }
            else if (onWaitTimePage && pageToPopTo == null)
            {
                await App.Current.MainPage.Navigation.PopAsync();
            }
            return onWaitTimePage;
        }

        /// <summary>
        /// Holds the Task.Run from PerformStartupWebcalls, so StartupPromptsInProgress can see that
        /// the webcalls are still running.
        /// </summary>
        static Task StartupPromptWebcallsTask = null;
        /// <summary>
        /// Run in order, then replaced with a new list, when the startup chain reaches its end in
        /// PerformPostStartupActions.
        /// </summary>
        public static List<Action> ActionsToPerformPostStartup = new List<Action>();

        /// <summary>
        /// False when logged out. True while the webcall task is in any unfinished status.
        /// Otherwise true if any page in the navigation stack belongs to the startup workflow. A
        /// null task goes through the switch's default branch.
        /// </summary>
        public static bool StartupPromptsInProgress
        {
            get
            {
                if (!AccountManager.UserIsLoggedIn)
                {
                    return false;
                }

                switch (StartupPromptWebcallsTask?.Status)
                {
                    case TaskStatus.WaitingForActivation:
                    case TaskStatus.WaitingToRun:
                    case TaskStatus.Running:
                    case TaskStatus.WaitingForChildrenToComplete:
                        return true;
                    default:
                        break;
                }
                var navigationStack = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack;
                foreach (Page page in navigationStack)
                {
                    if (PageIsPartOfStartupWorkflow(page))
                        return true;
                }
                return false;
            }
        }
        public static bool HomePageShown
        {
            get
            {
                // Uses is, so a page of a type derived from HomePage also counts.
                return App.Current.MainPage.Navigation.NavigationStack.Any(p => p is HomePage);
            }
        }
        /// <summary>
        /// page.GetType() is matched exactly, so a type derived from a listed type is not counted.
        /// A listed type other than BaseWizardPage counts for every instance. A BaseWizardPage
        /// counts only by its ResourceTypeName. For example, "DontAgreeToSMSTermsPage" returns true
        /// and "InformationMismatchTimeoutPage" returns false.
        /// </summary>
        private static bool PageIsPartOfStartupWorkflow(Page page)
        {
            var pageTypesInStartUpWorkflowList = new List<Type>()
            {
                typeof(UI.UpdateVersion.UpdateVersion),
                typeof(UI.LegalDocumentUI.LegalDocumentModal),
                typeof(UI.Registration.SMSTermsExplanation),
                typeof(BaseWizardPage),
                typeof(UI.Onboarding.NotificationPermissions)
            };

            var wizardPageNamesThatCount = new List<string>()
            {
                "SMSAcceptancePage",

                "RegistrationCodeEntryContentView",
                "NoCellPhonePage",
                "WrongNumberPage",
                "MultiplePhoneSelectionPage",
                "DontAgreeToSMSTermsPage"
            };

            if (pageTypesInStartUpWorkflowList.Contains(page.GetType()))
            {
                if (page.GetType() == typeof(BaseWizardPage))
                {
                    var wizardPage = (BaseWizardPage)page;
                    return wizardPageNamesThatCount.Contains(wizardPage.ResourceTypeName);
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs only with the home page in the stack and no startup prompt already active, which
        /// keeps the chain from starting twice. Order: notification permission, deep link,
        /// reminders that fired while closed, webcalls. If those succeed and the user is still
        /// logged in: update prompt, terms of use, SMS terms. Then it pops back, runs the deep link
        /// again, shows reminders fired since the timestamp and runs the queued actions.
        /// </summary>
        public static void ShowStartupPrompts()
        {
            if (!StartupPromptsInProgress && HomePageShown)
            {
                LoginUtilities.ShowNotificationPermissionIfNeeded(async () =>
                {
                    await DeepLinkManager.RunDeepLinkAction();

                    // Check for any reminders that fired while the app was closed
                    LoginUtilities.ShowAnyFiredReminders();
                    // Taken before the webcalls and prompts, so reminders that fire while they run
                    // are shown at the end.
                    DateTime remindersLastChecked = DateTime.Now;

                    // wait for webcalls to complete. Because they start completing as soon as the user logs in, hopefully the user has entered their pin
                    StartupWebcallResults webcallResults = await LoginUtilities.PerformStartupWebcalls();

                    // get all the required fields
                    if (webcallResults.Succeeded && AccountManager.UserIsLoggedIn)
                    {
                        Settings = webcallResults.registrationSettings.Result;
                        // The page to return to once every prompt has been pushed and answered.
                        Page pageToPopTo = UI.Utilities.ContentPageUtilities.GetCurrentContentPage();
                        // SmsTerms is non-null here because PerformStartupWebcalls falls back to a
                        // new SmsTerms.
                        LastTermsAccepted.RefreshLastTerms(webcallResults.registrationSettings.Result.TermsOfUseID, SmsTerms.SmsTermsID);
                        UI.UpdateVersion.UpdateVersion.ShowUpdateIfNeeded(() =>
                        {
                            var regSettings = webcallResults.registrationSettings.Result;
                            // Whether terms of use were shown becomes the hasBackButton argument
                            // of the SMS number-selection step.
                            LoginUtilities.ShowTOUIfNeeded(regSettings.TermsOfUseID, regSettings.TermsOfUseHTML, (bool TermsWereShown) =>
                            {
                                LoginUtilities.ShowSMSTermsIfNeeded(webcallResults.validationNumbers, TermsWereShown, async () =>
                                {
                                    if (UI.Utilities.ContentPageUtilities.GetCurrentContentPage() != pageToPopTo)
                                    {
                                        UI.Utilities.ContentPageUtilities.PopToPage(pageToPopTo);
                                    }
                                    await DeepLinkManager.RunDeepLinkAction();
                                    ShowRemindersFiredSince(remindersLastChecked);
                                    PerformPostStartupActions();
                                });
                            });
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Skips null entries. The list is replaced afterwards, so each queued action runs once.
        /// </summary>
        private static void PerformPostStartupActions()
        {
            foreach (Action postStartupAction in ActionsToPerformPostStartup)
            {
                postStartupAction?.Invoke();
            }
            ActionsToPerformPostStartup = new List<Action>();
        }

        struct StartupWebcallResults
        {
            public bool Succeeded;
            public List<ValidationPhoneNumber> validationNumbers;
            public AdvancedResponse<RegistrationSettings> registrationSettings;
        }
        /// <summary>
        /// Runs on the thread pool and stores its task for StartupPromptsInProgress. An error from
        /// user info, or a logout, returns early with Succeeded false and registrationSettings
        /// null. Then come the location properties, mobile version settings and registration
        /// settings, handled on the main thread. Success requires no wait time and both settings
        /// responses without errors.
        /// </summary>
        static async Task<StartupWebcallResults> PerformStartupWebcalls()
        {
            bool webcallsSucceeded = false;
            var validationNumbers = new List<ValidationPhoneNumber>();
            AdvancedResponse<RegistrationSettings> registrationSettings = null;

            StartupPromptWebcallsTask = Task.Run(async () =>
            {
                GetUserInfoResponse GetUserResponse = await GetUserInfoRequest.GetUserInfo(CancellationToken.None);
                // If this fails the alert that tells the user that we couldn't get the account information has already been shown to them. We need to just give up
                if (GetUserResponse.IsError)
                {
                    return;
                }
                if (!AccountManager.UserIsLoggedIn)
                {
                    return;
                }

                validationNumbers = GetUserResponse?.AccountUser?.ValidationPhoneNumbers;
                LoginUtilities.PopulateLocationProperties();
                AdvancedResponse<MobileVersionSettingResult> MobileVersionSettings = await SettingsService.MobileVersionSettingsGet(await MobileSettingsServiceRequest.Create(LoginUtilities.LocationDEI, AccountUser.Current?.PersistentSMSPhone), CancellationToken.None);
                // An empty SmsTerms stands in when the response carries none, so later reads of
                // SmsTermsID still have an object to read.
                LoginUtilities.SmsTerms = MobileVersionSettings?.Result?.SmsTerms ?? new SmsTerms();
                registrationSettings = await RegistrationSettings.GetSettings();

                bool waitTimeReturned = false;
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    // HandleResponse shows UI, so it is run on the main thread. Its completion
                    // pops a page and starts ShowStartupPrompts again.
                    waitTimeReturned = await registrationSettings.HandleResponse(App.Current.MainPage, completion: (RegistrationSettings regSettings, AdvancedResponse<RegistrationSettings> advancedResponse, ActionType actionType) =>
                    {
                        App.Current.MainPage.Navigation.PopAsync();
                        LoginUtilities.ShowStartupPrompts();
                    });
                });

                if (waitTimeReturned || registrationSettings.IsError || MobileVersionSettings.IsError)
                {
                    return;
                }
                webcallsSucceeded = true;
            });

            await StartupPromptWebcallsTask;
            return new StartupWebcallResults() { Succeeded = webcallsSucceeded, validationNumbers = validationNumbers, registrationSettings = registrationSettings };
        }

        /// <summary>
        /// Async void. When onboarding is not complete, the permissions page is pushed and its
        /// callback pops it and continues. Otherwise completion runs at once.
        /// </summary>
        private static async void ShowNotificationPermissionIfNeeded(Action completion)
        {
            if (!OnboardingStatus.HasBeenCompleted())
            {
                await App.Current.MainPage.Navigation.PushAsync(new UI.Onboarding.NotificationPermissions(false, () =>
                {
                    App.Current.MainPage.Navigation.PopAsync();
                    completion();
                }));
            }
            else
            {
                completion();
            }
        }

        /// <summary>
        /// Requires a primary location whose three ID strings parse as Guids. Guid.Parse throws on
        /// a null or malformed value.
        /// </summary>
        static void PopulateLocationProperties()
        {
            var location = LocationManager.GetPrimaryLocation();
            LoginUtilities.LocationID = Guid.Parse(location.QuariDorLocationID);
            LoginUtilities.LocationDEI = Guid.Parse(location.DataExchangeIdentifier);
            LoginUtilities.PioneerPersonID = Guid.Parse(location.PioneerPersonID);
            LoginUtilities.LocationName = location.LocationName;
        }

        /// <summary>
        /// Reads reminders from the Realm instance and pushes the popup only when at least one has
        /// fired.
        /// </summary>
        private static void ShowAnyFiredReminders()
        {
            List<Models.Reminders.ScheduledReminder> firedReminders = Models.Reminders.ScheduledReminder.GetFiredReminders(RealmManager.Realm);

            if (firedReminders.Count > 0)
            {
                App.Current.MainPage.Navigation.PushAsync(new UI.Reminders.ReminderPopUp(firedReminders));
            }
        }

        private static void ShowRemindersFiredSince(DateTime time)
        {
            List<Models.Reminders.ScheduledReminder> firedReminders = Models.Reminders.ScheduledReminder.GetRemindersFiredSince(time);

            if (firedReminders.Count > 0)
            {
                App.Current.MainPage.Navigation.PushAsync(new UI.Reminders.ReminderPopUp(firedReminders));
            }
        }

        /// <summary>
        /// Prompts only when the session requires SMS acceptance, the stored ID is missing or lower
        /// than ID, and the user is logged in. For example, stored 3 and current 4 prompts, while 4
        /// and 4 does not.
        /// </summary>
        private static bool ShouldPromptForSMSTermsWithID(int ID)
        {
            if (UserSession.GetUserSession().UserData.SMSTermsAcceptanceRequired)
            {
                if (LastTermsAccepted.Current is null || LastTermsAccepted.Current.LastSMSTermsAcceptedID is null || LastTermsAccepted.Current.LastSMSTermsAcceptedID < ID)
                {
                    return AccountManager.UserIsLoggedIn;
                }
            }
            return false;
        }
        /// <summary>
        /// After a number is chosen, when the list did not hold exactly one number, the terms are
        /// fetched again for the now-persisted phone. ShowSmsTerms then runs without a back button.
        /// Its callback calls completion first and then, if a code came back, records SMS terms
        /// acceptance.
        /// </summary>
        private static void ShowSMSTermsIfNeeded(List<ValidationPhoneNumber> validationPhoneNumbers, bool hasBackButton, Action completion)
        {
            if (LoginUtilities.ShouldPromptForSMSTermsWithID(LoginUtilities.SmsTerms.SmsTermsID))
            {
                LoginUtilities.ShowMultipleNumbersPageIfNeeded(validationPhoneNumbers, hasBackButton, true, async (phoneList) =>
                {
                    // Reset so PerformSmsValidationWorkflow sends a fresh code for this round.
                    LoginUtilities.RegistrationCodeHasBeenSent = false;
                    if (validationPhoneNumbers?.Count != 1)
                    {
                        await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen(AppResources.LoadingMessage_CheckingAccountInfo);
                        var mobileVersionSettings = await SettingsService.MobileVersionSettingsGet(await MobileSettingsServiceRequest.Create(LoginUtilities.LocationDEI, AccountUser.Current.PersistentSMSPhone), CancellationToken.None);
                        LoginUtilities.SmsTerms = mobileVersionSettings.Result?.SmsTerms ?? new SmsTerms();
                        await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                    }

                    LoginUtilities.ShowSmsTerms(AccountUser.Current.PersistentSMSPhone, (termsOfUsePageWasShown, registrationCode) =>
                    {
                        completion();
                        if (!string.IsNullOrEmpty(registrationCode))
                        {
                            SMSTermsOfUseRequest.AcceptSMSTermsOfUseRequest(LoginUtilities.SmsTerms.SmsTermsID, 1);
                            LoginUtilities.RegistrationCodeHasBeenSent = false;
                        }
                    }, null, phoneList?.PatientPhoneID?.ToString(), false, null, null, null, false);
                });
            }
            else
            {
                completion();
            }
        }
        /// <summary>
        /// Same rule as the SMS check, applied to the terms-of-use requirement and the last
        /// accepted terms ID.
        /// </summary>
        private static bool ShouldPromptForTOUWithID(int ID)
        {
            if (UserSession.GetUserSession().UserData.TermsAcceptanceRequired)
            {
                if (LastTermsAccepted.Current is null || LastTermsAccepted.Current.LastTermsAcceptedID is null || LastTermsAccepted.Current.LastTermsAcceptedID < ID)
                {
                    return AccountManager.UserIsLoggedIn;
                }
            }
            return false;
        }

        /// <summary>
        /// Accepting records acceptance and calls completion with true. Declining pushes an
        /// explanation page whose button pops back to the modal, and completion waits for a later
        /// acceptance. When no prompt is needed, completion runs at once with false.
        /// </summary>
        private static void ShowTOUIfNeeded(int termsID, string termsHTML, Action<bool> completion)
        {
            if (ShouldPromptForTOUWithID(termsID))
            {
                UI.LegalDocumentUI.LegalDocumentModal legalPage = new UI.LegalDocumentUI.LegalDocumentModal(AppResources.BaseWizardPage_Title, GlobalID.LegalDocumentType.TermsOfUse, (typeID) =>
                {
                    TermsOfUseRequest.AcceptTermsOfUseRequest(termsID, true);
                    completion(true);
                    return null;
                }, async (typeID) =>
                {
                    BaseWizardPage page1 = new BaseWizardPage("DontAgreeToTermsOfUsePage", new ExplanationContentArea(), true, false);
                    page1.button.Clicked += async (object s, EventArgs e) =>
                    {
                        await App.Current.MainPage.Navigation.PopAsync();
                    };
                    AddLogoutButtonIfNeeded(page1);
                    await App.Current.MainPage.Navigation.PushAsync(page1);
                    return null;
                }, locationProvided: true, locationTermsHTML: termsHTML);
                // The back button is hidden on the legal modal, and a logout button is added.
                NavigationPage.SetHasBackButton(legalPage, false);
                AddLogoutButtonIfNeeded(legalPage);
                App.Current.MainPage.Navigation.PushAsync(legalPage);
            }
            else
            {
                completion(false);
            }
        }
    }
}
