/*
 * Turns an incoming deep link, an action string plus query items, into navigation. HandleDeepLink
 * reads the known query keys case-insensitively, maps the action to a DeepLinkActionType, handles
 * validation and logged-out registration at once, and otherwise stores a deferred closure in
 * DeepLinkAction. The two static fields form a handshake with RunDeepLinkAction: a link that
 * arrives first waits until RunDeepLinkAction runs it, while a RunDeepLinkAction call that comes
 * first sets the ready flag so the next link's closure fires straight away. The closure resolves a
 * location and patients, and DeepLinkActivity pushes the page for the action type.
 */
using System.Linq;
using System.Collections.Specialized;
using System.Threading.Tasks;
using NorveNex.UI.Registration.OnboardingWizard.WizardContentAreas;
using NorveNex.UI.Wizards;
using Xamarin.Forms;
using NorveNex.UI.Refill;
using NorveNex.UI.ReusableControls.PatientSelection;
using NorveNex.UI.Profile;
using NorveNex.Models.Messaging;
using NorveNex.Models.Locations;
using NorveNex.UI;
using NorveNex.UI.Utilities;
using System.Collections.Generic;
using NorveNex.Models.Patients;
using System;
using NorveNex.UI.Reminders;
using NorveNex.UI.Registration.OnboardingWizard;
using NorveNex.Models.DeepLinking.LinkActions;

namespace NorveNex.Models.DeepLinking {
    public class DeepLinkManager {

        /// <summary>
        /// Set when RunDeepLinkAction finds nothing pending, so the next HandleDeepLink runs its
        /// closure immediately; it is reset to false after that immediate run.
        /// </summary>
        public static bool ReadyToFireDeepLinkAction = false;
        /// <summary>
        /// Pending closure built by HandleDeepLink; the closure sets this back to null when it
        /// finishes, so a later RunDeepLinkAction with no new link only raises the ready flag.
        /// </summary>
        private static Func<Task> DeepLinkAction;

        /// <summary>
        /// Either runs the stored link action or, if none is stored yet, records readiness so that
        /// HandleDeepLink fires the next one itself.
        /// </summary>
        public static async Task RunDeepLinkAction() {
            if (DeepLinkAction == null) {
                ReadyToFireDeepLinkAction = true;
                return;
            }
            await DeepLinkAction.Invoke();
        }

