/*
 * Confirms a user account with an emailed token and returns the same ResultListWithData shape used
 * by token resend. ValidationPhoneNumber is a phone entry with an ID, plus a check that both parts
 * are present.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using NorveNex.Models.Headers;

namespace NorveNex.Models.ServiceRequests.Security
{

	public class ValidationPhoneNumber
	{
		public System.Guid? PatientPhoneID;

		public string PhoneNumber;

		/// <summary>
		/// Returns true only when PhoneNumber is non-empty and PatientPhoneID is set. For example,
		/// a number with a null ID gives false.
		/// </summary>
		public static bool ValidatePhoneAndID(ValidationPhoneNumber number)
		{
			if (string.IsNullOrEmpty(number.PhoneNumber))
				return false;

			if (number.PatientPhoneID == null)
				return false;

			return true;
		}				
	}

	public class ValidateUserAccount : ServiceRequest
	{
		public override string Url => $"{ServicesNorveNex.BaseUrl}/Account/ValidateUserAccount";

		public override string LogFriendlyUrl => Url;

		public override HttpMethod Method => HttpMethod.Post;

		public override Dictionary<string, string> Headers => service.Headers;

		/// <summary>
		/// Sends the username and email token as given. Nothing is trimmed, and no local state is
		/// updated.
		/// </summary>
		public static async Task<ResultListWithData<ValidateAccountResponse>> ValidateUserAccountRequest(string username, string emailToken)
		{
			var requestData = new { Username = username, EmailToken = emailToken };
			return await ServiceRequestHandler.MakeServiceCall<ResultListWithData<ValidateAccountResponse>>(new ValidateUserAccount(), requestData);

		}

		/// <summary>
		/// Created per request instance and read through the Headers property.
		/// </summary>
		ServicesNorveNex service = new ServicesNorveNex();


	}

}
