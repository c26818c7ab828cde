/*
 * Sends registration requests and turns every outcome into an AdvancedResponse<T>. GetResponse
 * passes the request object itself as the body argument, supplies an error callback and a content
 * parser, and catches anything the call throws. The three public methods differ only in the
 * request type and in T.
 */
using NorveNex.Models.ServiceRequests.Registration;
using NorveNex.Models.Headers;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Registration;
using Serilog;
using NorveNex.Models.Validation;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System;
using Newtonsoft.Json;
using NorveNex.ServiceRequests.Registration.ValidationCode;
using NorveNex.Framework;

namespace NorveNex.ServiceRequests.Registration
{
	/// <summary>
	/// This mirrors the display fields of AdvancedResponse, so the parser can read WasSuccessful
	/// before deciding how to deserialize.
	/// </summary>
	class IntermediateAdvancedResponse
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
		private async static Task<AdvancedResponse<T>> GetResponse<T>(ServiceRequest request, CancellationToken token)
		{
			try
			{
				// The arguments are, in order: the request as its own body, null, the error
				// callback, the token, and the content parser.
				return await ServiceRequestHandler.MakeServiceCall<AdvancedResponse<T>>(request, request, null, (Exception exception, HttpResponseMessage response, string content) =>
				{
					return GetDefaultErrorResponse<T>(exception, response, content);
				}, token, (content) =>
				{
					var result = JsonConvert.DeserializeObject<IntermediateAdvancedResponse>(content);
					// On success the full content is deserialized as AdvancedResponse<T>. On
					// failure only the intermediate display fields are copied, so the content is
					// never read as T.
					if (result.WasSuccessful)
					{
						return JsonConvert.DeserializeObject<AdvancedResponse<T>>(content);
					}
					else
					{
						return new AdvancedResponse<T>
						{
							DisplayErrorTitle = result.DisplayErrorTitle,
							DisplayErrorMessage = result.DisplayErrorMessage,
							CancelButtonText = result.CancelButtonText,
							RetryButtonText = result.RetryButtonText,
							MainMenuButtonText = result.MainMenuButtonText,
							WaitTimeSeconds = result.WaitTimeSeconds
						};
					}
				}
				);
			}
			catch(Exception ex)
			{
				// Logs any exception the call throws and returns the same generic error that
				// GetDefaultErrorResponse builds.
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
		/// The result depends only on AppResources: an OK cancel button plus the generic title and
		/// message.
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
		public async static Task<AdvancedResponse<RegistrationLookupResponse>> RegistrationLookup(RegistrationLookupRequest request, CancellationToken token)
		{
			return await GetResponse<RegistrationLookupResponse>(request, token);
		}

		public async static Task<AdvancedResponse<ServiceResult>> RequestRegistrationCode(SendValidationCodeRequest request, CancellationToken token)
		{
			return await GetResponse<ServiceResult>(request, token);
		}

		public async static Task<AdvancedResponse<ServiceResult?>> ValidateCode(ValidateCodeRequest request, CancellationToken token)
		{
			return await GetResponse<ServiceResult?>(request, token);
		}
	}
}