        /// <summary>
        /// When queryItems is null nothing happens, whatever the action; action must be non-null
        /// because it is lowercased.
        /// </summary>
        public static async Task HandleDeepLink(string action, NameValueCollection queryItems) {

            var dataExchangeIdentifier = "";
            var returnAppName = "";
            var returnURL = "";
            var personID = "";
            var firstName = "";
            var lastName = "";
            var username = "";
            var registrationCode = "";
            var registrationActionComplete = false;
            DeepLinkActionType type;

            if (queryItems != null) {
                // Keys with several values become one pair per value, so for dei=A&dei=B the later
                // non-empty value B wins; keys are compared lowercased and empty values are
                // skipped.
                var keyValuePairs = queryItems.AllKeys.SelectMany(queryItems.GetValues, (k, v) => new { key = k, value = v });
                foreach (var item in keyValuePairs) {
                    // Parse query items
                    if (item.key.ToLower() == "dei" && !string.IsNullOrEmpty(item.value))
                        dataExchangeIdentifier = item.value;
                    else if (item.key.ToLower() == "returnappname" && !string.IsNullOrEmpty(item.value))
                        returnAppName = item.value;
                    else if (item.key.ToLower() == "returnappurl" && !string.IsNullOrEmpty(item.value))
                        returnURL = item.value;
                    else if (item.key.ToLower() == "personid" && !string.IsNullOrEmpty(item.value))
                        personID = item.value;
                    else if (item.key.ToLower() == "firstname" && !string.IsNullOrEmpty(item.value))
                        firstName = item.value;
                    else if (item.key.ToLower() == "lastname" && !string.IsNullOrEmpty(item.value))
                        lastName = item.value;
                    else if (item.key.ToLower() == "username" && !string.IsNullOrEmpty (item.value))
                        username = item.value;
                    else if (item.key.ToLower() == "validationcode" && !string.IsNullOrEmpty(item.value))
                        registrationCode = item.value;
                }

                // Singular, plural and trailing-slash spellings map to the same type; anything
                // else becomes Unknown.
                switch (action.ToLower()) {
                    case "register":
                    case "registration":
                    case "register/":
                    case "registration/":
                        type = DeepLinkActionType.Registration;
                        break;
                    case "refill":
                    case "refills":
                    case "refill/":
                    case "refills/":
                        type = DeepLinkActionType.Refill;
                        break;
                    case "profile":
                    case "profile/":
                        type = DeepLinkActionType.Profile;
                        break;
                    case "reminder":
                    case "reminders":
                    case "reminder/":
                    case "reminders/":
                        type = DeepLinkActionType.Reminder;
                        break;
                    case "messaging":
                    case "messaging/":
                        type = DeepLinkActionType.Messaging;
                        break;
                    case "validate":
                    case "validate/":
                        type = DeepLinkActionType.Validate;
                        // Validation runs immediately during parsing, its type then skips the
                        // logged-out handling below, and a deferred closure is still stored for it
                        // afterwards.
                        await ValidateAction(registrationCode);
                        break;
                    default:
                        type = DeepLinkActionType.Unknown;
                        break;
                }

                // Every type except Validate goes through this logged-out handling.
                if (!AccountManager.UserIsLoggedIn && type != DeepLinkActionType.Validate)
                {

                    // If logged out and main menu is not the top of the nav queue remove that page and add the main menu to it
                    if (Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault() is UI.MainMenu == false)
                        await AccountManager.Logout("HandleDeepLink");

                    // Checked again after Logout, so the main menu is used only if it is now the
                    // top page.
                    if (Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault() is UI.MainMenu mainMenuPage) {

                        if (type == DeepLinkActionType.Registration) {
                            await mainMenuPage.ClickRegistration();
                            // Marks the link as handled, so no deferred closure is stored for a
                            // logged-out registration link.
                            registrationActionComplete = true;
                        }

                        // Assigned for every type that reaches here, as an empty string when the
                        // link carried no username.
                        mainMenuPage.Username = username;
                    }
                }

                // The closure captures the parsed locals, so when it runs later it still uses the
                // values of the link that created it.
                if (!registrationActionComplete) {

                    // Store the function that will be called when RunDeepLinkAction is called.
                    DeepLinkAction = async delegate {
                        // A dei selects the location through RegistrationStep, which may add that
                        // location first; without a dei the primary location and its user patient
                        // are used.
                        if (!string.IsNullOrEmpty(dataExchangeIdentifier)) {
                            Task registrationWork = null;
                            Func<Location, Task> registrationAction = async delegate (Location location) {
                                var patients = await location.GetPatientsAsync();
                                Patient patient = null;
                                // Person ID takes precedence over names; a name match needs both
                                // first and last name, and all comparisons ignore case, so an ID
                                // of AB12 matches ab12.
                                if (!string.IsNullOrEmpty(personID))
                                    patient = patients.Where(p => p.GetPioneerPersonID(location.DataExchangeIdentifier).ToLower() == personID.ToLower()).FirstOrDefault();
                                else if (!string.IsNullOrEmpty(firstName) && !string.IsNullOrEmpty(lastName))
                                    patient = patients.Where(p => p.FirstName.ToLower() == firstName.ToLower() && p.LastName.ToLower() == lastName.ToLower()).FirstOrDefault();
                                // A matched patient goes straight to the action; otherwise the
                                // whole list is passed, and DeepLinkActivity uses it directly when
                                // it holds one patient or shows a picker for two or more.
                                if (patient != null)
                                    await DeepLinkActivity(type, location, returnURL, returnAppName, specificPatient: patient);
								else if (patients != null && patients.Count > 0)
									await DeepLinkActivity(type, location, returnURL, returnAppName, patients.ToList());
								else // no matches for patient, data issue, rely on master catch system
									await Application.Current.MainPage.DisplayAlert("Error", "There was an error getting patient data for the deep link action.", "Ok");
							};
                            // completed is a synchronous Action, so the async work it starts is
                            // kept in registrationWork and awaited below.
                            await RegistrationStep(dataExchangeIdentifier, delegate (Location location) {
                                registrationWork = registrationAction(location);
                            });
                            // registrationWork is still null if the callback has not run by the
                            // time RegistrationStep's task completes, and then nothing is awaited
                            // here.
                            if (registrationWork != null)
                                await registrationWork;
                        } else {
                            // Get primary location
                            Location primaryLoc = LocationManager.GetPrimaryLocation();

                            // Get all patients asynchronously
                            IList<Patient> patients = await primaryLoc.GetPatientsAsync();
                            if (patients != null && patients.Count > 0) {
                                var done = false;
								// The first patient flagged IsUser is chosen; if none is, the
								// whole list goes to DeepLinkActivity to choose from.
								foreach (Patient p in patients) {
                                    if (p.IsUser) {
										await DeepLinkActivity(type, primaryLoc, returnURL, returnAppName, specificPatient: p);
                                        done = true;
                                        break;
                                    }
                                }
                                if (!done)
                                {
									await DeepLinkActivity(type, primaryLoc, returnURL, returnAppName, patients.ToList());
                                }
							}
							else // no matches for patient, data issue, rely on master catch system
								await Application.Current.MainPage.DisplayAlert("Error", "There was an error getting patient data for the deep link action.", "Ok");
						}
                        // Clearing the field keeps a later RunDeepLinkAction from replaying this
                        // link and makes it set the ready flag instead.
                        DeepLinkAction = null;
                    }; // End function

                    // RunDeepLinkAction already ran with nothing pending, so this link is handled
                    // now and the flag is used up.
                    if (ReadyToFireDeepLinkAction) {
                        // Immediately run the stored action
                        await DeepLinkAction();
                        ReadyToFireDeepLinkAction = false;
                    }
                }
            }
        }

