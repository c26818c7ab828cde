/*
 * Drives the registration wizard as a chain of pushed pages: terms of use, name and date of birth,
 * cell number, lookup, optional pharmacy choice, SMS terms, patient creation, validation code
 * entry, and account creation. Each page's button handler copies its entered data into the shared
 * singleton's private properties and then shows the next page. Service calls run inside the
 * loading screen's cancellable task, hide it, and pass the response through HandleResponse, which
 * can divert to a wait-time page. GenerateActionHandler supplies the main-menu and retry behaviour
 * for those responses.
 */
using NorveNex.DependencyServices;
using NorveNex.Framework;
using NorveNex.Models;
using NorveNex.Models.Extensions;
using NorveNex.Models.GlobalID;
using NorveNex.Models.Registration;
using NorveNex.Models.Security.User;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.ServiceRequests.Security;
using NorveNex.ServiceRequests;
using NorveNex.ServiceRequests.Registration;
using NorveNex.ServiceRequests.Registration.ValidationCode;
using NorveNex.UI;
using NorveNex.UI.LegalDocumentUI;
using NorveNex.UI.Registration.WizardContentAreas;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.UIStandards;
using NorveNex.UI.Wizards;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using static NorveNex.UI.Wizards.BaseWizardPage;
using RegistrationSettings = NorveNex.ServiceRequests.Registration.RegistrationSettings;
using RegistrationLookupRequest = NorveNex.ServiceRequests.Registration.RegistrationLookupRequest;
using RegistrationService = NorveNex.ServiceRequests.Registration.RegistrationService;
using AccountCreateRequest = NorveNex.ServiceRequests.Registration.AccountCreateRequest;

namespace NorveNex.UI.Registration
{
    /// <summary>
    /// One instance carries the collected registration data across every page handler, so the order
    /// in which the pages fill its properties matters.
    /// </summary>
    public class RegistrationController
    {
		private static RegistrationController _registrationController;
		public static RegistrationController RegistrationControllerInstance
		{ 
			get
			{
				// Creates the instance on first access and again after
				// ResetRegistrationControllerInstance.
				return _registrationController ?? (_registrationController = new RegistrationController());
			}
			private set
			{ 
				_registrationController = value;
			}
		}
		
		/// <summary>
		/// Initialize sets this to true. It is cleared when the wizard is closed from the terms
		/// back button, after the account-created button and after the account-found button.
		/// </summary>
		public static bool InRegistrationFlow { get; set; }
		
		public RegistrationSettings Settings { get; private set; }

		/// <summary>
		/// These fill in as the wizard proceeds. The email comes from the session token in
		/// Initialize, the name and birth date from the name page, and the cell number from cell
		/// entry. The location, person and phone ID come from the lookup or the pharmacy choice,
		/// and the patient ID from patient creation.
		/// </summary>
		private string EmailAddress { get; set; }
		private string MaskedCellPhoneNumber { get; set; }
		private string ValidationPhoneNumberID { get; set; }
		private Guid? PioneerPersonId { get; set; }
		private Guid? LocationDei { get; set; }
		private string NorveNexPatientID { get; set; }
		private string FirstName { get; set; }
		private string LastName { get; set; }
        private DateTime? DateOfBirth { get; set; }
		private string CellPhoneNumber { get; set; }
		
		/// <summary>
		/// Drops the instance, so the next access starts with every collected value cleared.
		/// </summary>
		public static void ResetRegistrationControllerInstance()
		{
			RegistrationControllerInstance = null;
		}

		/// <summary>
		/// The terms page is pushed only when Initialize stored Settings. Cancellation, the
		/// wait-time path and an error response all leave it null, so the wizard does not start.
		/// </summary>
		public async Task ShowRegistration()
        {
            ILoadingScreen loadingScreen = DependencyService.Get<ILoadingScreen>();

			await loadingScreen.PerformCancellableTask(AppResources.LoadingMessage_RegistrationSettings, async token =>
            {
				await Initialize(token);
				if (Settings != null)
					await ShowTOUPromptPage();
			}, null);
		}

