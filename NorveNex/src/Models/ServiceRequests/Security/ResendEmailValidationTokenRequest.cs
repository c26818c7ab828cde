/*
 * Asks the service to resend an email validation token for a username. The reply is parsed as a
 * ResultListWithData of ValidateAccountResponse, a shape also returned by account validation.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using NorveNex.Models.Headers;

namespace NorveNex.Models.ServiceRequests.Security
{
	/// <summary>
	/// The account fields returned by the validation endpoints. GlobalUserID is nullable, so it can
	/// be absent from the reply.
	/// </summary>
	public class ValidateAccountResponse : BaseResponse
	{
		public System.Guid? GlobalUserID { get; set; }

		public string Username { get; set; }
		public string Password { get; set; }

		public string EmailAddress { get; set; }
		public string EmailToken { get; set; }

		public string SMSToken { get; set; }

		public string ResultMessage { get; set; }
	}

	public class ResendEmailValidationTokenRequest : ServiceRequest
	{
		public override string Url => $"{ServicesNorveNex.BaseUrl}/Account/ResendEmailValidationToken";

		public override string LogFriendlyUrl => Url;

		public override HttpMethod Method => HttpMethod.Post;

		public override Dictionary<string, string> Headers => service.Headers;

		/// <summary>
		/// Only the username is sent. The reply is returned as is, with no session or Realm update.
		/// </summary>
		public static async Task<ResultListWithData<ValidateAccountResponse>> ResendAccountTokenRequest(string username)
		{
			var requestData = new { Username = username };
			return await ServiceRequestHandler.MakeServiceCall<ResultListWithData<ValidateAccountResponse>>(new ResendEmailValidationTokenRequest(), requestData);
		
		}

		/// <summary>
		/// Created per request instance and read through the Headers property.
		/// </summary>
		ServicesNorveNex service = new ServicesNorveNex();

	}

}
