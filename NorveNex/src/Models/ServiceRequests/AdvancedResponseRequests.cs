/*
 * AdvancedResponse<T> wraps a service result with display texts, an optional wait time and a list
 * of result details, and it judges success from the display message and those details.
 * HandleResponse takes one of three paths: it invokes the success callback, it pushes a countdown
 * wizard page when a wait time is set, or it shows an alert whose buttons lead to the retry,
 * main-menu or error callbacks. Setting ErrorTextAdditional appends an Error detail to the list.
 * AdvancedResponseServiceTestRequest builds a GET request to a test endpoint chosen by an integer
 * type.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using NorveNex.Framework;
using NorveNex.Models.RestServices;
using NorveNex.UI.Wizards;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.Generic;
using NorveNex.Models.Headers;

namespace NorveNex.Models.ServiceRequests
{   
	public class AdvancedResponse<T> : BaseResponse
	{
		/// <summary>
		/// Returns each detail's Result cast to int, in list order, and returns null rather than an
		/// empty array when there are no details.
		/// </summary>
		public override int[] ErrorCodes
        {
            get
            {
	            if(ServiceResultDetails?.Any() == true)
	                return ServiceResultDetails.Select(s => (int) s.Result).ToArray();

                return null;
            }
        }

		public override string ErrorTextAdditional 
		{ 
			get 
			{ 
				return base.ErrorTextAdditional;
			}
			set 
			{ 
				base.ErrorTextAdditional = value;

                // An existing List is reused, so the new entry is added in place; any other
                // sequence is copied, and a null one starts a new list. The property is then
                // reassigned so that the appended detail shows through ServiceResultDetails.
                var results = ServiceResultDetails is List<ServiceResultDetail> l ? l : (ServiceResultDetails == null ? new List<ServiceResultDetail>() : ServiceResultDetails.ToList());
                results.Add(new ServiceResultDetail(ServiceResult.Error, value, null));
                ServiceResultDetails = results;
            }
		}

		/// <summary>
		/// This is the inverse of IsSuccessful, so it depends on the display message and the detail
		/// list, not on base class state.
		/// </summary>
		public override bool IsError
		{
			get { return !IsSuccessful; }
		}

		//Title Displayed when an error has occurred
		public string DisplayErrorTitle { get; set; }

		//Error Message displayed when an error has occurred
		public string DisplayErrorMessage { get; set; }

        //Cancel button text
        public string CancelButtonText { get; set; }

        //Retry button text
        public string RetryButtonText { get; set; }

        //Main menu button text
        public string MainMenuButtonText { get; set; }

		//Time in seconds the user will need to wait to try the operation again
        public int? WaitTimeSeconds { get; set; }

        //Service Detailed Error Data
        public IEnumerable<ServiceResultDetail> ServiceResultDetails { get; set; }

        //Service Result
        public bool IsSuccessful
        {
            // A non-empty DisplayErrorMessage means failure whatever the details say; otherwise a
            // single detail with Succeeded false is enough to fail, and a null or empty list
            // counts as success.
            get
            {
                if (!string.IsNullOrEmpty(DisplayErrorMessage))
                    return false;

                if (ServiceResultDetails != null)
                    foreach (var detail in ServiceResultDetails)
                        if (!detail.Succeeded)
                            return false;

                return true;
            }
        }

		public T Result { get; set; }

        /// <summary>
        /// Passes null for onSuccess, so callers of this overload get no callback on the success
        /// path.
        /// </summary>
        public Task<bool> HandleResponse(Page page, Action<T, AdvancedResponse<T>, ActionType> completion, Action<T, AdvancedResponse<T>> failureCompletion = null)
            => HandleResponse(page, null, completion, failureCompletion);

        /// <summary>
        /// Returns false only on the direct success path, and true whenever a wait page or an alert
        /// was shown.
        /// </summary>
        public async Task<bool> HandleResponse(Page page, Action<T, AdvancedResponse<T>> onSuccess = null, Action<T, AdvancedResponse<T>, ActionType> onAction = null, Action<T, AdvancedResponse<T>> onError = null)
        {
            // WaitTimeSeconds?.ToString() is null when there is no wait time, so a successful
            // response that carries a wait time still goes to the countdown page.
            if (!IsError && string.IsNullOrEmpty(WaitTimeSeconds?.ToString()))
            {
                onSuccess?.Invoke(Result, this);
                return false;
            }
            // ToString on a null int? gives an empty string, so this branch runs exactly when
            // WaitTimeSeconds has a value, which the .Value below relies on.
            if (!string.IsNullOrEmpty(WaitTimeSeconds.ToString()))
            {
                var parameters = new Dictionary<string, string>();
                if (!string.IsNullOrEmpty(DisplayErrorMessage))
                    parameters.Add(nameof(DisplayErrorMessage), DisplayErrorMessage);
                if (!string.IsNullOrEmpty(DisplayErrorTitle))
                    parameters.Add(nameof(DisplayErrorTitle), DisplayErrorTitle);
                var patientInfoExplanation = new BaseWizardPage(nameof(InformationMismatchTimeoutPage), new CountDownTimerContentArea(WaitTimeSeconds.Value, parameters))
                {
                    ContentArea = { VerticalOptions = LayoutOptions.StartAndExpand }
                };

                if (!string.IsNullOrEmpty(MainMenuButtonText))
                    patientInfoExplanation.Button2Text = MainMenuButtonText;
                // The retry text only fills an empty label, so any label the page already has is
                // kept.
                if (!string.IsNullOrEmpty(RetryButtonText) && string.IsNullOrWhiteSpace(patientInfoExplanation.ButtonText))
                    patientInfoExplanation.ButtonText = RetryButtonText;
                //retry button
                patientInfoExplanation.ButtonClicked += async (sender, e) =>
                {
                    // Retry acts only once the countdown has finished; before that the user sees a
                    // wait alert. Without onAction, a retry logs the user out.
                    if (((CountDownTimerContentArea)patientInfoExplanation.ContentArea).WaitTimeElapsed)
                    {
                        AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.TimeoutRetry);
                        onAction?.Invoke(Result, this, ActionType.Retry);
                        if (onAction == null)
                            await AccountManager.Logout(nameof(HandleResponse));
                    }
                    else
                        await Application.Current.MainPage.DisplayAlert(AppResources.ResourceManager.GetString("InformationMismatchTimeoutPage_WaitTitle"), AppResources.ResourceManager.GetString("InformationMismatchTimeoutPage_WaitMessage"), AppResources.ResourceManager.GetString("StandardButtons_Ok"));
                };

                //Abandon Onboarding
                patientInfoExplanation.Button2Clicked += async (sender, e) =>
                {
                    // Abandoning records two audit events. A logged-out user is logged out at
                    // once; a logged-in user is logged out only after confirming the prompt.
                    // Logout is not awaited here.
                    AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.TimeoutAbandoned);
                    AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.WizardClosing);
                    if (AccountManager.UserIsLoggedIn)
                    {
                        if (await Application.Current.MainPage.DisplayAlert(null, AppResources.InformationMismatchTimeoutPage_LogoutPromptText, AppResources.Client_Yes, AppResources.Client_No))
                            AccountManager.Logout(nameof(HandleResponse));
                    }
                    else
                        AccountManager.Logout(nameof(HandleResponse));
                };

                AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.UserInputTimeout);
                // Uses the app's main page navigation rather than the page argument.
                await Application.Current.MainPage.Navigation.PushAsync(patientInfoExplanation);
            }
            else
            {
                // Only null values fall back, so an empty title or message is shown as it is. The
                // message tries DisplayErrorMessage first, then the base ErrorMessage, then the
                // resource default.
                var title = DisplayErrorTitle ?? AppResources.AdvancedResponse_DefaultErrorTitle;
                var message = DisplayErrorMessage ?? ErrorMessage ?? AppResources.AdvancedResponse_DefaultErrorMessage;
                var cancel = CancelButtonText ?? AppResources.StandardButtons_Ok;

                // Retry takes precedence when both button texts are set. Accepting invokes
                // onAction with the matching ActionType; cancelling invokes onError.
                if (!string.IsNullOrWhiteSpace(RetryButtonText))
                {
                    if (await page.DisplayAlert(title, message, RetryButtonText, cancel))
                        onAction?.Invoke(Result, this, ActionType.Retry);
                    else
                        onError?.Invoke(Result, this);
                }
                else if (!string.IsNullOrWhiteSpace(MainMenuButtonText))
                {
                    if (await page.DisplayAlert(title, message, MainMenuButtonText, cancel))
                        onAction?.Invoke(Result, this, ActionType.MainMenu);
                    else
                        onError?.Invoke(Result, this);
                }
                else
                {
                    // The single-button alert is marshalled to the main thread when needed, and
                    // onError runs only after the alert is dismissed.
                    if (MainThread.IsMainThread)
                        await page.DisplayAlert(title, message, cancel);
                    else
                        await MainThread.InvokeOnMainThreadAsync(async () => await page.DisplayAlert(title, message, cancel));

                    onError?.Invoke(Result, this);
                }
            }
            return true;
		}
	}

    public class AdvancedResponseServiceTestRequest : ServiceRequest
    {
        /// <summary>
        /// The type goes into the query string. The URL and headers are fixed at construction from
        /// a new ServicesNorveNex instance.
        /// </summary>
        public AdvancedResponseServiceTestRequest(int type)
        {
            Type = type;
            var services = new ServicesNorveNex();
            _url = $"{ServicesNorveNex.BaseUrl}/Test/AdvancedMobileResponse?type={Type}";
            _headers = services.Headers;
        }

        public int Type { get; private set; }
        private string _url;
        public override string Url => _url;
        public override string LogFriendlyUrl => Url;
        public override HttpMethod Method => HttpMethod.Get;
        private Dictionary<string, string> _headers = new Dictionary<string, string>();
        public override Dictionary<string, string> Headers => _headers;
    }
}
