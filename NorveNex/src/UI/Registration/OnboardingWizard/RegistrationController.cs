/*
 * Runs the onboarding wizard that registers a new account, upgrades a legacy account or resets a
 * password, pushing BaseWizardPage steps whose button handlers start the next step. All data
 * gathered along the way is kept on one controller instance, which is shared through the static
 * RegistrationControllerInstance. ShowRegistration must run first: it loads RegistrationSettings,
 * whose validation rules later pages read, and it shows the terms of use. Name, birth date, cell
 * and email feed LookupRegistration, whose response type selects the path: SMS terms and code,
 * pharmacy choice, existing account, legacy account or mismatch. Completion leads through username
 * and password to CreateAccount and sign-in.
 */
#pragma warning disable 0162

using FFImageLoading;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Realms;
using NorveNex.DependencyServices;
using NorveNex.Models;
using NorveNex.Models.Registration;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.ServiceRequests.Credentials;
using NorveNex.Models.ServiceRequests.Security;
using NorveNex.Models.ServiceRequests.ValidationCode;
using NorveNex.Models.Settings;
using NorveNex.Models.Utility;
using NorveNex.UI.LoginMain;
using NorveNex.UI.UIStandards;
using NorveNex.UI.Wizards;
using NorveNex.UI.Registration.OnboardingWizard.WizardContentAreas;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorveNex.UI.Registration.OnboardingWizard
{
    public class RegistrationController
    {
        /// <summary>
        /// Created lazily on first read with the main page's navigation; InitiateAccountRecovery
        /// and DontKnowPassword act on this shared instance, which need not be the one they were
        /// called on.
        /// </summary>
        private static RegistrationController _registrationController = null;
        public static RegistrationController RegistrationControllerInstance
        {
            get
            {
                if (_registrationController == null)
                {
                    _registrationController = new RegistrationController(Xamarin.Forms.Application.Current.MainPage.Navigation);
                }
                return _registrationController;

            }
            set
            {
                _registrationController = value;
            }
        }
        private AuthenticationResult LegacyAccountLoginResponse { get; set; }
        private string LegacyPassword { get; set; }

        /// <summary>
        /// Set only by SetLegacyAccountProperties when the legacy login carried a username, and
        /// cleared when the lookup finds a regular account; many handlers branch on it.
        /// </summary>
        private bool IsLegacyAccountUpgrade { get; set; }

        /// <summary>
        /// Set once the user submits cell and email on the legacy path; together with a valid
        /// legacy password it lets PasswordCreationWorkflow and FoundLegacyAccout go straight to
        /// CreateAccount.
        /// </summary>
        private bool UserVerifiedContactInfo { get; set; }

        private bool LegacyAccountFound { get; set; }

        private string LegacyUsername { get; set; }

        private RegistrationSettings Settings { get; set; }

        private INavigation StartingNavigation { get; set; }

        /// <summary>
        /// Assigned from StartingNavigation only after ShowRegistration loads settings;
        /// ShowPasswordExplanationPage and ShowCreateAccountMessagePage push on StartingNavigation
        /// directly instead.
        /// </summary>
        private INavigation Navigation { get; set; } // Used to keep track of the relative spot in the wizard

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public DateTime? DateOfBirth { get; set; }

        public string CellPhoneNumber { get; set; }

        public string EmailAddress { get; set; }

        public string RegistrationCode { get; set; }

        public Guid? PioneerPersonID { get; set; }

        public Guid? LocationDEI { get; set; }

        private Guid? GlobalUserID { get; set; }

        private Guid? LocationID { get; set; }

        private string Username { get; set; }

        private string Password { get; set; }

        private string OnFileEmailAddress { get; set; }

        private string ObfuscatedEmailAddress { get; set; }

        /// <summary>
        /// Null until FoundAccount or the SMS completion action sets it;
        /// SendValidationCode_ButtonClicked treats null as not accepted.
        /// </summary>
        private bool? SmsTermsAccepted { get; set; }

        private string LocationName { get; set; }

        /// <summary>
        /// Copied from Settings when the user agrees to the terms; sent with the account request
        /// and recorded in Realm after creation.
        /// </summary>
        private int TermsOfUseID { get; set; }

        private SmsTerms SmsTerms { get; set; }

        public bool ComingFromAccountRecovery { get; set; }

        #region Start Registration Process

        public RegistrationController(INavigation startingNavigation)
        {
            StartingNavigation = startingNavigation;
        }

        /// <summary>
        /// A legacy response counts only if it carries a username; then the upgrade flags are reset
        /// and its demographics copied in. The password is stored on its own, so it is kept even
        /// without a usable response.
        /// </summary>
        public void SetLegacyAccountProperties(AuthenticationResult legacyAccountLoginResponse, string legacyPassword)
        {
            if (legacyAccountLoginResponse != null)
            {
                if (!string.IsNullOrEmpty(legacyAccountLoginResponse.UserData?.UserName))
                {
                    IsLegacyAccountUpgrade = true;
                    UserVerifiedContactInfo = false;
                    LegacyAccountFound = false;
                    LegacyUsername = legacyAccountLoginResponse.UserData?.UserName;
                    LegacyAccountLoginResponse = legacyAccountLoginResponse;
                    MapLegacyLoginResponseToRegistrationContollerProperties();
                }
            }

            if (!string.IsNullOrEmpty(legacyPassword))
            {
                LegacyPassword = legacyPassword;
            }

        }

        /// <summary>
        /// Checks only that all five values are present, not that they pass the settings'
        /// validation rules.
        /// </summary>
        public bool NecessaryPropertiesArePopulated()
        {
            if (string.IsNullOrEmpty(FirstName) || string.IsNullOrEmpty(LastName) || DateOfBirth == null || string.IsNullOrEmpty(CellPhoneNumber) || string.IsNullOrEmpty(EmailAddress))
            {
                return false;
            }
            return true;
        }

        public async Task InitiateAccountRecovery()
        {
            // Sets the flag on the shared instance and restarts the wizard from the terms-of-use
            // step on it.
            AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.AccountRecovery);

            RegistrationControllerInstance.ComingFromAccountRecovery = true;

            await RegistrationControllerInstance.ShowRegistration();
        }

        public async Task ShowRegistration()
        {
            // The settings request runs inside a cancellable loading screen; when HandleResponse
            // returns true the method stops and the wizard is not started.
            await DependencyService.Get<ILoadingScreen>().PerformCancellableTask(AppResources.LoadingMessage_RegistrationSettings, async (token) =>
            {
                var response = await RegistrationSettings.GetSettings(token);
                bool waitTimeReturned = await response.HandleResponse(App.Current.MainPage, null, LoginUtilities.GenerateActionHandler<RegistrationSettings>(async () => await NorveNex.Models.Utility.LoginUtilities.didPopWaitTimeSecondsPage()), null);

                await Xamarin.Forms.DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                if (waitTimeReturned)
                {
                    return;
                }
                if (!response.IsError)
                {
                    // Settings, Navigation and SmsTerms are set only on success, and every later
                    // page depends on them, so no wizard page is pushed when the request fails.
                    this.Settings = response.Result;
                    Navigation = StartingNavigation;
                    SmsTerms = response.Result.SmsTerms;

                    // Agreeing records TermsOfUseID and sends legacy upgrades through
                    // LegacyAccountUpgradeWorkflow, and everyone else to the patient information
                    // explanation; declining pushes a page whose button pops back to the terms.
                    var termsOfUseDocument = new LegalDocumentUI.LegalDocumentModal(AppResources.BaseWizardPage_Title, NorveNex.Models.GlobalID.LegalDocumentType.TermsOfUse, async (typeID) =>
                    {
                        TermsOfUseID = this.Settings.TermsOfUseID;
                        if (IsLegacyAccountUpgrade)
                        {
                            LegacyAccountUpgradeWorkflow();
                        }
                        else
                        {
                            await ShowPatientInformationExplanationPage();
                        }

                        return null;
                    }, async (typeID) =>
                    {

                        // create dont agree to terms of use page

                        var dontAgreeToTermsOfUsePage = new BaseWizardPage("DontAgreeToTermsOfUsePage", new ExplanationContentArea(), true, false);

                        dontAgreeToTermsOfUsePage.ButtonClicked += TermsDeclined_ButtonClicked;

                        await Navigation.PushAsync(dontAgreeToTermsOfUsePage);
                        return null;

                    }, true, this.Settings.TermsOfUseHTML, null);

                    // Back on the terms page audits the closing and pops from the application's
                    // main navigation rather than the wizard's.
                    termsOfUseDocument.CustomBackButtonAction = new Action(() =>
                          {
                              AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.WizardClosing);
                              Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
                          });
                    AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.WizardStarted);
                    await Navigation.PushAsync(termsOfUseDocument);
                }
            }, null);
        }

        private async void TermsDeclined_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs args)
        {
            await Navigation.PopAsync();
        }

        private async void PatientInfoExplanation_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs e)
        {
            // Prefills the page with known values; for a null DateOfBirth, Nullable.ToString()
            // yields an empty string.
            var dictionary = new Dictionary<string, string>()
                    {
                    { "FirstName", FirstName },
                    { "LastName", LastName },
                    { "DateOfBirth", DateOfBirth.ToString() }
                    };
            var nameDOBEntry = new BaseWizardPage(new NameDOBEntryContentArea(Settings.FirstNameValidationRule, Settings.LastNameValidationRule, Settings.DateOfBirthValidationRule, Settings.MinimumUserAge, dictionary));
            nameDOBEntry.ButtonClicked += NameDOB_ButtonClicked;
            await Navigation.PushAsync(nameDOBEntry);
        }

        private async void NameDOB_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs e)
        {
            AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.BasicInfoSubmitted);

            // The cast relies on the page having been built with a NameDOBEntryContentArea in
            // PatientInfoExplanation_ButtonClicked.
            var nameDOBView = (NameDOBEntryContentArea)e.ContentView;
            FirstName = nameDOBView.FirstName;
            LastName = nameDOBView.LastName;
            DateOfBirth = nameDOBView.DateOfBirth;

            await ShowCellEmailExplanationPage();
        }

        private async void CellEmailExplanation_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs e)
        {
            // Each field prefers what the user already entered, then the legacy login's value, and
            // otherwise stays null so the entry starts empty.
            string cellPhoneNumber = null;
            string emailAddress = null;
            if (!string.IsNullOrEmpty(CellPhoneNumber))
            {
                cellPhoneNumber = CellPhoneNumber;
            }
            else if (LegacyAccountLoginResponse != null)
            {
                if (!string.IsNullOrEmpty(LegacyAccountLoginResponse?.UserData?.PersistentSMSPhone))
                {
                    cellPhoneNumber = LegacyAccountLoginResponse.UserData.PersistentSMSPhone;
                }
            }

            if (!string.IsNullOrEmpty(EmailAddress))
            {
                emailAddress = EmailAddress;
            }
            else if (LegacyAccountLoginResponse != null)
            {
                if (!string.IsNullOrEmpty(LegacyAccountLoginResponse?.UserData?.EmailAddress))
                {
                    emailAddress = LegacyAccountLoginResponse.UserData.EmailAddress;
                }
            }

            var dictionary = new Dictionary<string, string>()
                    {
                    { "CellPhoneNumber", cellPhoneNumber },
                    { "EmailAddress", emailAddress }
                    };

            var cellEmailEntry = new BaseWizardPage(new CellEmailEntryContentView(Settings.CellPhoneValidationRule, Settings.EmailValidationRule, dictionary));
            // The legacy handler also marks the contact info as verified, which FoundLegacyAccout
            // and PasswordCreationWorkflow check later.
            if (IsLegacyAccountUpgrade)
            {
                cellEmailEntry.ButtonClicked += CellZipLegacyUpgrade_ButtonClicked;
            }
            else
            {
                cellEmailEntry.ButtonClicked += CellZip_ButtonClicked;
            }

            await Navigation.PushAsync(cellEmailEntry);
        }

        private async void CellZip_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs e)
        {
            AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.ContactInfoSubmitted);

            var cellEmailEntryView = (CellEmailEntryContentView)e.ContentView;
            CellPhoneNumber = cellEmailEntryView.CellPhone;
            // FoundAccount compares this value to the on-file address with a case-sensitive !=, so
            // lowering it here affects whether that address is masked.
            EmailAddress = cellEmailEntryView.EmailAddress.ToLower(); // Makes sure the email entered in lower case
            await LookupRegistration();
        }

        #endregion

        #region Username

        private async Task LookupRegistration()
        {
            // Cleared before every lookup, including the retries started by the wait-time handler
            // below.
            LoginUtilities.RegistrationCodeHasBeenSent = false;

            await DependencyService.Get<ILoadingScreen>().PerformCancellableTask(AppResources.LoadingMessage_ValidatingInformation, async (token) =>
            {
                // DateOfBirth.Value needs a date; it comes from the name and birth-date page or
                // from the legacy login response.
                var response = await RegistrationService.RegistrationLookup(new RegistrationLookupRequest(
                    FirstName,
                    LastName,
                    DateOfBirth.Value,
                    CellPhoneNumber,
                    EmailAddress,
                    LocationDEI,
                    PioneerPersonID), token);

                await Xamarin.Forms.DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

                bool waitTimeReturned = await response.HandleResponse(App.Current.MainPage, null, LoginUtilities.GenerateActionHandler<RegistrationLookupResponse>(async () =>
                {
                    // On a wait-time result the handler passes the first
                    // PatientInformationExplanationPage on the main stack to
                    // didPopWaitTimeSecondsPage and re-runs the lookup when that returns false.
                    if (!await NorveNex.Models.Utility.LoginUtilities.didPopWaitTimeSecondsPage(App.Current.MainPage.Navigation.NavigationStack.ToList().Where(p => p is BaseWizardPage && ((BaseWizardPage)p).ResourceTypeName == "PatientInformationExplanationPage").FirstOrDefault()))
                    {
                        await LookupRegistration();
                    }
                }), null);

                if (waitTimeReturned)
                {
                    return;
                }
                RegistrationLookupResponse result = response.Result;
                if (result == null)
                    return;

                // Stored for every response type before branching, so code sending and later steps
                // have it whichever path is taken.
                GlobalUserID = result.GlobalUserID;

                switch (result.ResponseType)
                {
                    // One match: the first location choice is adopted, and the SMS terms step is
                    // shown with that location's phone numbers, preferring the email the service
                    // returned.
                    case RegistrationLookupResponseType.UserFound:
                        AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.NewUser);
                        LocationDEI = response?.Result?.LocationChoiceDetails?.First()?.LocationDEI;
                        LocationID = response?.Result?.LocationChoiceDetails?.First()?.SupportCenterLocationID;
                        PioneerPersonID = response?.Result?.LocationChoiceDetails?.First()?.PioneerPersonID;
                        LocationName = response?.Result?.LocationChoiceDetails?.First()?.LocationName;
                        await GetSmsTermSettings(false, ContactPreference.SMSPhone, response?.Result?.EmailAddress ?? EmailAddress, null, true, result?.LocationChoiceDetails?.First()?.ValidationPhoneNumbers);
                        break;
                    // Several locations: the picker's selection continues in
                    // PharmacyFinder_PharmacySelected, while its main button means no listed
                    // pharmacy fits and leads to the mismatch page.
                    case RegistrationLookupResponseType.UserNeedsToSelectLocation:
                        AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.NewUser);
                        AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.MultipleLocationsFound);
                        var pharmacyFinder = new FindMyPharmacyContentView(result?.LocationChoiceDetails, result?.EmailAddress ?? EmailAddress);
                        var findMyPharmacyPage = new BaseWizardPage("FindMyPharmacyPage", pharmacyFinder, true, false);
                        pharmacyFinder.PharmacySelected += PharmacyFinder_PharmacySelected;
                        findMyPharmacyPage.ButtonClicked += PharmacyFinder_ButtonClicked;
                        await Navigation.PushAsync(findMyPharmacyPage);
                        break;
                    // Clearing the legacy flag makes later steps, such as the reset completion
                    // action, take the regular path.
                    case RegistrationLookupResponseType.AccountAlreadyExists:
                        AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.AccountFound);
                        IsLegacyAccountUpgrade = false;
                        await FoundAccount(result, false, result?.ValidationPhoneNumbers);
                        break;
                    case RegistrationLookupResponseType.LegacyAccountExists:
                        AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.AccountFound);
                        LocationName = result?.LocationChoiceDetails?.FirstOrDefault()?.LocationName;
                        // Only a wizard started from a legacy login continues the upgrade;
                        // otherwise the user sees the existing-account page with the legacy
                        // password-help route.
                        if (IsLegacyAccountUpgrade)
                        {
                            LegacyAccountFound = true;
                            await FoundLegacyAccout(result?.ValidationPhoneNumbers);
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(result.Username))
                            {
                                LegacyUsername = result.Username;
                            }
                            await FoundAccount(result, true, result?.ValidationPhoneNumbers);
                        }
                        break;
                    // Every other response type ends on the information mismatch page.
                    default:
                        AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.UserNotFound);
                        await ShowInfoMismatchForRegistration();
                        break;
                }
            }, null);
        }

        /// <summary>
        /// Without a username in the response it shows the mismatch page. Otherwise it stores
        /// account and contact data and pushes a page offering sign-in or password help. Missing
        /// location IDs become Guid.Empty; legacy accounts keep the location already chosen.
        /// </summary>
        private async Task FoundAccount(RegistrationLookupResponse response, bool isLegacyAccount = false, List<ValidationPhoneNumber> phoneNumbers = null)
        {
            if (!string.IsNullOrEmpty(response?.Username))
            {
                Username = response.Username;
                OnFileEmailAddress = response.EmailAddress;
                SmsTermsAccepted = response.SmsTermsAccepted.HasValue ? response.SmsTermsAccepted.Value : false;
                if (!isLegacyAccount)
                {
                    LocationDEI = response.LocationChoiceDetails.First().LocationDEI.HasValue ? response.LocationChoiceDetails.First().LocationDEI.Value : Guid.Empty;
                    LocationID = response.LocationChoiceDetails.First().SupportCenterLocationID.HasValue ? response.LocationChoiceDetails.First().SupportCenterLocationID.Value : Guid.Empty;
                    PioneerPersonID = response.LocationChoiceDetails.First().PioneerPersonID.HasValue ? response.LocationChoiceDetails.First().PioneerPersonID.Value : Guid.Empty;
                    LocationName = response.LocationChoiceDetails.First().LocationName;
                }


                GlobalUserID = response.GlobalUserID.HasValue ? response.GlobalUserID.Value : Guid.Empty;

                // Gets obfuscated email address if we need to show one
                if (string.IsNullOrEmpty(OnFileEmailAddress))
                {
                    ObfuscatedEmailAddress = null;
                }
                else
                {
                    if (EmailAddress != OnFileEmailAddress)
                    {
                        ObfuscatedEmailAddress = Obfuscate(OnFileEmailAddress);
                    }
                    else
                    {
                        ObfuscatedEmailAddress = EmailAddress;
                    }
                }

                // The main button signs in with the found username; the second button starts
                // password help, via ForgotPasswordRequest for legacy accounts and via
                // DontKnowPassword with the lookup's phone numbers otherwise.
                var alreadyHaveAccountPage = new BaseWizardPage("AlreadyHaveAccount", new UserNameReminder(Username), true, false);
                alreadyHaveAccountPage.ContentArea.VerticalOptions = LayoutOptions.StartAndExpand;

                alreadyHaveAccountPage.Button2BackgroudColor = ColorConstants.ButtonPrimaryColor7;
                alreadyHaveAccountPage.ButtonClicked += Login_ButtonClicked;
                if (isLegacyAccount)
                {
                    alreadyHaveAccountPage.Button2Clicked += LegacyDontKnowPassword_ButtonClicked;
                }
                else
                {
                    alreadyHaveAccountPage.Button2Clicked += async (s, e) => await DontKnowPassword(phoneNumbers);
                }

                await Navigation.PushAsync(alreadyHaveAccountPage);
            }
            else
                await ShowInfoMismatchForRegistration();
        }

        private async void Login_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs e)
        {
            // We are all done here. Launch to login
            await new LoginController().ShowLogin(Username);
        }

        #endregion

        /// <summary>
        /// Without name, cell and username there is nothing to verify against, so account recovery
        /// restarts the whole wizard; otherwise an explanation page leads to choosing where the
        /// code is sent.
        /// </summary>
        public async Task DontKnowPassword(List<ValidationPhoneNumber> phoneNumbers = null)
        {
            AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.ForgotPassword);

            if (string.IsNullOrEmpty(FirstName) || string.IsNullOrEmpty(LastName) || string.IsNullOrEmpty(CellPhoneNumber) || string.IsNullOrEmpty(Username))
            {
                await RegistrationControllerInstance.InitiateAccountRecovery();
            }
            else
            {
                var resetPasswordExplanation = new BaseWizardPage("ResetPasswordExplanationPage", new ExplanationContentArea(), true, false);
                resetPasswordExplanation.ButtonClicked += (s, args) => ResetPasswordNext_ButtonClicked(phoneNumbers);
                await Navigation.PushAsync(resetPasswordExplanation);
            }
        }

        #region Legacy Password Reset

        private async void ResetLegacyPasswordNext_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs args)
        {
            AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.ResetPassword);

            await new LoginController().ShowLogin(Username);
        }

        #endregion

        /// <summary>
        /// Builds the page for choosing where the reset code goes; both the selection callback and
        /// the main button send the code for the current choice.
        /// </summary>
        private async void ResetPasswordNext_ButtonClicked(List<ValidationPhoneNumber> phoneNumbers = null)
        {
            AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.ResetPassword);

            // Declared before construction so the selection callback can capture the view it
            // belongs to.
            WizardContentAreas.ValidationCodeSelectionOptions view = null;
            view = new WizardContentAreas.ValidationCodeSelectionOptions(phoneNumbers, ObfuscatedEmailAddress, true, false, selectedPhone => SendValidationCode_ButtonClicked(view));
            var validationPage = new BaseWizardPage("ValidationCodeSelectionPage", view, true, false);
            validationPage.ButtonClicked += (object s, BaseWizardPageButtonClickEventArgs args) => SendValidationCode_ButtonClicked(view);
            // The wrong-number button shows only with more than 2 valid contacts; its callback
            // pops the prompt and refreshes the view with the numbers the user supplied.
            if (WizardContentAreas.ValidationCodeSelectionOptions.NumberOfValidContacts(phoneNumbers, ObfuscatedEmailAddress) > 2)
            {
                validationPage.Button2BackgroudColor = ColorConstants.ButtonPrimaryColor7;
                validationPage.Button2Clicked += async (s, ev) =>
                {
                    Action<List<ValidationPhoneNumber>> updateNumbers = async (validationNumbers) =>
                    {
                        await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
                        view.RefreshView(validationNumbers);

                    };

                    await MissingPhoneNumberPrompt.WrongPhoneNumber(updateNumbers);
                };
            }
            else
            {
                validationPage.button2.IsVisible = false;
            }
            // With more than 3 valid contacts the second button gets the alternate title.
            if (WizardContentAreas.ValidationCodeSelectionOptions.NumberOfValidContacts(phoneNumbers, ObfuscatedEmailAddress) > 3)
            {
                validationPage.button2.TitleText = AppResources.MultiplePhoneSelectionPage_Button2TextAlternate;
            }

            await Navigation.PushAsync(validationPage);
        }

        /// <summary>
        /// Sending by SMS needs accepted SMS terms, so without them the SMS terms page is shown
        /// first. Email skips that check. When SendRegistrationCode returns true the method stops;
        /// otherwise the code entry screen opens with the password-reset completion action.
        /// </summary>
        private async void SendValidationCode_ButtonClicked(WizardContentAreas.ValidationCodeSelectionOptions view)
        {
            bool viaEmail = view.emailSelected;
            if (!SmsTermsAccepted.HasValue)
            {
                SmsTermsAccepted = false;
            }

            var email = "";

            // Always the on-file address, replacing the empty start value; if that is also empty,
            // GetSmsTermSettings falls back to EmailAddress.
            email = OnFileEmailAddress;


            ContactPreference contactPreference = ContactPreference.SMSPhone;
            string formattedContactPreference = view.FormattedCell;
            if (viaEmail)
            {
                contactPreference = ContactPreference.Email;
                formattedContactPreference = view.FormattedEmail;
            }
            if (SmsTermsAccepted.Value || viaEmail)
            {
                await GetSmsTermSettings(true, contactPreference, email, formattedContactPreference, false, null);
                if (await NorveNex.Models.Utility.LoginUtilities.SendRegistrationCode(view.CellGuid.ToString(), contactPreference, email, GlobalUserID, Username))
                {
                    return;
                }
                await NorveNex.Models.Utility.LoginUtilities.ShowRegistrationCodeEntryScreen(CellPhoneNumber, view.CellGuid.ToString(), GetSMSCompletionAction(true), contactPreference, email, formattedContactPreference, Username, GlobalUserID);
            }
            else
            {
                await GetSmsTermSettings(true, contactPreference, email, formattedContactPreference, true, null);
            }

        }

        #region Utilities

        // Pop back to previous page of a specific page type
        private void ReturnToPreviousPage(string resourceTypeName)
        {

            INavigation navigation = Xamarin.Forms.Application.Current.MainPage.Navigation;
            bool found = false;
            while (!found)
            {
                Page potentialPage = navigation.NavigationStack.ElementAt(navigation.NavigationStack.Count - 2);
                if (potentialPage is BaseWizardPage)
                {
                    if (((BaseWizardPage)potentialPage).ResourceTypeName == resourceTypeName)
                    {
                        found = true;
                    }
                    else
                    {
                        navigation.RemovePage(navigation.NavigationStack.ElementAt(navigation.NavigationStack.Count - 2));
                    }
                }
                else
                {
                    navigation.RemovePage(navigation.NavigationStack.ElementAt(navigation.NavigationStack.Count - 2));
                }
            }
            navigation.PopAsync();
        }

        /// <summary>
        /// The returned action records the terms choice and code, then goes on. A password reset
        /// goes to the password explanation; a legacy upgrade checks whether the legacy username
        /// can be kept; anyone else sees the create-account message.
        /// </summary>
        private Action<bool, string> GetSMSCompletionAction(bool userRequestingPasswordReset = false)
        {
            return async (userAcceptedSMSTerms, registraionCode) =>
            {
                SmsTermsAccepted = userAcceptedSMSTerms;
                RegistrationCode = registraionCode;
                if (userRequestingPasswordReset)
                {

                    RegistrationCode = registraionCode;
                    await ShowPasswordExplanationPage(true);
                }
                else if (IsLegacyAccountUpgrade) // If this is the case we are here because we got the registration code from the username/password login, not username creation
                {
                    if (LegacyAccountLoginResponse != null)
                    {
                        // The legacy username is reused only when the login response says it is
                        // both valid and free; otherwise the user must pick a new one.
                        if (LegacyAccountLoginResponse.IsGlobalIDUsernameNotInUse && LegacyAccountLoginResponse.IsUsernameValidForGlobalID)
                        {
                            if (string.IsNullOrEmpty(Username))
                            {
                                await CreateUsernamePage();
                            }
                            else
                            {
                                await PasswordCreationWorkflow();
                            }
                        }
                        else
                        {
                            await ShowLegacyUsernameTaken();
                        }
                    }
                    else
                    {
                        await CreateUsernamePage();
                    }
                }
                else
                {
                    await ShowCreateAccountMessagePage();
                }
            };
        }

        private Action<SmsTerms> GetMobileVersionSettingsAction()
        {
            // Stores the terms the SMS step returns; CreateAccount sends their SmsTermsID and
            // records them in Realm.
            return (SmsTerms smsTerms) =>
            {
                SmsTerms = smsTerms;
            };
        }

        /* Wrapper to call the LoginUtilities method properly with all the needed data */
        private async Task GetSmsTermSettings(bool userRequestingPasswordReset = false, ContactPreference? contactPreference = null, string email = null, string formattedContactPreference = null, bool showSMSAcceptanceExplanationPage = true, List<ValidationPhoneNumber> phoneNumbers = null)
        {
            // An empty email falls back to the one the user entered; a fresh completion action
            // carrying the reset flag is built on each call.
            if (string.IsNullOrEmpty(email))
            {
                email = EmailAddress;
            }
            await LoginUtilities.ShowSMSTermsAcceptanceExplainationPage(LocationID, LocationDEI, PioneerPersonID, CellPhoneNumber, phoneNumbers, LocationName, GetMobileVersionSettingsAction(), GetSMSCompletionAction(userRequestingPasswordReset), Settings, userRequestingPasswordReset, contactPreference, email, formattedContactPreference, showSMSAcceptanceExplanationPage);
        }



        private async void PharmacyFinder_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs args)
        {
            await ShowInfoMismatchForRegistration();
        }

        private void InfoMismatchExplanation_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs args)
        {
            // Legacy upgrades return to the contact step, since their demographics came from the
            // legacy login; others go back to re-enter name and birth date.
            if (IsLegacyAccountUpgrade)
            {
                ReturnToPreviousPage("CellEmailExplanationPage");
            }
            else
            {
                ReturnToPreviousPage("PatientInformationExplanationPage");
            }
        }

        /// <summary>
        /// The chosen pharmacy's IDs and name replace the lookup data, then the SMS terms step gets
        /// that pharmacy's phone numbers.
        /// </summary>
        private async void PharmacyFinder_PharmacySelected(object sender, FindMyPharmacyEventArgs e)
        {
            AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.PharmacySelected);


            LocationDEI = e.LocationSelected?.LocationDEI;
            LocationID = e.LocationSelected?.SupportCenterLocationID;
            PioneerPersonID = e.LocationSelected?.PioneerPersonID;
            LocationName = e.LocationSelected?.LocationName;

            await GetSmsTermSettings(false, ContactPreference.SMSPhone, e.EmailAddress, null, true, e.LocationSelected?.ValidationPhoneNumbers); // Get to a page that says we need to get SMS Terms accepted
        }

        private async void CreateAccountMessagePage_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs args)
        {
            AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.CreateAccount);
            await CreateUsernamePage();
        }

        private async Task CreateUsernamePage()
        {
            // The content view enforces the username rule from Settings.
            var usernameCreationPage = new BaseWizardPage(new UsernameCreationEntryView(Settings.UsernameValidationRule));
            usernameCreationPage.ButtonClicked += UsernameEntry_ButtonClicked;

            await Navigation.PushAsync(usernameCreationPage);
        }

        private async void UsernameEntry_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs args)
        {
            Username = ((UsernameCreationEntryView)args.ContentView).Username;
            await ValidateUsername(Username);
        }

        /// <summary>
        /// Success continues with PasswordCreationWorkflow. On failure a UsernameInUse code shows
        /// the taken page with the server's name, or the entered one when absent. Otherwise the
        /// first code's message, or else the response's ErrorMessage, goes to ShowErrorAlert.
        /// </summary>
        private async Task ValidateUsername(string username)
        {
            await DependencyService.Get<ILoadingScreen>().PerformCancellableTask(AppResources.LoadingMessage_ValidatingUsername, async (token) =>
            {
                var response = await RegistrationService.ValidateUsername(new UsernameValidationRequest(LocationDEI, PioneerPersonID, RegistrationCode, username, EmailAddress, CellPhoneNumber), token);

                await Xamarin.Forms.DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                if (!response.IsError)
                {
                    AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.UsernameCreated);
                    await PasswordCreationWorkflow();
                }
                else
                {
                    bool didFindTheUsernameErrorMessage = false;
                    if (response?.Codes?.Any() ?? false)
                    {
                        foreach (var serviceResultDetails in response.Codes)
                        {
                            // We found the special error
                            if (serviceResultDetails.Result == NorveNex.Framework.ServiceResult.UsernameInUse)
                            {
                                didFindTheUsernameErrorMessage = true;

                                // Use a fall back incase the username failure returns a null Data.Username
                                var usernameInUse = Username;
                                if (!string.IsNullOrEmpty(response?.Data?.Username))
                                {
                                    usernameInUse = response.Data.Username;
                                }

                                await ShowUsernameTaken(usernameInUse);
                            }

                        }
                    }
                    if (!didFindTheUsernameErrorMessage)
                    {
                        // Username is invalid, but it may have been an invalid format if we got here
                        if (response?.Codes?.FirstOrDefault()?.Message is string errMsg && !string.IsNullOrEmpty(errMsg))
                            ShowErrorAlert(response.Codes.First()?.Message);
                        else
                            ShowErrorAlert(response?.ErrorMessage);
                    }
                }
            }, null);
        }
        #endregion

        #region Password

        private async Task PasswordCreationWorkflow()
        {
            // The requirement check also stores a passing LegacyPassword in Password, which is why
            // CreateAccount can use Password here.
            if (IsLegacyAccountUpgrade && DoesLegacyPasswordMeetsGlobalPasswordRequirements(LegacyPassword) && UserVerifiedContactInfo) // If we have all this stuff we don't need to get the password again
            {
                await CreateAccount(Password);
            }
            else if (IsLegacyAccountUpgrade && DoesLegacyPasswordMeetsGlobalPasswordRequirements(LegacyPassword))
            {
                await ShowCellEmailExplanationPage();
            }
            else
            {
                await ShowPasswordExplanationPage(false);
            }
        }

        private async void PasswordExplanation_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs args)
        {
            await ShowPasswordSelection(false);
        }

        private async Task ShowPasswordSelection(bool resettingPassword = false)
        {
            var passwordSelectionPage = new BaseWizardPage(new PasswordSelection(Settings.PasswordValidationRule));
            // The reset flag is captured, so the same page type serves both new passwords and
            // resets.
            passwordSelectionPage.ButtonClicked += async (object sender, BaseWizardPageButtonClickEventArgs args) => await PasswordEntry_ButtonClicked(args, resettingPassword);
            await Navigation.PushAsync(passwordSelectionPage);
        }

        /// <summary>
        /// On reset it updates the password with the registration code, retrying after a wait-time
        /// result, then signs in with the new password. On a legacy upgrade it keeps the password
        /// and verifies contacts first if needed. Otherwise it creates the account.
        /// </summary>
        private async Task PasswordEntry_ButtonClicked(BaseWizardPageButtonClickEventArgs args, bool resettingPassword = false)
        {
            if (resettingPassword)
            {
                await DependencyService.Get<ILoadingScreen>().PerformCancellableTask(AppResources.LoadingMessage_ResettingPassword, async (token) =>
                {
                    var response = await RegistrationService.UpdatePassword(new UpdatePasswordRequest(Username, RegistrationCode, ((PasswordSelection)args.ContentView).Password), token);

                    await Xamarin.Forms.DependencyService.
                  Get<ILoadingScreen>().HideLoadingScreen();

                    bool waitTimeReturned = await response.HandleResponse(App.Current.MainPage, null, LoginUtilities.GenerateActionHandler<NorveNex.Framework.ServiceResult>(async () =>
                    {
                        await NorveNex.Models.Utility.LoginUtilities.didPopWaitTimeSecondsPage();
                        await PasswordEntry_ButtonClicked(args, resettingPassword);
                    }), null);
                    if (waitTimeReturned)
                    {

                        return;
                    }
                    var passwordResetSuccessPage = new BaseWizardPage("PasswordResetSuccessPage", new ExplanationContentArea(), true, false);
                    passwordResetSuccessPage.ContentArea.VerticalOptions = LayoutOptions.StartAndExpand;
                    passwordResetSuccessPage.ButtonClicked += async (object s, BaseWizardPageButtonClickEventArgs successArgs) => await CheckUsersCredentials(Username, ((PasswordSelection)args.ContentView).Password);

                    await Navigation.PushAsync(passwordResetSuccessPage);
                }, null);
            }
            else if (IsLegacyAccountUpgrade)
            {
                // Get the password and move to the next step
                Password = ((PasswordSelection)args.ContentView).Password;
                if (!UserVerifiedContactInfo)
                {
                    await ShowCellEmailExplanationPage();
                }
                else
                {
                    await CreateAccount(Password);
                }
            }
            else
            {
                AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.PasswordCreated);
                Password = ((PasswordSelection)args.ContentView).Password;

                await CreateAccount(Password);
            }
        }
        #endregion

        #region Account Create & Account Created

        private async Task CreateAccount(string password)
        {
            await DependencyService.Get<ILoadingScreen>().PerformCancellableTask(AppResources.LoadingMessage_FinalizingAccount, async (token) =>
            {
                // The casts need PioneerPersonID, LocationDEI and DateOfBirth to have values, and
                // SmsTerms must be set, since its ID is read.
                var response = await RegistrationService.CreateAccount(new AccountCreateRequest(Username, password, RegistrationCode, (Guid)PioneerPersonID, (Guid)LocationDEI, FirstName, LastName, (DateTime)DateOfBirth, CellPhoneNumber, EmailAddress?.ToLower(), SmsTerms.SmsTermsID, TermsOfUseID, IsLegacyAccountUpgrade, LegacyUsername), token);

                await Xamarin.Forms.DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                var resp = response.ResultsWithData;

                if (!response.IsError)
                {
                    AuthenticationResult data = resp.Data;

                    // Processes the returned authentication data, then records both terms as
                    // accepted for the primary person in Realm.
                    Models.ServiceRequests.Security.ValidateCredentialsRequest.ProcessAuthenticationResult(data);

                    // Update the terms
                    Models.Security.LastTermsAccepted.UpdateTermsInRealm(Models.Security.TermsOfUseType.TermsOfUse, TermsOfUseID, true, data?.UserData?.PrimaryPersonID);
                    Models.Security.LastTermsAccepted.UpdateTermsInRealm(Models.Security.TermsOfUseType.SMSTerms, SmsTerms.SmsTermsID, true, data?.UserData?.PrimaryPersonID);

                    if (IsLegacyAccountUpgrade)
                    {
                        BaseWizardPage accountCreatedMessagePage = new BaseWizardPage("AccounCreatedMessagePage", new ExplanationContentArea(new Dictionary<string, string>() { { "#USERNAME#", Username } }), false, false);
                        accountCreatedMessagePage.ButtonClicked += AccountCreationSuccessfulExplanation_ButtonClicked;
                        await Navigation.PushAsync(accountCreatedMessagePage);
                    }
                    else
                    {
                        BaseWizardPage accountCreationSuccessfulPage = new BaseWizardPage("AccountCreationSuccessfulExplanationPage", new ExplanationContentArea(), false, false);
                        accountCreationSuccessfulPage.ButtonClicked += AccountCreationSuccessfulExplanation_ButtonClicked;
                        await Navigation.PushAsync(accountCreationSuccessfulPage);
                    }
                }
                else
                {
                    // A server message takes precedence; otherwise a generic error alert shows,
                    // with the default text if ErrorMessage is empty.
                    if (!string.IsNullOrEmpty(resp?.Message))
                    {
                        resp?.ShowMessages(App.Current.MainPage, null);
                    }
                    else
                    {
                        ShowErrorAlert(response.ErrorMessage);
                    }
                }
            }, null);
        }

        private async void AccountCreationSuccessfulExplanation_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs args)
        {
            AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.WizardSuccess);

            await CheckUsersCredentials(Username, Password); // Calling the Credential login directly to authenticate the user so the app works as expected like it was a new login
        }

        #endregion

        /// <summary>
        /// Signs in inside a cancellable loading screen. Canceling clears all Realm data and skips
        /// the response check; otherwise CheckLoginResponse receives the result and the password.
        /// </summary>
        private async Task CheckUsersCredentials(string usernameText, string passwordText)
        {
            bool userCanceled = false;

            AuthenticationResult response = null;
            await DependencyService.Get<ILoadingScreen>().PerformCancellableTask("Signing In...", async (ct) =>
            {
                response = await ValidateCredentialsRequest.ValidateCredentials(usernameText, passwordText, ct);
            }, () =>
            {
                RealmManager.RemoveAll();
                userCanceled = true;
            });
            if (!userCanceled)
            {
                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

                bool shouldIgnoreProviderPromptEcLimit = false;

                if (IsLegacyAccountUpgrade)
                {
                    shouldIgnoreProviderPromptEcLimit = true;
                }

                await LoginUtilities.CheckLoginResponse(response, passwordText);
            }
        }

        private void ShowErrorAlert(string errorMessage)
        {
            // An empty message falls back to the default text; the alert shows on the main thread
            // over the top page of the wizard's navigation.
            if (string.IsNullOrEmpty(errorMessage))
            {
                errorMessage = AppResources.AdvancedResponse_DefaultErrorMessage;
            }

            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.NavigationStack.LastOrDefault().DisplayAlert(AppResources.AdvancedResponse_DefaultErrorTitle, errorMessage, AppResources.StandardButtons_Ok);
            });
        }




        /// <summary>
        /// Only non-empty values overwrite properties, but the birth date is copied whenever a
        /// response exists. The ID strings must be GUID text, since new Guid throws FormatException
        /// on anything else.
        /// </summary>
        private void MapLegacyLoginResponseToRegistrationContollerProperties()
        {
            if (!string.IsNullOrEmpty(LegacyAccountLoginResponse?.UserData?.FirstName))
            {
                FirstName = LegacyAccountLoginResponse.UserData.FirstName;
            }

            if (!string.IsNullOrEmpty(LegacyAccountLoginResponse?.UserData?.LastName))
            {
                LastName = LegacyAccountLoginResponse.UserData.LastName;
            }

            if (LegacyAccountLoginResponse != null)
            {
                DateOfBirth = LegacyAccountLoginResponse.UserBornOn;
            }

            if (!string.IsNullOrEmpty(LegacyAccountLoginResponse?.UserData?.PersistentSMSPhone))
            {
                CellPhoneNumber = LegacyAccountLoginResponse.UserData.PersistentSMSPhone;
            }

            if (!string.IsNullOrEmpty(LegacyAccountLoginResponse?.UserData?.EmailAddress))
            {
                EmailAddress = LegacyAccountLoginResponse.UserData.EmailAddress;
            }

            if (!string.IsNullOrEmpty(LegacyAccountLoginResponse?.UserData?.PrimaryPersonID))
            {
                PioneerPersonID = new Guid(LegacyAccountLoginResponse.UserData.PrimaryPersonID);
            }

            if (!string.IsNullOrEmpty(LegacyAccountLoginResponse?.UserData?.PrimaryDataExchangeIdentifier))
            {
                LocationDEI = new Guid(LegacyAccountLoginResponse.UserData.PrimaryDataExchangeIdentifier);
            }

            if (!string.IsNullOrEmpty(LegacyAccountLoginResponse?.UserData?.GlobalUserID))
            {
                GlobalUserID = new Guid(LegacyAccountLoginResponse.UserData.GlobalUserID);
            }

            if (!string.IsNullOrEmpty(LegacyAccountLoginResponse?.AuthenticationLocationID))
            {
                LocationID = new Guid(LegacyAccountLoginResponse.AuthenticationLocationID);
            }

            if (!string.IsNullOrEmpty(LegacyAccountLoginResponse?.UserData?.UserName))
            {
                Username = LegacyAccountLoginResponse.UserData.UserName;
            }
        }

        private async void LegacyAccountUpgradeWorkflow()
        {
            // Name and birth date from the legacy login let the user skip straight to the contact
            // step.
            if (IsLegacyAccountUpgrade)
            {
                AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.LegacyAccountUpgrade);
                // Jumps to cell entry if we already have the demographics
                if (!string.IsNullOrEmpty(FirstName) && !string.IsNullOrEmpty(LastName) && DateOfBirth != null)
                {
                    await ShowCellEmailExplanationPage();
                }
                else
                {
                    await ShowPatientInformationExplanationPage();
                }
            }
            else
            {
                await ShowPatientInformationExplanationPage();
            }
        }

        /// <summary>
        /// Shows the first unmet step of the upgrade: SMS terms when no code was received, the
        /// create-account message for a missing or invalid username, and the taken page when it is
        /// in use. Then comes the password step for a missing or failing password, the contact step
        /// if unverified, and otherwise account creation. The login response is non-null here,
        /// since the upgrade flag is only set alongside it.
        /// </summary>
        private async Task FoundLegacyAccout(List<ValidationPhoneNumber> phoneNumbers)
        {
            if (LegacyAccountFound)
            {
                if (string.IsNullOrEmpty(RegistrationCode)) // If this is the case we didn't get the registratin code from the on device username/password login
                {
                    await GetSmsTermSettings(false, ContactPreference.SMSPhone, null, null, true, phoneNumbers);
                }
                else if (string.IsNullOrEmpty(Username) || !LegacyAccountLoginResponse.IsUsernameValidForGlobalID)
                {
                    await ShowCreateAccountMessagePage();
                }
                else if (!LegacyAccountLoginResponse.IsGlobalIDUsernameNotInUse)
                {
                    await ShowLegacyUsernameTaken();
                }
                else if (string.IsNullOrEmpty(Password) || !DoesLegacyPasswordMeetsGlobalPasswordRequirements(Password))
                {
                    await ShowPasswordExplanationPage(false);
                }
                else if (!UserVerifiedContactInfo)
                {
                    await ShowCellEmailExplanationPage();
                }
                else
                {
                    await CreateAccount(Password);
                }
            }
        }

        private async void CellZipLegacyUpgrade_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs e)
        {
            AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.ContactInfoSubmitted);

            var cellEmailEntryView = (CellEmailEntryContentView)e.ContentView;
            CellPhoneNumber = cellEmailEntryView.CellPhone;
            EmailAddress = cellEmailEntryView.EmailAddress.ToLower(); // Makes sure the email entered in lower case
            UserVerifiedContactInfo = true;
            await LookupRegistration();
        }

        private async Task ShowLegacyUsernameTaken()
        {

            var legacyUsernameTakenPage = new BaseWizardPage("LegacyUsernameTakenExplanationPage", new ExplanationContentArea(new Dictionary<string, string>() { { "#LEGACYUSERNAME#", LegacyUsername } }), true, false);
            legacyUsernameTakenPage.ButtonClicked += CreateNewUsername_ButtonClicked;
            await Navigation.PushAsync(legacyUsernameTakenPage);
        }

        private async void CreateNewUsername_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs args)
        {
            await CreateUsernamePage();
        }

        /// <summary>
        /// Asks the service to handle a forgotten password for the stored username. On success it
        /// shows an explanation with #MASKEDEMAIL# replaced by the masked address, whose button
        /// returns to sign-in; otherwise it alerts with the response's additional error text.
        /// </summary>
        private async void LegacyDontKnowPassword_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs e)
        {
            AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.ForgotPassword);

            await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen(AppResources.LoadingMessage_CheckingForAccount, null, null);
            var response = await NorveNex.Models.ServiceRequests.Credentials.ForgotPasswordRequest.PasswordRequest(Username);
            await Xamarin.Forms.DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
            if (response != null && !response.IsError)
            {
                var resetLegacyPasswordExplanation = new BaseWizardPage("ResetLegacyPasswordExplanationPage", new ExplanationContentArea(), true, false);
                var context = (ExplanationContentArea)resetLegacyPasswordExplanation.WizardContentView;
                context.ContentText = context.ContentText.Replace("#MASKEDEMAIL#", ObfuscatedEmailAddress);
                resetLegacyPasswordExplanation.ButtonClicked += ResetLegacyPasswordNext_ButtonClicked;
                await Navigation.PushAsync(resetLegacyPasswordExplanation);
            }
            else
            {

                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.NavigationStack.LastOrDefault().DisplayAlert(AppResources.AdvancedResponse_DefaultErrorTitle, response.ErrorTextAdditional, AppResources.StandardButtons_Ok);
                });
            }
        }

        /// <summary>
        /// Checks the given password or, if empty, the current Password against the settings rule.
        /// A passing value is stored in Password; with no rule the result is false.
        /// </summary>
        private bool DoesLegacyPasswordMeetsGlobalPasswordRequirements(string password = null)
        {
            bool result = false;
            if (Settings.PasswordValidationRule != null)
            {
                if (string.IsNullOrEmpty(password))
                {
                    password = Password;
                }

                if (Settings.PasswordValidationRule.Validate(password).IsValid)
                {
                    result = true;
                    Password = password;
                }
            }
            return result;
        }



        #region Shared Common Page Creation Methods

        private async Task ShowInfoMismatchForRegistration()
        {
            var infoMismatch = new BaseWizardPage("InformationMismatchDescriptionExplanationPage", new ExplanationContentArea(), true, false);
            infoMismatch.ButtonClicked += InfoMismatchExplanation_ButtonClicked;
            await Navigation.PushAsync(infoMismatch);
        }

        private async Task ShowCellEmailExplanationPage()
        {
            var cellEmailExpalanation = new BaseWizardPage("CellEmailExplanationPage", new ExplanationContentArea());
            cellEmailExpalanation.ButtonClicked += CellEmailExplanation_ButtonClicked;
            await Navigation.PushAsync(cellEmailExpalanation);
        }

        private async Task ShowPasswordExplanationPage(bool resettingPassword)
        {
            // #PasswordRequirementString# in the page text is replaced with the requirement text
            // from the settings.
            var passwordExplanation = new BaseWizardPage("PasswordExplanationPage", new ExplanationContentArea(new Dictionary<string, string>() { { "#PasswordRequirementString#", Settings.PasswordRequirementString } }), true, false);
            passwordExplanation.ButtonClicked += async (object sender, BaseWizardPageButtonClickEventArgs e) => await ShowPasswordSelection(resettingPassword);
            await StartingNavigation.PushAsync(passwordExplanation);
        }

        private async Task ShowPatientInformationExplanationPage()
        {
            var patientInformationExplanation = new BaseWizardPage("PatientInformationExplanationPage", new ExplanationContentArea());
            patientInformationExplanation.ButtonClicked += PatientInfoExplanation_ButtonClicked;
            await Navigation.PushAsync(patientInformationExplanation);
        }

        private async Task ShowCreateAccountMessagePage()
        {
            var createAccountMessagePage = new BaseWizardPage("CreateAccountMessagePage", new ExplanationContentArea());

            createAccountMessagePage.ButtonClicked += CreateAccountMessagePage_ButtonClicked;
            await StartingNavigation.PushAsync(createAccountMessagePage);
        }

        private async Task ShowUsernameTaken(string usernameInUse)
        {
            var usernameTakenPage = new BaseWizardPage("UsernameTakenExplanationPage", new ExplanationContentArea(new Dictionary<string, string>() { { "#USERNAME#", usernameInUse } }), true, false);
            usernameTakenPage.ButtonClicked += SelectNewUsername_ButtonClicked;
            await Navigation.PushAsync(usernameTakenPage);
        }

        private async void SelectNewUsername_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs args)
        {
            // Popping returns to the username creation page beneath, so the user can try another
            // name.
            await Navigation.PopAsync();
        }


        #endregion

        #region Obfuscation Code

        private string Obfuscate(string valueToObfuscate)
        {
            if (string.IsNullOrEmpty(valueToObfuscate))
            {
                return "";
            }

            bool isEmailAddress = false;
            // An "@" selects email masking; any other value is treated as a phone number.
            if (valueToObfuscate.Contains("@"))
            {
                isEmailAddress = true;
            }
            string result;
            if (isEmailAddress)
            {
                result = ObfuscateEmail(valueToObfuscate);
            }
            else
            {
                result = ObfuscateCell(valueToObfuscate);
            }
            return result;
        }

        private string ObfuscateEmail(string valueToObfuscate)
        {
            string firstPart = valueToObfuscate.Substring(0, 3);
            int location = valueToObfuscate.IndexOf("@");

            int asteriskStartCount = location - 3;
            string asteriskStartString = "";
            for (int i = 0; i < asteriskStartCount; i++)
            {
                asteriskStartString += "*";
            }
            string atString = valueToObfuscate.Substring(location, 5);

            int lastLocation = valueToObfuscate.LastIndexOf(".");
            int asteriskEndCount = lastLocation - (location + 5);
            string asteriskEndString = "";
            for (int i = 0; i < asteriskEndCount; i++)
            {
                asteriskEndString += "*";
            }

            string endOfString = valueToObfuscate.Substring(lastLocation, (valueToObfuscate.Length - lastLocation));
            return firstPart + asteriskStartString + atString + asteriskEndString + endOfString;
        }

        private string ObfuscateCell(string valueToObfuscate)
        {
            // Digits only, and at least 10 of them are needed: "555-123-4567" becomes "(555) *** -
            // 4567".
            string stripedString = Regex.Replace(valueToObfuscate, "[^0-9]", "");
            string firstPart = stripedString.Substring(0, 3);
            string lastPart = stripedString.Substring(6, 4);

            return ("(" + firstPart + ") *** - " + lastPart);
        }

        private string FormatCellNumber(string cellNumber)
        {
            if (string.IsNullOrEmpty(cellNumber))
            {
                return "";
            }

            string stripedString = Regex.Replace(cellNumber, "[^0-9]", "");
            string firstPart = stripedString.Substring(0, 3);
            string secondPart = stripedString.Substring(3, 3);
            string lastPart = stripedString.Substring(6, 4);

            return ("(" + firstPart + ") " + secondPart + " - " + lastPart);
        }

        #endregion


    }
}