        private static async Task ValidateAction (string registrationCode) {
            // The code is stored before the page check, so it is set even when the autofill prompt
            // is not shown.
            RegistrationCodeEntryContentView.DeepLinkValidationCode = registrationCode;
            BaseWizardPage currentPage = Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault() as BaseWizardPage;
            // Autofill is tried only when the top page is a wizard page showing
            // RegistrationCodeEntryContentView, and the prompt only on iOS; on other platforms
            // nothing more happens here.
            if (currentPage != null && currentPage.ResourceTypeName == typeof(RegistrationCodeEntryContentView).Name) {
                if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                    await (currentPage.ContentView as RegistrationCodeEntryContentView).DeepLinkPromptAutoFill();
            }
            else
                await ShowAutofillFailedPrompt();
        }

        private static async Task ShowAutofillFailedPrompt() {
            // The condition reduces to logged in, or registration data not populated, giving the
            // lost-data alert; only a logged-out user with populated registration data gets the
            // failed-autofill alert.
            if ((!AccountManager.UserIsLoggedIn && !RegistrationController.RegistrationControllerInstance.NecessaryPropertiesArePopulated())||
                    AccountManager.UserIsLoggedIn) {
                await App.Current.MainPage.DisplayAlert (AppResources.Validate_LostData_Title, AppResources.Validate_LostData_Desc, AppResources.Okay);
                return;
            }
            await App.Current.MainPage.DisplayAlert(AppResources.Validate_FailedAutoFill_Title, AppResources.Validate_FailedAutoFill_Desc, AppResources.Okay);
        }

