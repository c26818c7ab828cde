/*
 * Carries the registration rules and terms the service returns, such as validation rules,
 * terms-of-use text, SMS terms, minimum age and code length. It also holds the static GetSettings
 * that fetches them. GetSettings wraps the call so that errors and exceptions come back as generic
 * AdvancedResponse messages.
 */
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Headers;
using System.Net.Http;
using NorveNex.Models.Validation;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using System;
using Serilog;
using NorveNex.Models.ServiceRequests.Registration;
using NorveNex.Framework;
using NorveNex.ServiceRequests.Legal;

namespace NorveNex.ServiceRequests.Registration
{
	public class RegistrationSettings : BaseResponse
	{
		public ValidationRule FirstNameValidationRule { get; set; }
		public ValidationRule LastNameValidationRule { get; set; }
		public ValidationRule DateOfBirthValidationRule { get; set; }
		public ValidationRule CellPhoneValidationRule { get; set; }

		public int TermsOfUseID { get; set; }
		public string TermsOfUseHTML { get; set; }
		public SmsTerms SmsTerms { get; set; }
		/// <summary>
		/// MinimumUserAge and ValidationCodeLength are nullable, so a missing value stays null.
		/// </summary>
		public int? MinimumUserAge { get; set; }
		public int? ValidationCodeLength { get; set; }

		public static async Task<AdvancedResponse<RegistrationSettings>> GetSettings(CancellationToken token, string smsPhone = null)
		{
			try
			{
				// This overload gets no body argument. smsPhone is passed to
				// RegistrationSettingsRequest and may be null.
				var advancedResponse = await ServiceRequestHandler.MakeServiceCall<AdvancedResponse<RegistrationSettings>>(
				new RegistrationSettingsRequest(smsPhone), (Exception exception, HttpResponseMessage response, string content) =>
				{
					return new AdvancedResponse<RegistrationSettings>
					{
						CancelButtonText = AppResources.StandardButtons_Ok,
						DisplayErrorTitle = AppResources.Service_GenericErrorTitle,
						DisplayErrorMessage = AppResources.Service_GenericErrorMessage
					};
				}, token);

				if (advancedResponse.IsSuccessful)
				{
					var result = advancedResponse.Result;
				}

				return advancedResponse;
			}
			catch (Exception e)
			{
				// Logs the exception and returns the same generic error that the callback returns.
				Log.Error(e, "Unexpected exception in RegistrationSettings.cs");
				return new AdvancedResponse<RegistrationSettings>
				{
					CancelButtonText = AppResources.StandardButtons_Ok,
					DisplayErrorTitle = AppResources.Service_GenericErrorTitle,
					DisplayErrorMessage = AppResources.Service_GenericErrorMessage
				};
			}
		}
	}
}