        private async Task Initialize(System.Threading.CancellationToken token)
        {
			InRegistrationFlow = true;

			AdvancedResponse<RegistrationSettings> result = await RegistrationSettings.GetSettings(token, null);
			// Returning here on cancellation skips HandleResponse and leaves Settings null.
			if (token.IsCancellationRequested)
			{
				return;
			}

			// HandleResponse returns true when the response went to the wait-time path. On retry,
			// the handler only asks LoginUtilities to deal with the wait-time page.
			bool waitTimeReturned = await result.HandleResponse(App.Current.MainPage, null, GenerateActionHandler<RegistrationSettings>(async () =>
			 {
				 await Models.Utility.LoginUtilities.didPopWaitTimeSecondsPage(null);
			 }));

			ILoadingScreen loadingScreen = DependencyService.Get<ILoadingScreen>();
			await loadingScreen.HideLoadingScreen();

			if (waitTimeReturned)
				return;

			if (!result.IsError)
            {
				Settings = result.Result;
			}

			// This email claim is later used for the lookup, the pharmacy page fallback, account
			// creation and the account-created message.
			EmailAddress = TokenManager.GetClaimFromToken(UserSession.GetSessionToken(), "email");
		}
			
		/// <summary>
		/// Accepting moves to the patient information explanation, and declining shows the declined
		/// page. The back button audits the close, clears InRegistrationFlow and pops the modal.
		/// </summary>
		private async Task ShowTOUPromptPage()
		{
			var touContentArea = new LegalDocumentModal(AppResources.BaseWizardPage_Title, LegalDocumentType.TermsOfUse, async typeId =>
			{
				await ShowPatientInformationExplanationPage();
				return null;
			}, async typeId =>
			{
				await ShowTOUDeclinedPage();
				return null;
			}, true, Settings.TermsOfUseHTML, null)
			{
				CustomBackButtonAction = async delegate
				{
					AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.WizardClosing);
					InRegistrationFlow = false;
					await App.Current.MainPage.Navigation.PopAsync();
				}
			};

			AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.WizardStarted);
			await App.Current.MainPage.Navigation.PushAsync(touContentArea);
		}

        private async Task ShowTOUDeclinedPage()
        {
            var touPage = new BaseWizardPage("DontAgreeToTermsOfUsePage", new ExplanationContentArea());
            touPage.ButtonClicked += TermsDeclined_ButtonClicked;
            await App.Current.MainPage.Navigation.PushAsync(touPage);
        }

		/// <summary>
		/// Pops only the declined page, which returns to the page beneath it.
		/// </summary>
		private async void TermsDeclined_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs args)
		{
			await App.Current.MainPage.Navigation.PopAsync();	
		}

		private async Task ShowPatientInformationExplanationPage()
		{
			var page = new BaseWizardPage("PatientInformationExplanationPage", new ExplanationContentArea());
			page.ButtonClicked += PatientInfoExplanation_ButtonClicked;
            await App.Current.MainPage.Navigation.PushAsync(page);
		}

		private async void PatientInfoExplanation_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs e)
		{
			await ShowPatientInfoPage();
		}

		private async Task ShowPatientInfoPage()
		{
			var patientInformationPage = new BaseWizardPage(view: new NameDOBEntryContentArea(Settings.FirstNameValidationRule, Settings.LastNameValidationRule, Settings.DateOfBirthValidationRule, Settings.MinimumUserAge));
			patientInformationPage.ButtonClicked += NameDOB_ButtonClicked;
            await App.Current.MainPage.Navigation.PushAsync(patientInformationPage);
		}

        /// <summary>
        /// The cast holds because this handler is attached only to the page built with
        /// NameDOBEntryContentArea.
        /// </summary>
        private async void NameDOB_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs e)
        {
            AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.BasicInfoSubmitted);
            NameDOBEntryContentArea nameDOBContent = (NameDOBEntryContentArea)e.ContentView;
            FirstName = nameDOBContent.FirstName;
            LastName = nameDOBContent.LastName;
            DateOfBirth = nameDOBContent.DateOfBirth;
            
            await ShowCellEntryExplanationPage();
        }

        private async Task ShowCellEntryExplanationPage()
        {
            var page = new BaseWizardPage("CellEntryExplanationPage_Email", new ExplanationContentArea());
            page.ButtonClicked += CellEntryExplanation_ButtonClicked;
            await App.Current.MainPage.Navigation.PushAsync(page);
        }

		private async void CellEntryExplanation_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs e)
		{
			await ShowCellEntry();
		}
		
		/// <summary>
		/// Prefills the number entered earlier, so a user sent back from the mismatch page sees it
		/// again. The key maps to null on the first visit.
		/// </summary>
		private async Task ShowCellEntry()
		{
			string prefillPhoneNumber = null;
			if (!string.IsNullOrEmpty(CellPhoneNumber))
			{
				prefillPhoneNumber = CellPhoneNumber;
			}

			IDictionary<string, string> prefillData = new Dictionary<string, string>() { {"CellPhoneNumber", prefillPhoneNumber } };

			var page = new BaseWizardPage(view: new CellEntryContentView(Settings.CellPhoneValidationRule, prefillData));
			page.ButtonClicked += CellEntry_ButtonClicked;
            await App.Current.MainPage.Navigation.PushAsync(page);
		}

        /// <summary>
        /// Clearing the mask makes later masks come from this new number instead of a number chosen
        /// earlier on the selection page.
        /// </summary>
        private async void CellEntry_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs e)
        {
            AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.ContactInfoSubmitted);
            CellEntryContentView cellEntry = (CellEntryContentView)e.ContentView;
            CellPhoneNumber = cellEntry.CellPhoneNumber;
            MaskedCellPhoneNumber = null;
			await LookupRegistration();
        }
		
		private async Task ShowInfoMismatchPage()
		{
			var page = new BaseWizardPage("InformationMismatchDescriptionExplanationPage", new ExplanationContentArea());
			page.ButtonClicked += InfoMismatchExplanation_ButtonClicked;
            await App.Current.MainPage.Navigation.PushAsync(page);
		}

		/// <summary>
		/// Unwinds the stack to the patient information explanation so name and birth date can be
		/// entered again.
		/// </summary>
		private void InfoMismatchExplanation_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs args)
		{
			ReturnToPreviousPage("PatientInformationExplanationPage");
		}

		#region Validation Code Selection Page		
		/// <summary>
		/// With two or more numbers the user picks one on the selection page. Zero, one or a null
		/// list goes to the critical mismatch page.
		/// </summary>
		private async Task ShowMultipleNumbersOrMismatchInfo(List<ValidationPhoneNumber> validationPhoneNumbers, Action<bool> updatedNumbers = null)
        {
            //if true send to what number should be used for validation code page
            if(validationPhoneNumbers?.Count > 1)
            {
                await ShowValidationCodeSelectionOptionsPage(validationPhoneNumbers, updatedNumbers);
            }
			else
			{
				await IncorrectPhoneOptionsPage();
			}
		}

		private async Task ShowValidationCodeSelectionOptionsPage(List<ValidationPhoneNumber> validationPhoneNumbers, Action<bool> updatedNumbers = null)
		{
			var page = new BaseWizardPage("ValidationCodeSelectionPage", new ValidationCodeSelectionOptions(validationPhoneNumbers, updatedNumbers));
			page.ButtonClicked += ValidationCodeSelectionNextButtonClicked;
			page.Button2Clicked += ValidationCodeSelectionIncorrectButtonClicked;
            await App.Current.MainPage.Navigation.PushAsync(page);
		}

		/// <summary>
		/// Accepts only when the content view reports a selected phone with a non-empty number and
		/// an ID. The number is stored both as CellPhoneNumber and as MaskedCellPhoneNumber, so it
		/// is shown exactly as listed. The action is invoked so the SMS explanation is rebuilt with
		/// it, and then this page is popped. Any other state shows an error alert.
		/// </summary>
		private async void ValidationCodeSelectionNextButtonClicked(object sender, BaseWizardPageButtonClickEventArgs args)
		{
			if(args.ContentView is ValidationCodeSelectionOptions validationCodeSelectionOptions && validationCodeSelectionOptions.PhoneNumberSelected == true && !string.IsNullOrEmpty(validationCodeSelectionOptions.PhoneNumber) && validationCodeSelectionOptions.PatientPhoneId.HasValue)
			{
				CellPhoneNumber = validationCodeSelectionOptions.PhoneNumber;
			    MaskedCellPhoneNumber = validationCodeSelectionOptions.PhoneNumber;
			    ValidationPhoneNumberID = validationCodeSelectionOptions.PatientPhoneId.ToString();

			    validationCodeSelectionOptions.NumbersUpdatedAction?.Invoke(false);
			    await App.Current.MainPage.Navigation.PopAsync();
		    }
			else
			{
				await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.ValidationCodeSelectionError, AppResources.Okay);
			}
		}

		private async void ValidationCodeSelectionIncorrectButtonClicked(object sender, BaseWizardPageButtonClickEventArgs args)
		{
			await IncorrectPhoneOptionsPage();
		}

		/// <summary>
		/// The button of this page only pops it.
		/// </summary>
		private async Task IncorrectPhoneOptionsPage()
		{
			var mismatchPage = new BaseWizardPage("InformationMismatchCriticalExplanationPage", new ExplanationContentArea());
			mismatchPage.ButtonClicked += InformationMismatchCriticalExplanationPage_ButtonClicked;
            await App.Current.MainPage.Navigation.PushAsync(mismatchPage);
		}
		#endregion			

		private async void InformationMismatchCriticalExplanationPage_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs args)
		{
			await App.Current.MainPage.Navigation.PopAsync();
		}

		private async Task ShowLocationSelectionPage(RegistrationLookupResponse response)
		{
			// Uses the email from the lookup response, falling back to the session email.
			var selectLocationContentArea = new FindMyPharmacyContentView(response?.LocationChoiceDetails, response?.EmailAddress ?? EmailAddress);
			var findMyPharmacyPage = new BaseWizardPage("FindMyPharmacyPage", selectLocationContentArea);
			selectLocationContentArea.PharmacySelected += LocationSelectionPage_PharmacySelected;
			findMyPharmacyPage.ButtonClicked += LocationSelectionPage_ButtonClicked;
            await App.Current.MainPage.Navigation.PushAsync(findMyPharmacyPage);
		}

		/// <summary>
		/// Follows the same steps as the UserFound lookup branch, but with the pharmacy the user
		/// tapped. It stores the location and person, matches the entered number against that
		/// location's list to get the phone ID, then shows the SMS terms.
		/// </summary>
		private async void LocationSelectionPage_PharmacySelected(object sender, FindMyPharmacyEventArgs e)
		{
            AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.PharmacySelected);
            LocationDei = e.LocationSelected?.LocationDEI;
            PioneerPersonId = e.LocationSelected?.PioneerPersonID;
            
			ValidationPhoneNumberID = MatchPhoneNumberWithList(CellPhoneNumber, e.LocationSelected?.ValidationPhoneNumbers)?.PatientPhoneID?.ToString();
            await ShowSmsTerms(e.LocationSelected?.ValidationPhoneNumbers);
		}

		private async void LocationSelectionPage_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs args)
		{
			await ShowInfoMismatchPage();
		}

		/// <summary>
		/// Sends the code before showing the entry page. SendRegistrationCode returns true only on
		/// the wait-time path, and in that case no entry page is pushed.
		/// </summary>
		private async Task ShowRegistrationCodeEntryScreen()
		{
		    if (!await SendRegistrationCode(ValidationPhoneNumberID))
		    {
			    // A selected number is used as is. Otherwise "5551234567" becomes "(555)
			    // ***-4567", which needs CellPhoneNumber to have at least 10 characters.
			    var maskedPhoneNumber = MaskedCellPhoneNumber ?? $"({CellPhoneNumber.Substring(0,3)}) ***-{CellPhoneNumber.Substring(6, 4)}";
			    var contentView = new RegistrationCodeEntryContentView(maskedPhoneNumber, Settings.ValidationCodeLength);
			    var page = new BaseWizardPage("RegistrationCodeEntryContentView", contentView);
			    page.ButtonClicked += (o, e) =>
			    {
				    ValidateCode_ButtonClicked((RegistrationCodeEntryContentView)e.ContentView);
			    };
			    page.Button2Clicked += SendValidationCode_ButtonClicked;
			    // Submits on its own once the text reaches the configured code length, or 8 when
			    // none is set. With length 6, the sixth character triggers validation without a
			    // button press.
			    contentView.ValidationCodeEntry.Entry.TextChanged += (sender, args) =>
			    {
				    int codeLength = Settings.ValidationCodeLength ?? 8;
				    if (args.NewTextValue.Length == codeLength)
				    {
					    ValidateCode_ButtonClicked(contentView);
				    }
			    };
                await App.Current.MainPage.Navigation.PushAsync(page);
            }
		}

		/// <summary>
		/// Applies the same length rule as the auto-submit. It sends Guid.Empty for a missing
		/// location or person. The entry is cleared on every outcome, including retry, so the user
		/// can type again. Only a non-error Success result audits success and goes on to
		/// CreateAccount.
		/// </summary>
		private async void ValidateCode_ButtonClicked(RegistrationCodeEntryContentView contentView)
		{
			var entryField = contentView?.ValidationCodeEntry?.Entry;
			if (entryField != null && entryField.Text?.Length == (Settings?.ValidationCodeLength ?? 8))
			{
				var registrationCode = entryField.Text;
				await DependencyService.Get<ILoadingScreen>().PerformCancellableTask(AppResources.LoadingMessage_CheckingValidationCode, async token =>
				{
					// The ID string came from Guid.ToString, so it parses back into the same Guid.
					ValidateCodeRequest validationRequest = new ValidateCodeRequest(LocationDei ?? Guid.Empty, PioneerPersonId ?? Guid.Empty, Settings?.SmsTerms?.SmsTermsID, registrationCode, ValidationPhoneNumberID == null ? (Guid?)null : new Guid(ValidationPhoneNumberID));
					AdvancedResponse<ServiceResult?> serviceResult = await RegistrationService.ValidateCode(validationRequest, token);
					await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

					bool waitTimeReturned = await serviceResult.HandleResponse(Application.Current.MainPage, null, GenerateActionHandler<ServiceResult?>(async () => {
                        await Models.Utility.LoginUtilities.didPopWaitTimeSecondsPage(null);
                        entryField.Text = "";
                    }),
					(result, advancedServiceResult) =>
					{
						//Reset the entry text box after the call is complete
						entryField.Text = "";
					});

					if (waitTimeReturned)
						return;

					if (!serviceResult.IsError && serviceResult.Result == ServiceResult.Success)
					{
                        AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.ValidationCodeSuccess);
                        entryField.Text = "";
						await CreateAccount();
					}
					else
					{
                        entryField.Text = "";
                    }
				});
			}
			else
			{
				await Application.Current.MainPage.DisplayAlert(AppResources.WizardValidationOutput_DefaultErrorTitle, AppResources.ValidationCodeSelectionPage_ValidationCodeTooShortErrorMessage, AppResources.StandardButtons_Ok);
			}
		}

		#region Send Validation Code
		private async void SendValidationCode_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs args)
		{
			await SendRegistrationCode(ValidationPhoneNumberID);
		}

		/// <summary>
		/// An empty ID is only logged, and the request is still sent. The result is the
		/// waitTimeReturned flag captured by the closure and read after the task finishes. On
		/// retry, the code is sent again only when the wait-time page was not popped.
		/// </summary>
		public async Task<bool> SendRegistrationCode(string phoneNumberID)
		{
			if (string.IsNullOrEmpty(phoneNumberID))
			{
				Serilog.Log.Information("Phone Number ID is null before sending validation code. Details: {@Details}", new { Date = DateTime.Now.ToString("MM/dd/yyyy HH:mm tt") });
			}

		    bool waitTimeReturned = false;
			await DependencyService.Get<ILoadingScreen>().PerformCancellableTask(AppResources.LoadingMessage_SendingRegistrationCode, async token =>
			{
				SendValidationCodeRequest request = new SendValidationCodeRequest(LocationDei ?? Guid.Empty, PioneerPersonId ?? Guid.Empty, Settings?.SmsTerms?.SmsTermsID, phoneNumberID);
				AdvancedResponse<ServiceResult> response = await RegistrationService.RequestRegistrationCode(request, token);

				// Audited after the request returns, whatever its result.
				AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.RegistrationCodeSent);
				await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

				waitTimeReturned = await response.HandleResponse(App.Current.MainPage, null, GenerateActionHandler<ServiceResult>(async () => {
                    if (!await Models.Utility.LoginUtilities.didPopWaitTimeSecondsPage(null))
                    {
                        await SendRegistrationCode(phoneNumberID);
                    }
                }));
			});

            return waitTimeReturned;
		}
		#endregion

		/// <summary>
		/// The explanation masks the entered number, such as "(555) ***-4567". The first button
		/// walks through the SMS terms. The second button leads to number selection or the mismatch
		/// page and passes an action that rebuilds this page's content with MaskedCellPhoneNumber
		/// after a selection.
		/// </summary>
		private async Task ShowSmsTerms(List<ValidationPhoneNumber> validationPhoneNumbers)
        {
			var smsExplanation = new BaseWizardPage("SMSAcceptanceExplanationPage", new ExplanationContentArea(new Dictionary<string, string>() { { "#MASKEDPHONENUMBER#", $"({CellPhoneNumber.Substring(0, 3)}) ***-{CellPhoneNumber.Substring(6, 4)}" } }));

			Action<bool> numbersUpdatedAction = (bool numberNeedsMasked) =>
			{
				smsExplanation.SetupContentArea(new ExplanationContentArea(new Dictionary<string, string>() { { "#MASKEDPHONENUMBER#", MaskedCellPhoneNumber } }), "SMSAcceptanceExplanationPage");
			};

			smsExplanation.ButtonClicked += async (sender, args) => { await SmsExplanation_ButtonClicked(sender, args); };
			smsExplanation.Button2Clicked += async (sender, args) => { await ShowMultipleNumbersOrMismatchInfo(validationPhoneNumbers, numbersUpdatedAction); };
			smsExplanation.Button2ArrowColor = ColorConstants.RedButtonArrows;
            await App.Current.MainPage.Navigation.PushAsync(smsExplanation);
		}

		/// <summary>
		/// Pages through the SMS legal texts using the Token of the page that was clicked. The
		/// explanation page has no int Token, so it yields page 1. Terms page n carries Token n, so
		/// its click yields n+1. With two texts: explanation gives 1, text 1 gives 2, and text 2
		/// gives 3, which is past the count, so patient creation starts.
		/// </summary>
		private async Task SmsExplanation_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs args)
		{
			/* 
			 * sms explanation is on the same page as incorrect phone number
			 * this takes you from explanation to terms
			 * and if already accepted, send code and go to next page
			 */

			int page = 1;
			if (args.Page?.Token != null)
			{
				if (args.Page?.Token is int i)
				{
					page = i + 1;
				}
			}
            // If Settings is null, the lifted comparison is false and patient creation starts
            // directly.
            if (page <= Settings?.SmsTerms.LegalLanguage.Count())
			{
				var termsPage = new BaseWizardPage("SMSAcceptancePage", new ExplanationContentArea()
				{
					ContentText = Settings?.SmsTerms.LegalLanguage.ToList()[(page - 1)],
                    ImageVisible = false
				});

                var explanationContentArea = (ExplanationContentArea)termsPage.ContentArea;
                
				// Fills the #PhoneNumber# placeholder, preferring a number picked on the selection
				// page over the masked form of the entered number.
				if (!string.IsNullOrEmpty(CellPhoneNumber) && explanationContentArea.ContentText.Contains("#PhoneNumber#"))
				{
					var maskedPhoneNumber = !string.IsNullOrEmpty(MaskedCellPhoneNumber) ? $"{MaskedCellPhoneNumber}" : $"({CellPhoneNumber.Substring(0, 3)}) ***-{CellPhoneNumber.Substring(6, 4)}";
					explanationContentArea.ContentText = explanationContentArea.ContentText.Replace("#PhoneNumber#", maskedPhoneNumber);
				}

				// Storing the index here is how the next click knows which text comes after.
				termsPage.Token = page;
				termsPage.ButtonClicked += async (sender2, args2) =>
				{
					await SmsExplanation_ButtonClicked(sender2, args2);
				};
				termsPage.ButtonText = AppResources.BaseWizardPage_AcceptText;
				termsPage.Button2BackgroudColor = ColorConstants.RedButtonBackground;
                termsPage.Button2ArrowColor = ColorConstants.RedButtonArrows;
				termsPage.Button2Clicked += SMSTermsDeclined_ButtonClicked;
				await App.Current.MainPage.Navigation.PushAsync(termsPage);
			}
			else
			{
				await CreateNorveNexPatient();
			}
		}

		/// <summary>
		/// The declined page's button pops only that page, returning to the terms text beneath it.
		/// </summary>
		private static async void SMSTermsDeclined_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs args)
        {
            AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.SmsTermsDeclined);
            var smsTermsPage = new BaseWizardPage("DontAgreeToSMSTermsPage", new ExplanationContentArea());
			smsTermsPage.ButtonClicked += (sender2, args2) => App.Current.MainPage.Navigation.PopAsync();
			await App.Current.MainPage.Navigation.PushAsync(smsTermsPage);
		}

		/// <summary>
		/// The email fills the #IDENTIFIER# placeholder in the success message.
		/// </summary>
		private async Task ShowAccountCreated()
		{
			var page = new BaseWizardPage("AccountCreatedMessagePage_Email", new ExplanationContentArea(new Dictionary<string, string>() { { "#IDENTIFIER#", EmailAddress } } ), false);
			page.ButtonClicked += AccountCreated_ButtonClicked;
            await App.Current.MainPage.Navigation.PushAsync(page);
		}

		/// <summary>
		/// Leaves the registration flow and hands off to PIN setup while account data downloads.
		/// </summary>
		private async void AccountCreated_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs args)
		{
            AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.WizardSuccess);
			InRegistrationFlow = false;
			await Models.Utility.LoginUtilities.SettingsPinCreation(AppResources.LoadingMessage_DownloadingAccountInfo);
		}

		private async Task ShowAccountFound(string accountIdentifier)
		{
			var page = new BaseWizardPage("AccountFound", new AccountFound(accountIdentifier), false);
			page.ButtonClicked += AccountFound_ButtonClicked;
			await App.Current.MainPage.Navigation.PushAsync(page);
		}

		/// <summary>
		/// An existing account ends registration with a logout to the main menu.
		/// </summary>
		private async void AccountFound_ButtonClicked(object sender, BaseWizardPageButtonClickEventArgs args)
		{
			InRegistrationFlow = false;
			await AccountManager.Logout("AccountFound_ButtonClicked", LogoutNavigateToPage.MainMenu);
		}

		#region Web Service Calls

		/// <summary>
		/// Resets RegistrationCodeHasBeenSent and sends the lookup with any location and person
		/// already known. A missing birth date is sent as default(DateTime). On retry, the lookup
		/// is repeated unless the wait-time page pops back to the patient information explanation.
		/// A null result does nothing, and each response type leads to its own page.
		/// </summary>
		private async Task LookupRegistration()
		{
			Models.Utility.LoginUtilities.RegistrationCodeHasBeenSent = false;

			//Network calls
			await DependencyService.Get<ILoadingScreen>().PerformCancellableTask(AppResources.LoadingMessage_ValidatingInformation, async token =>
			{
				AdvancedResponse<RegistrationLookupResponse> lookupResult = await RegistrationService.RegistrationLookup(new RegistrationLookupRequest(FirstName, LastName, DateOfBirth ?? default(DateTime), CellPhoneNumber, EmailAddress, LocationDei, PioneerPersonId), token);

				await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

				bool waitTimeReturned = await lookupResult.HandleResponse(App.Current.MainPage, null, GenerateActionHandler<RegistrationLookupResponse>(async () => {
                    if (!await Models.Utility.LoginUtilities.didPopWaitTimeSecondsPage(App.Current.MainPage.Navigation.NavigationStack.ToList().FirstOrDefault(p => (p as BaseWizardPage)?.ResourceTypeName == "PatientInformationExplanationPage")))
                    {
					    await LookupRegistration();
                    }
				}));

				if (waitTimeReturned)
					return;

				RegistrationLookupResponse response = lookupResult.Result;
				if (response == null)
					return;
				switch (response.ResponseType)
				{
					case RegistrationLookupResponseType.UserFound:
						AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.NewUser);
						// Takes the location, person and phone list from the first location
						// choice, then matches the entered number against that list to get the
						// phone ID.
						LocationDei = lookupResult?.Result?.LocationChoiceDetails?.First()?.LocationDEI;
						PioneerPersonId = lookupResult?.Result?.LocationChoiceDetails?.First()?.PioneerPersonID;

						ValidationPhoneNumber numberFound = MatchPhoneNumberWithList(CellPhoneNumber, lookupResult?.Result?.LocationChoiceDetails?.First()?.ValidationPhoneNumbers);
						ValidationPhoneNumberID = numberFound?.PatientPhoneID?.ToString();

						await ShowSmsTerms(lookupResult?.Result?.LocationChoiceDetails?.First()?.ValidationPhoneNumbers);
						break;
					case RegistrationLookupResponseType.UserNeedsToSelectLocation:
						AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.NewUser);
						AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.MultipleLocationsFound);
						await ShowLocationSelectionPage(response);
						break;
					case RegistrationLookupResponseType.AccountAlreadyExists:
						AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.AccountFound);
						await ShowAccountFound(lookupResult?.Result?.EmailAddress);
						break;
					default:
						AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.UserNotFound);
						await ShowInfoMismatchPage();
						break;
				}
			});
		}

		/// <summary>
		/// Success needs both no error and a non-empty patient ID. Then the ID is stored and the
		/// code entry starts. Otherwise the alert shows the server message, or a missing-ID
		/// message, on the main thread.
		/// </summary>
		private async Task CreateNorveNexPatient()
		{
			await DependencyService.Get<ILoadingScreen>().PerformCancellableTask(AppResources.LoadingMessage_CreatingPatient, async token => {
				CreateNorveNexPatientResponse response = await CreateNorveNexPatientRequest.SendCreateNorveNexPatient(PioneerPersonId?.ToString(), LocationDei?.ToString(), FirstName, LastName, DateOfBirth ?? default, ValidationPhoneNumberID, token);
				await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
				if (!response.IsError && !string.IsNullOrEmpty(response.NorveNexPatientID))
				{
					NorveNexPatientID = response.NorveNexPatientID;
					await ShowRegistrationCodeEntryScreen();
				}
				else
				{
					Device.BeginInvokeOnMainThread(async () => {
						await Application.Current.MainPage.DisplayAlert(AppResources.AdvancedResponse_DefaultErrorTitle, !string.IsNullOrEmpty(response.ErrorMessage) ? response.ErrorMessage : AppResources.CreateNorveNexPatient_MissingIDError, AppResources.StandardButtons_Ok);
					});
				}
			});
		}

		/// <summary>
		/// Sends the lowercased email with the patient ID. On success it processes the login,
		/// accepts the terms of use, removes cached registration data and then shows the
		/// account-created page.
		/// </summary>
		private async Task CreateAccount()
		{
			await DependencyService.Get<ILoadingScreen>().PerformCancellableTask(AppResources.LoadingMessage_FinalizingAccount, async token =>
			{
				BaseResponse response = await AccountCreateRequest.SendCreateAccount(EmailAddress?.ToLower(), NorveNexPatientID, token);
				await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
				if (!response.IsError)
				{
					await LoginMain.LoginController.ProcessLoginResult(null, false, true);
					Models.ServiceRequests.Security.TermsOfUseRequest.AcceptTermsOfUseRequest(Settings.TermsOfUseID, true);
					RealmManager.RemoveAll<RegistrationCache>(false);
					await ShowAccountCreated();
				}
				else
				{
					Device.BeginInvokeOnMainThread(async () => {
						await Application.Current.MainPage.DisplayAlert(AppResources.AdvancedResponse_DefaultErrorTitle, !string.IsNullOrEmpty(response.ErrorMessage) ? response.ErrorMessage : AppResources.AdvancedResponse_DefaultErrorMessage, AppResources.StandardButtons_Ok);
					});
				}
			});
		}
		#endregion

		/// <summary>
		/// Removes the page just below the top until that position holds the named wizard page,
		/// then pops the top, landing on the named page. For example, a stack ending in
		/// PatientInformationExplanation, NameDOB, CellExplanation, CellEntry, Mismatch loses
		/// CellEntry, CellExplanation and NameDOB, and then Mismatch is popped.
		/// </summary>
		private void ReturnToPreviousPage(string resourceTypeName)
		{
			var navigation = Xamarin.Forms.Application.Current.MainPage.Navigation;
			bool pageRemoved = false;
			while (pageRemoved == false)
			{
				if (navigation.NavigationStack.ElementAt(navigation.NavigationStack.Count - 2) is BaseWizardPage basePage)
				{
					if (basePage.ResourceTypeName == resourceTypeName) 
					{
						pageRemoved = true;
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

		#region Static Methods
		/// <summary>
		/// The handler reacts to two action types. MainMenu pops to the root page, and Retry starts
		/// retryLogic without awaiting it. Any other action type does nothing.
		/// </summary>
		public static Action<T, AdvancedResponse<T>, ActionType> GenerateActionHandler<T>(Func<Task> retryLogic)
		{
			return ((settings, response, actionType) =>
			{
				if (actionType == ActionType.MainMenu)
				{
					Application.Current.MainPage.Navigation.PopToRootAsync();
				}
				else if (actionType == ActionType.Retry)
				{
					retryLogic?.Invoke();
				}
			});
		}

		/// <summary>
		/// Matches a 10-digit entered number against 7-digit list numbers (area code plus last four
		/// digits). "(555) 123-4567" strips to "5551234567", giving "555" and "4567". A list number
		/// "555-4567" strips to "5554567", giving the same parts, so it matches. Entered numbers
		/// that are not 10 digits, list entries that are not 7 digits and a null list all return
		/// null.
		/// </summary>
		public static ValidationPhoneNumber MatchPhoneNumberWithList(string phoneNumber, List<ValidationPhoneNumber> numbersList)
		{
			if (numbersList != null)
			{
				foreach (ValidationPhoneNumber numberToCompare in numbersList)
				{
					string masterCompareNumber = numberToCompare?.PhoneNumber?.StripNonNumericCharacters();
					string verifyingNumber = phoneNumber?.StripNonNumericCharacters();

					string areaCode = null;
					string last4 = null;
					if (verifyingNumber?.ToCharArray()?.Count() == 10)
					{
						areaCode = verifyingNumber.Substring(0, 3);
						last4 = verifyingNumber.Substring(6, 4);
					}

					//master number needs to have at least AREACODE and LAST_4 found
					if (masterCompareNumber?.ToCharArray()?.Count() == 7 && !string.IsNullOrEmpty(areaCode) && !string.IsNullOrEmpty(last4))
					{
						var areaCode2 = masterCompareNumber.Substring(0, 3);
						var last4_2 = masterCompareNumber.Substring(3, 4);
						if (areaCode2 == areaCode && last4_2 == last4)
						{
							return numberToCompare;
						}
					}
				}
			}
			return null;
		}
		#endregion
    }
}
