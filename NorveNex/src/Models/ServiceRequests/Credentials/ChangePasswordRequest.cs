using System.Threading.Tasks;
using NorveNex.Models.Headers;
using System.Collections.Generic;
using System.Net.Http;

namespace NorveNex.Models.ServiceRequests.Credentials {
	public class ChangePasswordRequest : ServiceRequest {

		public override string Url => $"{ServicesNorveNex.BaseUrl}/Account/ChangePassword";

		public override string LogFriendlyUrl => Url;

		public override HttpMethod Method => HttpMethod.Post;

		public override Dictionary<string, string> Headers => new ServicesNorveNex ().Headers;

		// Before everthing was looking at the GlobalUserID from the logged in AccountUser, but this makes no sense because you might not be logged in when calling changePassword. You can also just pass it directly into this function.
		public static async Task<BaseResponse> ChangePassword (string GlobalUserID, string newPass, string currentPass) {
			var requestData = new { GlobalUserID, NewPassword = newPass, CurrentPassword = currentPass, Password = newPass };

			return await ServiceRequestHandler.MakeServiceCall<BaseResponse>(new ChangePasswordRequest(), requestData);
		}
	}
}