		/// <summary>
		/// specificPatient takes precedence over the list, and a list of exactly one patient is
		/// treated as a specific patient.
		/// </summary>
		private static async Task DeepLinkActivity(DeepLinkActionType type, Location location, string returnUrl, string returnUrlName, List<Patient> patients = null, Patient specificPatient = null) {
            if (specificPatient != null || (patients != null && patients.Count == 1)) {
                var patient = specificPatient ?? patients[0];
                // Validate and Unknown have no case in either switch, so they return without
                // navigating.
                switch (type) {
                    case DeepLinkActionType.Messaging:
                        await Application.Current.MainPage.Navigation.PushAsync(new MessagingScreen(patient.GetPioneerPersonID(location.DataExchangeIdentifier), location.DataExchangeIdentifier));
                        return;
                    case DeepLinkActionType.Profile:
                        await Application.Current.MainPage.Navigation.PushAsync(new ProfileMenuPage(patient));
                        return;
                    case DeepLinkActionType.Refill:
                        // The refill workflow is started without awaiting, with PopToHomePage
                        // handed over together with the return URL and name.
                        RefillWorkflowController.ShowRefillWorkflow(new List<Patient> { patient }, location, PopToHomePage, returnUrl, returnUrlName);
                        return;
                    case DeepLinkActionType.Reminder:
                        // The reminder list is pushed without using the chosen patient.
                        await Application.Current.MainPage.Navigation.PushAsync(new ReminderListPage());
                        return;
                }
            } else if (patients != null && patients.Count >= 2) {
                switch (type) {
                    case DeepLinkActionType.Messaging:
                        var messagingSelectionPage = new MessagingPatientSelectionPage(string.Empty, location);
                        messagingSelectionPage.ShowPrimaryPatient = true;
                        messagingSelectionPage.ShowMessagePreview = true;
                        messagingSelectionPage.ShowInstructions = true;
                        await MessagingPatientSelectionPage.ChoosePatient(messagingSelectionPage, Application.Current.MainPage.Navigation, async (Patient patient) => {
                            await Application.Current.MainPage.Navigation.PushAsync(new MessagingScreen(patient.GetPioneerPersonID(location.DataExchangeIdentifier), location.DataExchangeIdentifier));
                        });
                        return;
                    case DeepLinkActionType.Profile:
                        // The profile opens for the first patient in the selected list.
                        await PatientSelectionList.ChoosePatient(new PatientSelectionList(AppResources.PS_ViewPatientProfile, location), async (List<Patient> patientList) => {
                            await Application.Current.MainPage.Navigation.PushAsync(new ProfileMenuPage(patientList.FirstOrDefault()));
                        });
                        return;
                    case DeepLinkActionType.Refill:
                        await PatientSelectionList.ChoosePatient(new PatientSelectionList(AppResources.PS_Refill, location, true), (List<Patient> patient) => {
                            RefillWorkflowController.ShowRefillWorkflow(patient, location, PopToHomePage, returnUrl, returnUrlName);
                        });
                        return;
                    case DeepLinkActionType.Reminder:
                        await Application.Current.MainPage.Navigation.PushAsync(new ReminderListPage());
                        return;
                }
            } else {
                // Reached when no specific patient is given and the list is null or empty.
                await Application.Current.MainPage.DisplayAlert("Error", "There was an error getting patient data for the deep link action.", "Ok");
            }
        }

        /// <summary>
        /// Scans from the bottom of the stack and pops to the first page whose exact type is
        /// HomePage; subclasses do not match, and nothing happens when there is no such page.
        /// </summary>
        public static void PopToHomePage() {
            var navStack = App.Current.MainPage.Navigation.NavigationStack;
            for (var i = 0; i < navStack.Count; i++) {
                var page = navStack[i];
                if (typeof(UI.Home.HomePage) == page.GetType()) {
                    ContentPageUtilities.PopToPage(page);
                    break;
                }
            }
        }

        public static async Task RegistrationStep (string dei, Action<Location> completed) {
            // An unknown dei starts the add-pharmacy wizard from the current top page and calls
            // completed with the added location; a known one calls completed synchronously before
            // returning.
            Location loc = LocationManager.GetLocationWithDataExchangeIdentifier (dei);

            if (loc == null)
                await AddLocationWizard.AddNewPharmacy (location => {
                    completed (location);
                }, Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault ());
            else
                completed (loc);
        }

    }
}
