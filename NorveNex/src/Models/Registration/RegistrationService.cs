/*
 * Sends registration requests and turns their replies into results the UI can show. Lookup, code
 * request, code validation and password update all go through GetResponse. GetResponse hands the
 * request to ServiceRequestHandler.MakeServiceCall with a deserializer that reads the success flag
 * and display fields first, and it maps any failure or exception to the same generic error with an
 * OK button. Username validation and account creation call MakeServiceCall directly and return
 * their own result types. Requesting a code also clears a deep-link code held in a static field of
 * the code entry view.
 */
namespace NorveNex.Models.Registration
{
    using NorveNex.Framework;
    using NorveNex.Models.ServiceRequests;
    using NorveNex.Models.ServiceRequests.Security;
    using NorveNex.Models.ServiceRequests.ValidationCode;
    using NorveNex.UI.Registration.OnboardingWizard.WizardContentAreas;
    using Newtonsoft.Json;
    using Serilog;
    using System;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Mirrors the status and display fields of an AdvancedResponse without its data, so a reply
    /// can be sorted into success or failure before it is bound to a specific T.
    /// </summary>
    internal class IntermediateAdvancedResponse
    {
        public bool WasSuccessful { get; set; }

        public string DisplayErrorTitle { get; set; }

        public string DisplayErrorMessage { get; set; }

        public string CancelButtonText { get; set; }

        public string RetryButtonText { get; set; }

        public string MainMenuButtonText { get; set; }

        public int? WaitTimeSeconds { get; set; }
    }

    public class RegistrationService
    {
        private static async Task<AdvancedResponse<T>> GetResponse<T>(ServiceRequest request, CancellationToken token)
        {
            try
            {
                return await ServiceRequestHandler.MakeServiceCall(
                    request,
                    request,
                    null,
                    (exception, response, content) => GetDefaultErrorResponse<T>(exception, response, content),
                    token,
                    content =>
                    {
                        // Binds only the flag and display fields first, so a failed reply is never
                        // deserialized into the full generic shape.
                        var intermediateResponse = JsonConvert.DeserializeObject<IntermediateAdvancedResponse>(content);
                        if (intermediateResponse.WasSuccessful)
                        {
                            return JsonConvert.DeserializeObject<AdvancedResponse<T>>(content);
                        }
                        // On failure a new response is built that keeps only the server's error
                        // title, message, button texts and wait time.
                        return new AdvancedResponse<T>()
                        {
                            DisplayErrorTitle = intermediateResponse.DisplayErrorTitle,
                            DisplayErrorMessage = intermediateResponse.DisplayErrorMessage,
                            CancelButtonText = intermediateResponse.CancelButtonText,
                            RetryButtonText = intermediateResponse.RetryButtonText,
                            MainMenuButtonText = intermediateResponse.MainMenuButtonText,
                            WaitTimeSeconds = intermediateResponse.WaitTimeSeconds
                        };
                    });
            }
            catch (Exception ex)
            {
                // Any exception that reaches here is logged and replaced by the generic error, so
                // callers get a response object instead of an exception.
                Log.Error(ex, "Unexpected Exception in RegistrationService.cs");
                return new AdvancedResponse<T>
                {
                    CancelButtonText = AppResources.StandardButtons_Ok,
                    DisplayErrorTitle = AppResources.Service_GenericErrorTitle,
                    DisplayErrorMessage = AppResources.Service_GenericErrorMessage
                };

            }
        }

        /// <summary>
        /// Ignores the exception, HTTP response and content it is given and always returns the same
        /// generic error as the catch block.
        /// </summary>
        private static AdvancedResponse<T> GetDefaultErrorResponse<T>(Exception ex, HttpResponseMessage response, string content)
        {
            return new AdvancedResponse<T>
            {
                CancelButtonText = AppResources.StandardButtons_Ok,
                DisplayErrorTitle = AppResources.Service_GenericErrorTitle,
                DisplayErrorMessage = AppResources.Service_GenericErrorMessage
            };
        }

        public static async Task<AdvancedResponse<RegistrationLookupResponse>> RegistrationLookup(RegistrationLookupRequest request, CancellationToken token)
        {
            return await GetResponse<RegistrationLookupResponse>(request, token);
        }

        public static async Task<AdvancedResponse<ServiceResult>> RequestRegistrationCode(SendValidationCodeRequest request, CancellationToken token)
        {
            // Clears the static deep-link code before asking for a new code, so a value left by an
            // earlier deep link no longer sits in the entry view's field.
            RegistrationCodeEntryContentView.DeepLinkValidationCode = null;
            return await GetResponse<ServiceResult>(request, token);
        }

        public static async Task<AdvancedResponse<ServiceResult?>> ValidateCode(ValidateCodeRequest request, CancellationToken token)
        {
            return await GetResponse<ServiceResult?>(request, token);
        }

        /// <summary>
        /// Not routed through GetResponse, so exceptions are not caught here, and the result comes
        /// back as a ResultListWithData rather than an AdvancedResponse.
        /// </summary>
        public static async Task<ResultListWithData<RegUserResult>> ValidateUsername(UsernameValidationRequest request, CancellationToken token)
        {
            return await ServiceRequestHandler.MakeServiceCall<ResultListWithData<RegUserResult>>(request, request, null, null, token);
        }

        public static async Task<AdvancedResponse<ServiceResult>> UpdatePassword(UpdatePasswordRequest request, CancellationToken token)
        {
            return await GetResponse<ServiceResult>(request, token);
        }

        /// <summary>
        /// Also bypasses GetResponse and passes the response type's own DeserializeResponse as the
        /// deserializer.
        /// </summary>
        public static async Task<ResultWithDataResponse<AuthenticationResult>> CreateAccount(AccountCreateRequest request, CancellationToken token)
        {
            return await ServiceRequestHandler.MakeServiceCall(
               request,
               request,
               deserializer: ResultWithDataResponse<AuthenticationResult>.DeserializeResponse);
        }
    }
}
