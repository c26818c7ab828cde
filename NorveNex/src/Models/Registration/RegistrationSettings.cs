/*
 * Carries the registration rules from the server: a validation rule per field, terms of use, SMS
 * terms, password wording and rules, and age and code-length limits. GetSettings fetches them
 * through ServiceRequestHandler with a RegistrationSettingsRequest built from the optional SMS
 * phone. When the call's error handler runs, or an exception escapes the await, the caller gets an
 * AdvancedResponse holding only generic error title, message and an Ok button.
 */
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.ServiceRequests.Registration;
using NorveNex.Models.Settings;
using NorveNex.Models.Validation;
using Serilog;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace NorveNex.Models.Registration
{
    public class RegistrationSettings : BaseResponse
    {
        public ValidationRule FirstNameValidationRule { get; set; }
        public ValidationRule LastNameValidationRule { get; set; }
        public ValidationRule DateOfBirthValidationRule { get; set; }
        public ValidationRule CellPhoneValidationRule { get; set; }
        public ValidationRule EmailValidationRule { get; set; }
        public ValidationRule UsernameValidationRule { get; set; }
        public ValidationRule PasswordValidationRule { get; set; }
        public int TermsOfUseID { get; set; }
        public string TermsOfUseHTML { get; set; }
        public string RegistrationCodeAlphabet { get; set; }
        public SmsTerms SmsTerms { get; set; }
        public string PasswordRequirementString { get; set; }
        public PasswordContainsUsernameRule PasswordCannotContainUsername { get; set; }
        /// <summary>
        /// Nullable, so null means no value was set.
        /// </summary>
        public int? MinimumUserAge { get; set; }
        public int? ValidationCodeLength { get; set; }

        /// <summary>
        /// CanContain is 1, so the next two members are 2 and 3; a default value of 0 matches no
        /// member.
        /// </summary>
        public enum PasswordContainsUsernameRule
        {
            CanContain = 1,
            CannotContainAnyCasedUsername,
            CannotContainSameCasedUsername
        }

        public static async Task<AdvancedResponse<RegistrationSettings>> GetSettings(CancellationToken token = default, string smsPhone = null)
        {
            try
            {
                // The lambda ignores its exception, response and content arguments and always
                // yields the same generic error response.
                return await ServiceRequestHandler.MakeServiceCall<AdvancedResponse<RegistrationSettings>>(new RegistrationSettingsRequest(smsPhone), (exception, response, content) =>
                {
                    return new AdvancedResponse<RegistrationSettings>
                    {
                        CancelButtonText = AppResources.StandardButtons_Ok,
                        DisplayErrorTitle = AppResources.Service_GenericErrorTitle,
                        DisplayErrorMessage = AppResources.Service_GenericErrorMessage
                    };
                }, token);
            }
            catch (System.Exception e)
            {
                // Logs the exception, then builds the same generic error response the lambda
                // returns, so callers see one error shape either way.
                Log.Error(e, "Unexpected exception in RegistrationSettings.cs");

                //return a generic response
                AdvancedResponse<RegistrationSettings> invalidResponse = new AdvancedResponse<RegistrationSettings>
                {
                    CancelButtonText = AppResources.StandardButtons_Ok,
                    DisplayErrorTitle = AppResources.Service_GenericErrorTitle,
                    DisplayErrorMessage = AppResources.Service_GenericErrorMessage
                };

                return invalidResponse;
            }
        }
    }
}
